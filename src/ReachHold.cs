/*
 * Eight-value internal enum; Drawn is zero, so default(ReachHold) reads Drawn.
 */
namespace KSArmory;

internal enum ReachHold
{
    Drawn,
    NoShot,
    EpochUnmeasured,
    Unflown,
    SalvoAway,
    Spent,
    Full,
    NotAsked
}
