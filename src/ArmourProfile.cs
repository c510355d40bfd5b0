namespace KSArmory;

/// <summary>
/// One plate's stats as read off the authored parts: its material by catalogue name and its
/// thickness, in millimetres.
/// </summary>
public sealed class ArmourProfile
{
    /// <summary>
    /// Thickness here is in millimetres, while ArmourLayer takes metres, so it must be divided by
    /// 1000 on the way.
    /// </summary>
    public required string PartId { get; init; }

    /// <summary>
    /// The catalogue name of the plate's material.
    /// </summary>
    public required string Material { get; init; }

    /// <summary>The plate's thickness, in millimetres; zero is a plate whose thickness is not
    /// known.</summary>
    public float ThicknessMm { get; init; }
}
