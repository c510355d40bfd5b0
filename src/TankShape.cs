using System;
using Brutal.Numerics;

namespace KSArmory;

/// <summary>
/// The volume a tank fills: a straight section along X between two radii,
/// closed at each end by an elliptical dome.
///
/// A capsule is a shape whose two faces are the same, so this one type
/// answers a sphere and a cylinder too.
/// </summary>
internal readonly record struct TankShape(
    double Straight,
    double RadiusBase,
    double RadiusTop,
    double DomeBase,
    double DomeTop)
{
    /// <summary>A sphere of the given radius.</summary>
    public static TankShape Sphere(double radius)
    {
        return new(0, radius, radius, radius, radius);
    }

    /// <summary>
    /// A tapered tank of the given overall length whose domes are a fraction
    /// of the radius at their end.
    /// </summary>
    public static TankShape Conical(double length, double radiusBase, double radiusTop, double domeFraction)
    {
        var domeBase = radiusBase * domeFraction;
        var domeTop = radiusTop * domeFraction;

        // If the two domes are longer than the requested length, the straight section clamps to
        // zero and the tank comes out longer than asked: length 2, radii 1 and fraction 1.5 give
        // domes of 1.5 each and an overall length of 3.
        return new(Math.Max(length - domeBase - domeTop, 0), radiusBase, radiusTop, domeBase, domeTop);
    }

    /// <summary>The space left inside a wall of the given thickness.</summary>
    public TankShape Inside(double wall)
    {
        var thickness = Math.Max(wall, 0);

        return new(
            Straight,
            Math.Max(RadiusBase - thickness, 0),
            Math.Max(RadiusTop - thickness, 0),
            Math.Max(DomeBase - thickness, 0),
            Math.Max(DomeTop - thickness, 0));
    }

    /// <summary>
    /// Whether a point lies inside the shape, grown by <paramref name="share"/>.
    /// </summary>
    public bool Contains(double3 p, double share = 0)
    {
        var allowance = 1 + share;
        var radius = Math.Sqrt(p.Y * p.Y + p.Z * p.Z);
        var half = Straight * 0.5;

        // The straight section: the radius runs linearly from base to top.
        if (p.X >= -half && p.X <= half)
        {
            // With no straight section only x = 0 lands here, and it is held to the mean of the
            // two radii; the fixed 0.5 keeps the division off zero.
            var along = Straight > 0 ? (p.X + half) / Straight : 0.5;
            return radius <= (RadiusBase + (RadiusTop - RadiusBase) * along) * allowance;
        }

        var (cap, rim, step) = p.X < -half
            ? (DomeBase, RadiusBase, -half - p.X)
            : (DomeTop, RadiusTop, p.X - half);

        // A flat end contains nothing past the straight section, and the negated test also turns
        // away a NaN cap or rim.
        if (!(cap > 0) || !(rim > 0))
        {
            return false;
        }

        // The dome is an ellipse with the cap and rim as semi-axes.
        var a = step / (cap * allowance);
        var b = radius / (rim * allowance);
        return a * a + b * b <= 1.0;
    }

    /// <summary>
    /// Whether a point is inside the bounding cylinder of the whole shape,
    /// grown by <paramref name="share"/>.
    /// </summary>
    public bool EnvelopeContains(double3 p, double share = 0)
    {
        var (aft, fore, radius) = Extent;
        var allowance = 1 + share;

        return Math.Sqrt(p.Y * p.Y + p.Z * p.Z) <= radius * allowance
            && Math.Abs(p.X - 0.5 * (aft + fore)) <= 0.5 * (fore - aft) * allowance;
    }

    /// <summary>
    /// This shape scaled along its length and across its girth until it
    /// reaches the given length and radius.
    /// </summary>
    public TankShape FitTo(double length, double radius)
    {
        var (aft, fore, girth) = Extent;
        var along = fore > aft ? length / (fore - aft) : 1;
        var across = girth > 0 ? radius / girth : 1;

        return new(Straight * along, RadiusBase * across, RadiusTop * across, DomeBase * along, DomeTop * along);
    }

    /// <summary>The aft end, the fore end and the largest radius.</summary>
    public (double, double, double) Extent
        => (-(Straight * 0.5) - DomeBase, Straight * 0.5 + DomeTop, Math.Max(RadiusBase, RadiusTop));
}
