using System.Collections.Generic;
using Brutal.Numerics;

namespace KSArmory;

/// <summary>The guiding path's choice among spotted dots, in spot order so the guide does not hop. Its
/// check is <see cref="KSArmory.Tests.SpotSearchTests"/>.</summary>
public static class SpotSearch
{
    /// <summary>
    /// The nearest spot of this code that <paramref name="ownDesignator"/> did not lay, within the range, at which place <paramref name="canSee"/>
    /// finds no wall, looking at where the dot is put after <paramref name="dt"/> seconds. The delay
    /// is about the lit target of both a living guide and the perfect one's trace; <see cref="KSArmory.Tests.SpotSearchTests"/>
    /// holds where it stops.
    /// </summary>
    public static bool TryChoose(
        IReadOnlyList<LaserSpot> spots, int code, object? ownDesignator,
        double3 eyeEcl, double maxRangeMetres, double dt,
        System.Func<double3, bool> canSee, out double3 spotEcl)
    {
        spotEcl = Vec.Zero;
        double best = double.PositiveInfinity;
        // A negative or non-finite delay counts as zero, so spots are then judged where they are
        // now.
        double shift = double.IsFinite(dt) ? System.Math.Max(dt, 0.0) : 0.0;
        foreach(LaserSpot spot in spots)
        {
            if(spot.Code != code || spot.Designator == ownDesignator)
                continue;

            double3 at = spot.PositionEcl + spot.VelocityEcl * shift;
            if(!Vec.IsFinite(at))
                continue;

            double range = Vec.Len(at - eyeEcl);
            // The negated test also drops a NaN range or limit. A tie with the best is rejected,
            // so the earlier spot wins. canSee runs only for nearer candidates.
            if(!(range <= maxRangeMetres) || range >= best || !canSee(at))
                continue;

            best = range;
            spotEcl = at;
        }

        // Nothing chosen leaves best infinite, so this returns false and spotEcl stays zero.
        return double.IsFinite(best);
    }
}
