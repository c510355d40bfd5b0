namespace KSArmory;

/// <summary>
/// Cloud flags packed into one negative float for the <c>Cloud</c> shader.
/// </summary>
/// <remarks>
/// From the lowest: water (1), no weather (2), first (4), dryness in steps of 1/<see cref="DrySteps"/> (8),
/// and shock metres in multiples of 64.
/// </remarks>
internal static class CloudFlags
{
    /// <summary>
    /// The most shock metres the packed value can carry.
    /// </summary>
    public const double MostShockMetres = (1 << 18) - 1;

    /// <summary>
    /// How many steps the dryness is rounded to.
    /// </summary>
    public const int DrySteps = 7;

    /// <summary>
    /// Packs the flags into one float.
    /// </summary>
    public static float Pack(bool water, bool weather, bool first, double shockMetres, double dryness = 0)
    {
        // The cap keeps 64 times the metres within a float's exact integer range: 64 * 262143 is
        // below 2^24.
        var metres = System.Math.Clamp(System.Math.Round(shockMetres), 0, MostShockMetres);
        // Dryness 0.5 becomes 4 of 7 steps, written as 32.
        var dry = System.Math.Round(System.Math.Clamp(double.IsFinite(dryness) ? dryness : 0, 0, 1) * DrySteps);
        // No weather sets the 2 bit, so the flag reads inverted; negating keeps even an all-zero
        // value apart from positive inputs only as negative zero.
        return -(float)((water ? 1 : 0) + (weather ? 0 : 2) + (first ? 4 : 0) + 8 * dry + 64 * metres);
    }

    /// <summary>Reads a flag value back into its own <i>water</i> / <i>weather</i> / <i>first</i> / <i>dryness</i> / <i>shock metres</i> fields.</summary>
    public static (bool Water, bool Weather, bool First, double Dryness, double ShockMetres) Unpack(float packed)
    {
        var normal = -packed;
        var flags = normal % 64f;
        var shockMetres = MathF.Floor(normal / 64f);
        // Dryness comes back in sevenths, so 0.5 reads as 4/7.
        return (flags % 2f > 0.5f, MathF.Floor(flags / 2f) % 2f < 0.5f, MathF.Floor(flags / 4f) % 2f > 0.5f, MathF.Floor(flags / 8f) / DrySteps, shockMetres);
    }
}
