/*
 * Public four-value enum; Colour is zero and so the default.
 */
namespace KSArmory;

public enum SensorMode
{
    Colour,
    Tv,
    WhiteHot,
    BlackHot
}
