namespace KSArmory;

/// <summary>
/// Launcher is zero, so a component that names no role reads as a launcher.
/// </summary>
public enum WeaponRole
{
    Launcher,
    Sensor,
    FireControl,
    Gun,
    Guidance,
    Camera
}
