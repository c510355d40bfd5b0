namespace KSArmory;

/// <summary>
/// What one pack file holds once read: its entries by kind, and the faults that kept others out.
/// Every list starts empty, so a pack that names nothing of a kind still reads as a list.
/// </summary>
public sealed class PackContents
{
    /// <summary>Where the pack came from, for example a mod's name.</summary>
    public required string Source { get; init; }

    /// <summary>The family the pack belongs to; null for a pack of no family.</summary>
    public string? Family { get; init; }

    public IReadOnlyList<MunitionProfile> Munitions { get; init; } = [];
    public IReadOnlyList<SensorProfile> Sensors { get; init; } = [];
    public IReadOnlyList<DecoyProfile> Decoys { get; init; } = [];
    public IReadOnlyList<ArmourMaterial> ArmourMaterials { get; init; } = [];
    public IReadOnlyList<LauncherProfile> Launchers { get; init; } = [];
    public IReadOnlyList<OpticProfile> Optics { get; init; } = [];
    public IReadOnlyList<SearchSetProfile> SearchSets { get; init; } = [];
    public IReadOnlyList<DispenserProfile> Dispensers { get; init; } = [];
    public IReadOnlyList<ArmourProfile> Armour { get; init; } = [];

    /// <summary>Why entries were left out, each naming the source and the entry.</summary>
    public IReadOnlyList<string> Faults { get; init; } = [];
}
