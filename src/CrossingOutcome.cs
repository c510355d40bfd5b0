/*
 * Internal three-value enum; a zero-initialised field reads as Through.
 */
namespace KSArmory;

internal enum CrossingOutcome
{
    Through,
    Stopped,
    Glanced
}
