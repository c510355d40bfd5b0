/*
 * Public two-value enum; Flare is zero and Chaff is one.
 */
namespace KSArmory;

public enum DecoyKind
{
    Flare,
    Chaff
}
