/*
 * Internal six-value enum; Designates is zero and Unknown, last, is five.
 */
namespace KSArmory;

internal enum ReachVerdict
{
    Designates,
    Adds,
    OutsideReach,
    OffBody,
    Full,
    Unknown
}
