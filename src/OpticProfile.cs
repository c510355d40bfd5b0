namespace KSArmory;

/// <summary>
/// An optic part: a director or a pod, the sensor it looks through and how its head moves.
/// </summary>
public sealed class OpticProfile
{
    /// <summary>Part-catalogue Id of the optic.</summary>
    public required string PartId { get; init; }

    public required string DisplayName { get; init; }

    /// <summary>Name of the <see cref="SensorProfile"/> the optic looks through.</summary>
    public required string Sensor { get; init; }

    public GimbalKind Gimbal;

    /// <summary>Markers of the base, the rolling body and the head in the part model.</summary>
    public string? BaseMarker;
    public string? RollMarker;
    public string? HeadMarker;

    public double3 HeadPivot;

    /// <summary>How far ahead of the pivot the eye sits, in metres.</summary>
    public float EyeForward;

    public float MinElevationDeg;
    public float MaxElevationDeg;

    public float SlewRateDeg;
    public float MaxOffBoresightDeg;

    /// <summary>The cone about the pod's axis it cannot track through, in degrees.</summary>
    public float KeyholeDeg;
}
