namespace KSArmory;

/// <summary>
/// When trying another round of a store is allowed, with no game after it. Its check is
/// <see cref="KSArmory.Tests.StoreRetargetTests"/>. Settles on the round only when that round exists;
/// the fit check is there still, and a round that does not fit is defused and named.
/// </summary>
internal static class StoreRetarget
{
    /// <summary>
    /// Whether the settle starting goes for a dedicated round, rather than finishing the chosen one.
    /// Yes while nothing has been released yet. Once anything is away, the rest are kept.
    /// </summary>
    public static bool Takes(bool releasedSince) => !releasedSince;

    /// <summary>
    /// Whether the round's tail end fits the announced reach; with no announcement there is nothing
    /// more to check. Its check is <see cref="KSArmory.Tests.StoreRetargetTests"/>.
    /// </summary>
    public static bool Reaches(in TailKitReach reach, Brutal.Numerics.double3 aimEcl)
        => !reach.Known || reach.Covers(aimEcl);
}
