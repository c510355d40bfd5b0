using Brutal.Numerics;

namespace KSArmory;

/// <summary>
/// The moving frames a burst shove needs.
/// </summary>
internal readonly record struct BurstContext(
    double3 BurstEcl,
    double SinceSample,
    double3 PartVelocityEcl,
    double3 WarheadVelocityEcl,
    double3 NoseAxis,
    double AirKgPerM3,
    double3 FuzeLeadEcl = default,
    double AirPressureRatio = 1.0,
    double DamageScale = 1.0);
