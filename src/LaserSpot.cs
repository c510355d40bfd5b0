namespace KSArmory;

/// <summary>
/// One laser designator's spot this frame: its code, who lit it (so a seeker can skip its own
/// designator), and where the spot is and how it moves, in ECLIPJ2000.
/// </summary>
public readonly record struct LaserSpot(int Code, object? Designator, double3 PositionEcl, double3 VelocityEcl);
