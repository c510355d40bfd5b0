using System;

namespace KSArmory;

/// <summary>
/// What a shell releases at the instant it bursts: a cloud of shrapnel fired
/// outwards over a cone.
/// </summary>
/// <param name="Count">fragments in the cloud</param>
/// <param name="MassKg">mass of one fragment, kilograms</param>
/// <param name="SpeedMetresPerSecond">muzzle speed of a fragment, relative to the shell</param>
/// <param name="PolarDeg">cone axis, off the shell's nose axis</param>
/// <param name="HalfWidthDeg">half-angle of the cone</param>
internal readonly record struct FragmentSpray(
    int Count,
    double MassKg,
    double SpeedMetresPerSecond,
    double PolarDeg,
    double HalfWidthDeg)
{
    /// <summary>
    /// False when count, mass or speed is zero or negative, and also when mass or speed is NaN,
    /// because every comparison with NaN fails.
    /// </summary>
    public bool Throws => Count > 0 && MassKg > 0 && SpeedMetresPerSecond > 0;

    public static FragmentSpray Of(MunitionProfile munition)
    {
        ArgumentNullException.ThrowIfNull(munition);

        // Grams become kilograms here. The angles pass through unchanged, so they stay in degrees.
        return new FragmentSpray(
            munition.FragmentCount,
            munition.FragmentMassGrams / 1000.0,
            munition.FragmentSpeed,
            munition.SprayAngleDeg,
            munition.SprayHalfWidthDeg);
    }
}
