/*
 * Internal two-value enum; Designate is zero and Add is one.
 */
namespace KSArmory;

internal enum TargetClick
{
    Designate,

    Add
}
