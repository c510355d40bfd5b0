namespace KSArmory;

/// <summary>One launch tube or rail on a launcher: where a round sits, part-relative, and which way
/// it leaves.</summary>
public readonly record struct Tube(double3 Position, double3 Direction);
