/*
 * Public three-value enum; default(SeekerPick) is Target, numbered zero.
 */
using Brutal.Numerics;

namespace KSArmory;

public enum SeekerPick
{
    Target,
    Decoy,
    Lost
}
