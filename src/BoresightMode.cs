namespace KSArmory;

/// <summary>
/// PartForward is zero, so a sensor that names no boresight looks along its own part.
/// </summary>
public enum BoresightMode
{
    PartForward,
    MountNormal
}
