namespace KSArmory;

/// <summary>
/// Debounces physical contact into a resting state: the rest holds until contact
/// has stayed clear for HoldSeconds, so a bounce neither skips an action nor leaves
/// a load half done. Pure state in sim time, so it can stand in a test.
/// </summary>
internal sealed class ContactHold
{
    /// <summary>How long contact must stay clear, in seconds, before the rest is released.</summary>
    public const double HoldSeconds = 1.0;

    /// <summary>
    /// Starts at infinity, so a fresh hold does not rest until the first contact arrives.
    /// </summary>
    double _sinceContact = double.PositiveInfinity;

    /// <summary>The state as of the last update.</summary>
    public bool Rests { get; private set; }

    /// <summary>Advances across a sample of <paramref name="stepSeconds"/> and returns the state.</summary>
    public bool Update(bool touching, double stepSeconds)
    {
        // A negative step counts as zero, so it cannot wind the clock back and stretch the rest;
        // infinity plus a step stays infinity.
        _sinceContact = touching ? 0.0 : _sinceContact + System.Math.Max(stepSeconds, 0.0);
        // With 0.25 s steps, the rest holds through four clear samples, reaching 1.0, and drops on
        // the fifth.
        Rests = _sinceContact <= HoldSeconds;
        return Rests;
    }

    /// <summary>Forgets the hold, as when the action is aborted or the arm unpowered.</summary>
    public void Reset()
    {
        _sinceContact = double.PositiveInfinity;
        Rests = false;
    }
}
