namespace KSArmory;

/// <summary>
/// None is zero, so a round that names no guidance flies unguided.
/// </summary>
public enum GuidanceMode
{
    None,
    Seeker,
    AntiRadiation,
    Inertial
}
