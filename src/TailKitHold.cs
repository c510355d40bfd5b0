/*
 * Internal four-value enum; the default is Unreadable, numbered zero.
 */
namespace KSArmory;

internal enum TailKitHold
{
    Unreadable,
    Known,
    Unguided,
    NoLanding
}
