using System;
using Brutal.Numerics;

namespace KSArmory;

/// <summary>
/// How far along the surface a booster can send a ballistic arc with a given delta-v budget,
/// found by bisecting the downrange angle.
/// </summary>
internal static class BoosterReach
{
    private const int Steps = 18;
    private const double MostRadians = Math.PI;
    private const double LeastRadians = 0.0001;

    /// <summary>The greatest ground distance, in metres, that an arc from the given state can reach without
    /// needing more than the given delta-v. Zero when even the shortest hop is out of reach.</summary>
    public static double CeilingMetres(BallisticBody body, double3 fromCci, double3 fromVelocityCci, double deltaVMetresPerSecond, double minArrivalDeg)
    {
        if (!body.IsUsable) return 0d;
        if (!(deltaVMetresPerSecond > 0d) || !double.IsFinite(deltaVMetresPerSecond)) return 0d;

        double3 up = Vec.Unit(fromCci);
        if (!Vec.IsFinite(up)) return 0d;

        double3 along = Tangent(body, fromCci, fromVelocityCci, up);
        if (!Vec.IsFinite(along)) return 0d;

        // The bisection assumes affordability falls as the angle grows; if the shortest hop
        // already fails, there is nothing to search.
        if (!Affordable(body, fromCci, fromVelocityCci, up, along, LeastRadians, deltaVMetresPerSecond, minArrivalDeg)) return 0d;
        // The far side of the body is the longest possible ground path, so an affordable antipode
        // ends the search at half the circumference.
        if (Affordable(body, fromCci, fromVelocityCci, up, along, MostRadians, deltaVMetresPerSecond, minArrivalDeg)) return MostRadians * body.SurfaceRadius;

        double low = LeastRadians;
        double high = MostRadians;
        // Eighteen halvings of a pi-radian span leave about 1.2e-5 radians, roughly 7.6 m on a 640
        // km body.
        for (int step = 0; step < Steps; step++)
        {
            double mid = 0.5 * (low + high);
            if (Affordable(body, fromCci, fromVelocityCci, up, along, mid, deltaVMetresPerSecond, minArrivalDeg))
                low = mid;
            else
                high = mid;
        }
        // Returns the last angle known to be affordable, so the answer never overstates reach by
        // more than one bisection step.
        return low * body.SurfaceRadius;
    }

    /// <summary>The downrange direction: the horizontal part of the ground-relative velocity,
    /// or any horizontal direction when the vehicle is nearly still over the ground.</summary>
    private static double3 Tangent(BallisticBody body, double3 fromCci, double3 velocityCci, double3 up)
    {
        double3 groundVelocity = velocityCci - body.GroundVelocityCci(fromCci);
        double3 horizontal = groundVelocity - up * Vec.Dot(groundVelocity, up);
        // Below 1 m/s of horizontal ground speed the direction is noise, so a fixed horizontal is
        // used instead.
        if (Vec.Len(horizontal) > 1d) return Vec.Unit(horizontal);

        // Picks a reference far from vertical so the cross product does not collapse near the Z
        // poles.
        double3 reference = Math.Abs(up.Z) < 0.9 ? new double3(0d, 0d, 1d) : new double3(1d, 0d, 0d);
        return Vec.Unit(Vec.Cross(Vec.Cross(up, reference), up));
    }

    /// <summary>True when the cheapest arc to the surface point the given angle downrange needs no more than the budget.</summary>
    private static bool Affordable(BallisticBody body, double3 fromCci, double3 fromVelocityCci, double3 up, double3 along, double radians, double deltaV, double minArrivalDeg)
    {
        double3 target = (up * Math.Cos(radians) + along * Math.Sin(radians)) * body.SurfaceRadius;
        if (!BallisticArc.TryCheapest(body, fromCci, fromVelocityCci, target, out BallisticArc.Solution solution, 1d, false, double.NaN, minArrivalDeg, 0d))
            return false;

        double needed = Vec.Len(solution.VelocityToGain(fromVelocityCci));
        return double.IsFinite(needed) && needed <= deltaV;
    }
}
