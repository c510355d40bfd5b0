using System;

namespace KSArmory;

public static class BurstSettings
{
    /// <summary>
    /// Burst height above the ground beneath it: the terrain at the point, or the sea level
    /// where the body has a sea, whichever lies higher. Never negative.
    /// </summary>
    public static double HeightOver(double burstHeight, double terrainHeight, double seaLevel, bool hasSea)
    {
        if (!double.IsFinite(burstHeight)) return 0.0;
        // Unresolved terrain counts as height zero.
        var ground = double.IsFinite(terrainHeight) ? terrainHeight : 0.0;
        if (hasSea && double.IsFinite(seaLevel)) ground = Math.Max(ground, seaLevel);
        // A burst below the ground counts as at the ground.
        return Math.Max(burstHeight - ground, 0.0);
    }

    /// <summary>
    /// The setting of a burst: terrain at or above sea level, bodies without a sea and
    /// unresolved heights give a land burst; over the sea, a burst lower than its own
    /// fireball radius below the surface is underwater, otherwise it is a water-surface burst.
    /// </summary>
    public static BurstSetting Classify(double burstHeight, double terrainHeight, double seaLevel, bool hasSea, double fireballRadius)
    {
        if (!hasSea || !double.IsFinite(terrainHeight) || !double.IsFinite(seaLevel)) return BurstSetting.Land;
        if (terrainHeight >= seaLevel) return BurstSetting.Land;
        if (!double.IsFinite(burstHeight)) return BurstSetting.Land;
        // The comparison is strict: with sea level 0 and a 100 m fireball, a burst at -100 m is a
        // surface burst and one at -101 m is underwater. Bursts above the sea are surface bursts
        // too.
        return burstHeight < seaLevel - Math.Max(fireballRadius, 0.0) ? BurstSetting.Underwater : BurstSetting.WaterSurface;
    }
}
