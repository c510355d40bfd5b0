namespace KSArmory;

// The engines' running condition from their health. Below the full mark the thrust falls off
// to nothing at the dead mark; below the gimbal mark the engine also stops steering.
internal static class EngineDamage
{
    public const double FullAbove = 0.8;
    public const double DeadAt = 0.2;
    public const double GimbalLostBelow = 0.5;

    public static double ThrustShare(double health)
    {
        // Non-finite health counts as full thrust, and GimbalLost and Dead both return false for
        // NaN.
        if (!double.IsFinite(health) || health >= FullAbove) return 1d;
        if (health <= DeadAt) return 0d;
        // Linear between the marks: health 0.5 gives 0.3 / 0.6 = 0.5.
        return (health - DeadAt) / (FullAbove - DeadAt);
    }

    public static bool GimbalLost(double health) => health < GimbalLostBelow;

    public static bool Dead(double health) => health <= DeadAt;
}
