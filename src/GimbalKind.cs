namespace KSArmory;

/// <summary>
/// AzimuthElevation is zero, so an optic that names no gimbal turns and tilts its head, as the
/// directors do; only a pod rolls and nods.
/// </summary>
public enum GimbalKind
{
    AzimuthElevation,
    RollNod
}
