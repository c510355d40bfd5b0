namespace KSArmory;

/// <summary>One material in the armour catalogue: its name on the wire, the line the player reads
/// and the numbers the mechanic uses.</summary>
public sealed class ArmourMaterial
{
    /// <summary>
    /// This is the catalogue name that an ArmourProfile's Material gives. Both it and DisplayName
    /// must be set wherever an instance is made.
    /// </summary>
    public required string Name { get; init; }

    public required string DisplayName { get; init; }

    /// <summary>Kilograms per cubic metre.</summary>
    public float DensityKgPerM3 { get; init; }

    /// <summary>Lambert's thickness factor: how much a metre of the material stands for against a
    /// shot, on the scale where rolled armour steel reads <c>4000</c>. Zero means the material's
    /// factor is unknown.</summary>
    public float LambertCoefficient { get; init; }

    /// <summary>Resistance to plate perforation, in pascals. Gates glancing alone; zero where the
    /// catalogue has none. Never enters the ballistic limit itself, which reads
    /// <see cref="LambertCoefficient"/>.
    /// </summary>
    public float ResistancePascals { get; init; }
}
