namespace KSArmory;

/// <summary>
/// What a burst delivers to one part: how many fragments hit it, and how fast
/// they are moving when they do.
/// </summary>
/// <param name="ExpectedHits">fragments expected to land on this part</param>
/// <param name="ImpactSpeed">speed at impact, metres per second, air drag applied</param>
internal readonly record struct FragmentLoad(double ExpectedHits, double ImpactSpeed)
{
    /// <summary>
    /// Zero hits at zero speed. OnPart returns this for every unreachable or degenerate case.
    /// </summary>
    public static FragmentLoad None => new(0, 0);

    /// <summary>
    /// Kinetic energy a hit transfers to the part, joules.
    /// </summary>
    public double JoulesPerHit(double massKg) => 0.5 * massKg * ImpactSpeed * ImpactSpeed;
}
