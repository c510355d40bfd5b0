/*
 * Models a magnetic dipole field with a centre, an axis, a surface strength and a reference
 * radius. It gives the field strength, the field direction, the L value and the east direction at
 * a point. Footpoints follows the dipole field line through a point, whose distance is
 * shell·cos²(latitude), to where it meets a sphere of radius footRadius. It returns up to two
 * crossings, with the observer's hemisphere first. None fails Exists, so Tesla and Footpoints
 * return zero for it.
 */
using System;
using System.Numerics;

using Brutal.Numerics;

namespace KSArmory;

internal readonly record struct MagneticDipole(double3 Centre, double3 Axis, double SurfaceTesla, double RadiusMetres)
{
    private const int LineSamples = 720;

    public static readonly MagneticDipole None = new(Vec.Zero, Vec.Zero, 0.0, 0.0);

    public bool Exists => SurfaceTesla > 0.0 && RadiusMetres > 0.0 && Vec.Len2(Axis) > 0.0;

    public double SinLatitude(double3 point) => Math.Clamp(Vec.Dot(Vec.Unit(point - Centre), Vec.Unit(Axis)), -1.0, 1.0);

    public double L(double3 point)
    {
        double sin = SinLatitude(point);
        double shell = 1.0 - sin * sin;
        // The L value is r / (R·cos²λ). For a point on the magnetic equator at 2R, shell is 1 and
        // L is 2. At the poles shell nears zero, so the result is infinity.
        return !(shell > 1e-12) ? double.PositiveInfinity : Vec.Len(point - Centre) / (RadiusMetres * shell);
    }

    public double3 FieldDirection(double3 point)
    {
        double3 radial = Vec.Unit(point - Centre);
        double3 axis = Vec.Unit(Axis);
        // This is the dipole direction 3(m·r̂)r̂ − m. It points along −axis on the magnetic
        // equator and along the axis at the north magnetic pole. The axis stands in whenever the
        // vector has no usable length.
        double3 field = radial * (3.0 * Vec.Dot(axis, radial)) - axis;
        return Vec.Len2(field) > 1e-12 ? Vec.Unit(field) : axis;
    }

    public double Tesla(double3 point)
    {
        double distance = Vec.Len(point - Centre);
        if (!Exists || !(distance > 0.0))
        {
            return 0.0;
        }
        double sin = SinLatitude(point);
        double proper = RadiusMetres / distance;
        // This is B₀·(R/r)³·√(1+3sin²λ). At r = R on the pole it gives 2·SurfaceTesla, and on the
        // equator it gives SurfaceTesla.
        return SurfaceTesla * proper * proper * proper * Math.Sqrt(1.0 + 3.0 * sin * sin);
    }

    public double3 EastAt(double3 point)
    {
        double3 east = Vec.Cross(Vec.Unit(Axis), point - Centre);
        return Vec.Len2(east) > 1e-12 ? Vec.Unit(east) : Vec.Zero;
    }

    public int Footpoints(double3 point, double footRadius, Span<double3> into)
    {
        if (!Exists || into.Length < 2)
        {
            return 0;
        }
        double3 delta = point - Centre;
        double3 axis = Vec.Unit(Axis);
        double along = Vec.Dot(delta, axis);
        double3 planar = delta - axis * along;
        if (!(Vec.Len2(planar) > 1e-6))
        {
            return 0;
        }
        double3 east = Vec.Unit(planar);
        double distance = Vec.Len(delta);
        double sinAt = along / distance;
        // This is the line's equatorial crossing distance, r / cos²λ. A point at 45° and distance
        // d gives a shell of 2d.
        double shell = distance / (1.0 - sinAt * sinAt);
        double latitudeAt = Math.Asin(sinAt);
        // A copy, since a struct's local functions cannot read this once handed on as a delegate.
        double3 centre = Centre;

        double3 At(double latitude)
        {
            double cos = Math.Cos(latitude);
            return centre + (east * cos + axis * Math.Sin(latitude)) * (shell * cos * cos);
        }
        double Above(double latitude) => Vec.Len(At(latitude)) - footRadius;

        const double Up = Math.PI / 2.0 - 1e-4;
        const double Step = 2.0 * Up / LineSamples;
        int highest = 0;
        double peak = double.NegativeInfinity;
        // The loop samples 721 latitudes just short of each pole to find where the line stands
        // highest above the sphere. If even that peak is not above it, the line never leaves the
        // sphere.
        for (int i = 0; i <= LineSamples; i++)
        {
            double latitude = -Up + i * Step;
            double signed = Above(latitude);
            if (signed > peak)
            {
                peak = signed;
                highest = i;
            }
        }
        if (!(peak > 0.0))
        {
            return 0;
        }
        double seed = -Up + highest * Step;
        // Walks from the peak toward each pole until the line dips to the sphere, and gives up if
        // either side never does.
        double? north = Descend(seed, Up, Step, Above);
        double? south = Descend(seed, -Up, -Step, Above);
        if (north == null || south == null)
        {
            return 0;
        }
        bool observerNorth = latitudeAt >= seed;
        into[0] = At(observerNorth ? north.Value : south.Value);
        if (Math.Abs(north.Value - south.Value) < 1e-6)
        {
            return 1;
        }
        into[1] = At(observerNorth ? south.Value : north.Value);
        return 2;
    }

    private static double? Descend(double from, double to, double step, Func<double, double> above)
    {
        double at = from;
        double next = from + step;
        while (step > 0 ? next <= to : next >= to)
        {
            double signed = above(next);
            if (signed <= 0.0)
            {
                double outside = at;
                double inside = next;
                // Keeps above(outside) > 0 and above(inside) ≤ 0, halving the gap on each pass.
                for (int halved = 0; halved < 60; halved++)
                {
                    double middle = 0.5 * (outside + inside);
                    if (above(middle) > 0.0)
                    {
                        outside = middle;
                    }
                    else
                    {
                        inside = middle;
                    }
                }
                return 0.5 * (outside + inside);
            }
            at = next;
            next = at + step;
        }
        return null;
    }
}
