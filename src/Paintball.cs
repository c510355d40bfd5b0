using System;

namespace KSArmory;

/// <summary>
/// Where a registered hit lands, and which colours the screen's impacts take.
/// </summary>
internal static class Paintball
{
    /// <summary>
    /// A stable hue in [0, 1) for a key: an FNV-1a hash of its characters, in tenths of a degree.
    /// </summary>
    public static float HueFor(string key)
    {
        // FNV-1a offset basis; 16777619 below is the 32-bit FNV prime, and both multiply and xor
        // wrap in uint.
        uint hash = 2166136261;
        foreach (char ch in key)
        {
            hash ^= ch;
            hash *= 16777619;
        }
        // The remainder is 0..3599, so the hue stays under 1; for example a remainder of 900 gives
        // 0.25.
        return (hash % 3600) / 3600f;
    }

    /// <summary>
    /// How wide a shot's splat reaches, in world metres -- the bigger of two readings.  For a gun
    /// shell, the bore times five.  For a charge given in kilograms, the TNT equivalence
    /// D ~= 0.6 W^(1/3).  Clamped to [0.08, 30] m.
    /// </summary>
    public static double SplatRadius(double chargeKg, double calibreMm)
    {
        // A 20 mm bore gives 0.02 * 5 = 0.1 m of splat.
        double gun        = calibreMm > 0 ? calibreMm / 1000 * 5 : 0;
        // An 8 kg charge gives 0.6 * 2 = 1.2 m; a zero or negative input drops out of the Max.
        double explosive  = chargeKg  > 0 ? 0.6 * Math.Cbrt(chargeKg) : 0;
        return Math.Clamp(Math.Max(gun, explosive), 0.08, 30);
    }

    // A hue turned into a fully saturated colour, lifted off black.
    public static (float R, float G, float B) Colour(float hue)
    {
        // Wraps any hue, negative or over 1, into [0, 6) before picking the sextant.
        float h = (hue - MathF.Floor(hue)) * 6f;
        float x = 1f - MathF.Abs(h % 2f - 1f);
        var (r, g, b) =
            h < 1 ? (1f, x, 0f) :
            h < 2 ? (x, 1f, 0f) :
            h < 3 ? (0f, 1f, x) :
            h < 4 ? (0f, x, 1f) :
            h < 5 ? (x, 0f, 1f) : (1f, 0f, x);
        const float Keep = 0.85f;
        const float Lift = 1 - Keep;
        // Each channel lands in [0.15, 1], so no channel is ever fully black.
        return (Lift + Keep * r, Lift + Keep * g, Lift + Keep * b);
    }
}
