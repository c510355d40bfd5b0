/*
 * Public three-value enum; the default is Radar, and None is two, not zero.
 */
namespace KSArmory;

public enum SeekerBand
{
    Radar,
    Infrared,
    None
}
