namespace KSArmory;

/// The things a click on the map can do while the trajectory window is up,
/// and the rules for moving and removing targets. Kept apart from the window
/// so other code reads the same rules the player's editor enforces.
internal static class TargetEdit
{
    /// What a click does right now. With one target already laid down, a
    /// known reach and a solution, a fresh map target appends; otherwise the
    /// engagement begins again.
    public static TargetClick ClickDoes(int targets, IcbmPhase phase, bool reachIsKnown)
        => targets > 0 && reachIsKnown && phase != IcbmPhase.NoSolution
            ? TargetClick.Add
            : TargetClick.Designate;

    /// The lead retargets only while it is not coasting and its arrival has
    /// not been committed.
    public static bool LeadMayMove(IcbmPhase phase, bool arrivalCommitted)
        => phase != IcbmPhase.Coast && !arrivalCommitted;

    /// Any target in range may be removed, but never the lead.
    public static bool MayRemove(int index, int targets, int lead)
        => index >= 0 && index < targets && index != lead;

    /// How many warheads the bird carries: the salvo size when one is set,
    /// otherwise the loaded count, and seven when nothing is loaded.
    public static int WarheadsAboard(int loaded, int salvoSize)
        => salvoSize > 0 ? salvoSize : loaded <= 0 ? 7 : loaded;
}
