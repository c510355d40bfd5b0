/*
 * Internal three-value enum; WillFly is zero and so the default value.
 */
namespace KSArmory;

internal enum HopHold
{
    WillFly,
    BeyondOnePass,
    BeyondTheBudget
}
