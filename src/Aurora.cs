using Brutal.Numerics;

namespace KSArmory;

/// <summary>Where and how brightly a blast's aurora glows in a body's air, and how its colour
/// is packed.</summary>
internal static class Aurora
{
    /// <summary>The air column, in kilograms a square metre, at which the aurora's shell
    /// bottoms out.</summary>
    public static readonly double FootColumnKgPerM2 = 9800.0 * Math.Exp(-12.5);
    /// <summary>The air ratio below which the aurora lights.</summary>
    public const double AirRatio = 0.0001;
    /// <summary>How far the shell's top reaches above its bottom, in the body's scale
    /// heights.</summary>
    public const double ReachScaleHeights = 50.625;
    /// <summary>How long an aurora lives, in seconds.</summary>
    public const double LifeSeconds = 900.0;
    /// <summary>How long the aurora takes to rise to full strength, in seconds.</summary>
    public const double ArrivesSeconds = 3.0;
    /// <summary>The time constant, in seconds, of the aurora's exponential fade once it has
    /// arrived.</summary>
    public const double FadeSeconds = 240.0;
    /// <summary>The strength of a reference-yield aurora at full depth.</summary>
    public const double PeakBrightness = 1.0;

    /// <summary>Whether air at this ratio lets the aurora light.</summary>
    public static bool Lights(double airRatio) =>
        double.IsFinite(airRatio) && airRatio < AirRatio;

    /// <summary>The shell's floor altitude: where the body's air column falls to
    /// <see cref="FootColumnKgPerM2"/>.</summary>
    public static double BottomAltitude(BodyAir air) => air.AltitudeOfColumn(FootColumnKgPerM2);

    /// <summary>The shell's top altitude: <see cref="ReachScaleHeights"/> scale heights above
    /// <see cref="BottomAltitude"/>.</summary>
    public static double TopAltitude(BodyAir air) =>
        BottomAltitude(air) + ReachScaleHeights * air.ScaleHeightMetres;

    /// <summary>One blast's aurora strength at an age in seconds: it rises over
    /// <see cref="ArrivesSeconds"/>, fades exponentially over <see cref="FadeSeconds"/>, is
    /// ramped to nothing over its last minute and is 0 from <see cref="LifeSeconds"/> on. It
    /// scales with the fourth root of the yield against a 1000 kt reference.</summary>
    public static double Strength(double yieldKt, double age)
    {
        // The negated comparisons also return 0 for NaN yield or age.
        if (!(yieldKt > 0) || !(age >= 0) || age >= LifeSeconds) return 0;

        double arriving = Math.Clamp(age / ArrivesSeconds, 0, 1);
        double leaving = Math.Exp(-Math.Max(age - ArrivesSeconds, 0) / FadeSeconds);

        // Over the last minute of its life the aurora falls linearly to nothing.
        double settling = 1 - Math.Clamp((age - 840.0) / 60, 0, 1);

        // Example: 16000 kt gives (16)^0.25 = 2 times the reference strength; at age 3 s the other
        // factors are all 1.
        return PeakBrightness * Math.Pow(yieldKt / 1000.0, 0.25)
            * arriving * leaving * settling;
    }

    /// <summary>A packed red, green, blue byte triple: red in the high byte, blue in the
    /// low byte.</summary>
    public static float PackColour(double r, double g, double b)
    {
        // Non-finite channels pack as 0 and others clamp into 0 to 1 first, so each channel fits
        // one byte and cannot spill into its neighbour.
        static int Channel(double c) => double.IsFinite(c)
            ? (int)Math.Round(Math.Clamp(c, 0, 1) * 255)
            : 0;
        // The 24-bit integer becomes a float on return; every value up to 2^24 is exact in a
        // float, so the cast in UnpackColour gets it back.
        return (Channel(r) << 16) | (Channel(g) << 8) | Channel(b);
    }

    /// <summary>The linear channels back out of a packed float, each in 0 through 1.</summary>
    public static double3 UnpackColour(float packed)
    {
        int v = (int)packed;
        // Example: 0xFF8000 unpacks to (1, about 0.502, 0).
        return new double3((v >> 16) & 0xFF, (v >> 8) & 0xFF, v & 0xFF) / 255.0;
    }
}
