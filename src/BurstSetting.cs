/*
 * Public three-value enum numbered from zero in declaration order, so Land is the default.
 */
namespace KSArmory;

public enum BurstSetting
{
    Land,
    WaterSurface,
    Underwater
}
