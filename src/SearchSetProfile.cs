namespace KSArmory;

/// <summary>
/// A crewed search set part: the sensor it works.
/// </summary>
public sealed class SearchSetProfile
{
    /// <summary>Part-catalogue Id of the set.</summary>
    public required string PartId { get; init; }

    public required string DisplayName { get; init; }

    /// <summary>Name of the <see cref="SensorProfile"/> the set works.</summary>
    public required string Sensor { get; init; }
}
