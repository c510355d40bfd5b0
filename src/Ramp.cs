namespace KSArmory;

/// <summary>Smooth on-ramps, so a source fades in without a step the gauges would jump at.</summary>
internal static class Ramp
{
    /// <summary>0 up to <paramref name="from"/>, 1 from <paramref name="to"/>, and smoothstep
    /// between.</summary>
    public static double Smooth(double from, double to, double x)
    {
        if (x <= from) return 0.0;
        if (x >= to) return 1.0;
        double t = (x - from) / (to - from);
        return t * t * (3.0 - 2.0 * t);
    }
}
