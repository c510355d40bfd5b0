// Stand-in for KSA's radiation model, which cannot be had here: a plain but real dose model (a small
// cosmic background plus Gaussian belts about their L shells, scaled by a storm factor), written from
// the mod's calls. No part of the mod.
using System.Runtime.CompilerServices;
using Brutal.Numerics;

namespace KSA;

/// <summary>A dose rate in sieverts per second.</summary>
public readonly record struct SievertsPerSecond(double Value)
{
    public static SievertsPerSecond operator +(SievertsPerSecond a, SievertsPerSecond b) => new(a.Value + b.Value);
}

/// <summary>The dose rates at one place: the cosmic background and the trapped belts.</summary>
public readonly record struct DoseRates(SievertsPerSecond Cosmic, SievertsPerSecond Belt);

/// <summary>A belt dose rate in millisieverts per hour.</summary>
public readonly record struct BeltDoseRate(double MilliSvPerHour)
{
    public static BeltDoseRate operator +(BeltDoseRate a, BeltDoseRate b) => new(a.MilliSvPerHour + b.MilliSvPerHour);
}

/// <summary>One trapped belt: the L shell it peaks on, its half-width in L and its peak rate.</summary>
public sealed class RadiationBeltReference(double l, double halfWidth, double peakMilliSvPerHour, double protonFraction)
{
    public double L { get; } = l;
    public double HalfWidth { get; } = halfWidth;
    public double PeakMilliSvPerHour { get; } = peakMilliSvPerHour;
    public double ProtonFraction { get; } = protonFraction;
}

/// <summary>A body's magnetosphere: its belts and the turn from the body-fixed frame into the
/// dipole's own, whose Z is the magnetic axis.</summary>
public sealed class MagnetosphereReference
{
    public List<RadiationBeltReference> Belts { get; } = [];

    public doubleQuat CcfToMag { get; init; } = doubleQuat.Identity;

    public double3 ToMag(double3 ccf) => CcfToMag * ccf;
}

/// <summary>KSA's dose model.</summary>
public static class Radiation
{
    /// <summary>The cosmic background everywhere, in sieverts per second.</summary>
    public const double CosmicSievertsPerSecond = 1e-8;

    /// <summary>The space-weather factor the natural belts are scaled by: a storm.</summary>
    public const double StormDoseFactor = 2.0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static DoseRates ComputeDoseRates(IParentBody parent, double3 positionEcl, double3 velocityEcl, double time)
    {
        var belt = new BeltDoseRate(0);
        if (parent is Celestial body && body.BodyTemplate?.MagnetosphereReference is { } field)
        {
            var ccf = (positionEcl - body.GetPositionEcl()).Transform(body.GetCce2Ccf());
            var l = ComputeL(field.ToMag(ccf), body.MeanRadius, out var sinLatitude);
            // The plain model mirrors the particles at the position's own altitude.
            var mirrorAltitude = Math.Sqrt(ccf.X * ccf.X + ccf.Y * ccf.Y + ccf.Z * ccf.Z) - body.MeanRadius;
            belt = ComputeBeltDoseRate(field.Belts, l, sinLatitude, mirrorAltitude, StormDoseFactor);
        }
        // A millisievert an hour is 1e-3 / 3600 sieverts a second.
        return new DoseRates(new SievertsPerSecond(CosmicSievertsPerSecond), new SievertsPerSecond(belt.MilliSvPerHour / 3.6e6));
    }

    /// <summary>Each belt's peak over a Gaussian of its half-width about its L, summed and scaled
    /// by <paramref name="doseFactor"/>.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static BeltDoseRate ComputeBeltDoseRate(List<RadiationBeltReference> belts, double l, double sinLatitude,
        double mirrorAltitude, double doseFactor)
    {
        var sum = 0.0;
        if (double.IsFinite(l))
        {
            foreach (var belt in belts)
            {
                if (!(belt.HalfWidth > 0)) continue;
                var off = (l - belt.L) / belt.HalfWidth;
                sum += belt.PeakMilliSvPerHour * Math.Exp(-0.5 * off * off);
            }
        }
        return new BeltDoseRate(sum * doseFactor);
    }

    /// <summary>The dipole shell of a point in the magnetic frame: its distance in body radii over
    /// cos² of its magnetic latitude.</summary>
    public static double ComputeL(double3 mag, double radius, out double sinLatitude)
    {
        var distance = Math.Sqrt(mag.X * mag.X + mag.Y * mag.Y + mag.Z * mag.Z);
        sinLatitude = distance > 0 ? mag.Z / distance : 0;
        return distance / (radius * (1 - sinLatitude * sinLatitude));
    }
}
