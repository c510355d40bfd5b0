namespace KSArmory;

/// <summary>
/// One part as the weapon roster lists it: its role and the components built into it.
/// </summary>
public sealed class ComponentProfile
{
    /// <summary>Part-catalogue Id; launchers are matched to their component by it.</summary>
    public required string PartId { get; init; }

    public required string DisplayName { get; init; }

    public required WeaponRole Role { get; init; }

    /// <summary>What the part carries built in, such as a launcher's seeker head.</summary>
    public BuiltInComponent[] Provides = [];
}
