namespace KSArmory;

/// <summary>
/// One sensor: a seeker head, a radar, a sight or a camera, with how far and how wide it sees and
/// how quickly it locks.
/// </summary>
public sealed class SensorProfile
{
    /// <summary>Catalogue name that launchers, optics and search sets give, for example <c>VPS2</c>.</summary>
    public required string Name { get; init; }

    public required string DisplayName { get; init; }

    /// <summary>Reach in metres and the full cone, in degrees.</summary>
    public float Range;
    public float ConeDeg;

    public BoresightMode BoresightSource;

    public ScopePresentation Scope;

    /// <summary>Radius and look-ahead inside which a track counts as a threat.</summary>
    public float ThreatRadius;
    public float ThreatHorizonSeconds;

    public float LockSeconds;

    /// <summary>Radar cross-section at which the range holds, in m².</summary>
    public float ReferenceCrossSectionM2;

    /// <summary>Slowest target the sensor tracks, in m/s.</summary>
    public float MinTargetSpeed;

    /// <summary>Whether the sensor radiates, and so can be found by an anti-radiation seeker.</summary>
    public bool Emits;

    /// <summary>Irradiance an infrared sensor needs to see a source, in W/m².</summary>
    public float IrThresholdWPerM2;

    /// <summary>How many times the threshold rises against the ground; below 1 counts as 1.</summary>
    public float LookDownPenalty;
}
