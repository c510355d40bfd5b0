using Brutal.Numerics;

namespace KSArmory;

/// <summary>
/// What a passing pressure front presents to the nose it is passing over.
/// </summary>
internal readonly record struct FrontLoad(
    double Ratio,
    double RealPascals,
    double BreakingPascals,
    double3 Direction,
    double SinceArrival,
    double PhaseSeconds);
