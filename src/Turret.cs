namespace KSArmory;

/// <summary>Angle bookkeeping shared by the mount's rotating parts.</summary>
internal static class Turret
{
    /// <summary>
    /// Wraps an angle in radians to (-π, π], so a part that keeps turning never lets its angle grow
    /// without bound.
    /// </summary>
    public static double WrapPi(double angle)
    {
        double wrapped = Math.IEEERemainder(angle, 2.0 * Math.PI);
        // IEEERemainder lands on [-π, π]; -π is the same place as π, which the range keeps.
        return wrapped <= -Math.PI ? wrapped + 2.0 * Math.PI : wrapped;
    }
}
