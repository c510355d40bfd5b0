using System;
using System.Collections.Generic;

namespace KSArmory;

/// <summary>
/// The seat side of a release. <c>ReleaseItinerary</c> says what to do at each world;
/// this says it at each step, and which hop to fly when the bus arrives at one.
/// </summary>
internal static class ReleaseLoop
{
    /// <summary>
    /// The reserve, in m/s, that is released when a split leaves the first stop away. A hop
    /// that spends no more than this is not resolved again.
    /// </summary>
    public const double SplitNullReserveMetresPerSecond = 10.0;

    public const double TankMargin = 0.10;

    /// <summary>
    /// How many times one hop is resolved again at most.
    /// </summary>
    public const int MaxHopRounds = 4;

    /// <summary>
    /// The factor a hop's own ceiling is held above the pass it must fly.
    /// </summary>
    public const double HopCeilingMargin = 1.25;

    /// <summary>
    /// The m/s the planner is still free to spend when a split leaves the first stop away.
    /// Zero otherwise.
    /// </summary>
    public static double ReserveReleased(bool spendIt, bool firstStopAway)
    {
        return spendIt && firstStopAway ? SplitNullReserveMetresPerSecond : 0.0;
    }

    /// <summary>
    /// The budget with its reserve added. A budget or a reserve that is not positive and
    /// finite leaves the budget as it is.
    /// </summary>
    public static double BudgetWithReserve(double budgetMetresPerSecond, double reserveMetresPerSecond)
    {
        // A NaN or infinite reserve leaves the budget as it is.
        return budgetMetresPerSecond > 0.0
            && double.IsFinite(budgetMetresPerSecond)
            && reserveMetresPerSecond > 0.0
            && double.IsFinite(reserveMetresPerSecond)
            ? budgetMetresPerSecond + reserveMetresPerSecond
            : budgetMetresPerSecond;
    }

    /// <summary>
    /// A negative budget means no budget was given: the plan may spend without bound.
    /// </summary>
    public static double PlanningBudget(double budgetMetresPerSecond)
    {
        // Zero stays zero, and NaN is not below zero, so it passes through unchanged.
        return budgetMetresPerSecond < 0.0 ? double.PositiveInfinity : budgetMetresPerSecond;
    }

    /// <summary>
    /// The velocity the tanks allow: what is already spent plus 0.9 of the rocket equation's
    /// <c>Ve·ln(m_total / m_dry)</c>, taken at the exhaust velocity of the worst axis.
    /// </summary>
    /// <returns>
    /// <c>NaN</c> when the inputs cannot be read: a negative propellant mass, no dry mass,
    /// no exhaust velocity, or a value that is not finite.
    /// </returns>
    public static double TankCeilingMetresPerSecond(
        double spentMetresPerSecond,
        double propellantKg,
        double massKg,
        double worstAxisExhaustVelocity)
    {
        // Each test is written as a negation so that NaN inputs fail too.
        if (!(propellantKg >= 0.0) || !(massKg > propellantKg)
            || !(worstAxisExhaustVelocity > 0.0)
            || !double.IsFinite(massKg) || !double.IsFinite(worstAxisExhaustVelocity)
            || !double.IsFinite(spentMetresPerSecond))
        {
            return double.NaN;
        }

        // massKg is the total mass, so massKg - propellantKg is the dry mass, and the guard keeps
        // it positive. For example, Ve 3000, 1000 kg total and 500 kg propellant give 3000·ln 2 ≈
        // 2079 m/s.
        double fromKeplerian = worstAxisExhaustVelocity * Math.Log(massKg / (massKg - propellantKg));

        // With the numbers above and 300 m/s spent, the ceiling is 300 + 0.9·2079 ≈ 2171 m/s. A
        // negative spent counts as zero.
        return Math.Max(0.0, spentMetresPerSecond) + 0.9 * fromKeplerian;
    }

    /// <summary>
    /// The budget the walk may plan against, capped at the tank ceiling when that ceiling
    /// is finite.
    /// </summary>
    public static double CappedByTheTank(double budgetMetresPerSecond, double tankCeiling)
    {
        // With a finite ceiling, a negative budget becomes the ceiling itself. For example, -1 and
        // 1500 give 1500.
        return double.IsFinite(tankCeiling)
            ? Math.Min(PlanningBudget(budgetMetresPerSecond), tankCeiling) : PlanningBudget(budgetMetresPerSecond);
    }

    /// <summary>
    /// The velocity planning may still spend: the budget, capped at the tank ceiling less
    /// the reserve, and never below zero.
    /// </summary>
    public static double PlanningBudget(double budgetMetresPerSecond, double tankCeiling, double reserveMetresPerSecond)
    {
        // For example, a budget of 2000, a ceiling of 1800 and a reserve of 10 give 1790. A
        // ceiling below the reserve gives 0, and a negative reserve counts as zero.
        return double.IsFinite(tankCeiling)
            ? Math.Max(
                0.0,
                Math.Min(PlanningBudget(budgetMetresPerSecond), tankCeiling - Math.Max(0.0, reserveMetresPerSecond)))
            : PlanningBudget(budgetMetresPerSecond);
    }

    /// <returns>
    /// Whether the next step's order may replace the held one. Always, except where the walk
    /// turns at the split and did split: then only when the stop count is unchanged, or when
    /// shrinking is allowed and the fresh plan still has stops but fewer.
    /// </returns>
    public static bool MayReplan(
        bool turnsAtTheSplit,
        bool didSplit,
        int freshStops,
        int heldStops,
        bool mayShrink)
    {
        // For example, with 4 stops held, a fresh plan of 3 replaces it only when shrinking is
        // allowed. Fresh plans of 0 or 5 never replace it.
        return !(turnsAtTheSplit && didSplit)
            || freshStops == heldStops
            || (mayShrink && freshStops > 0 && freshStops < heldStops);
    }

    /// <summary>
    /// Whether the plan is allowed another round around the hop: only below the round cap,
    /// and only while the hop this round spent more than the reserve.
    /// </summary>
    public static bool ResolvesTheHopAgain(int roundsSoFar, double spentThisRoundMetresPerSecond)
    {
        // Rounds 0 to 3 may go again. A hop that spent exactly the reserve stops the rounds.
        return roundsSoFar < MaxHopRounds
            && spentThisRoundMetresPerSecond > SplitNullReserveMetresPerSecond;
    }

    /// <summary>The burn seconds a hop takes at an axis that is currently firing.
    /// Zero when the engine is cold (<paramref name="accelerationMetresPerSecond2"/>
    /// of 0) or there is no hop to burn.</summary>
    public static double HopBurnSeconds(double hopMetresPerSecond, double accelerationMetresPerSecond2)
    {
        // For example, 200 m/s at 4 m/s² takes 50 s.
        return hopMetresPerSecond > 0.0 && double.IsFinite(hopMetresPerSecond)
            && accelerationMetresPerSecond2 > 0.0 && double.IsFinite(accelerationMetresPerSecond2)
            ? hopMetresPerSecond / accelerationMetresPerSecond2 : 0.0;
    }

    /// <summary>
    /// Plan the walk the bus will fly: trim the targets to what fits, then check that the
    /// first stop is the one the bus is aimed at and that no stop's pass is beyond the
    /// bus's pass ceiling.
    /// </summary>
    public static ReleaseWalk Plan(IReadOnlyList<ReleaseItinerary.Target> targets, in ReleaseItinerary.Bus bus, IReadOnlyList<double> reachMetresPerMetrePerSecond, int lead)
    {
        var itinerary = TrimToWhatFits(targets, in bus, reachMetresPerMetrePerSecond, out int dropped);

        // Empty and single-stop walks return before the pass is measured, so their pass is
        // reported as 0.
        if (itinerary.Count == 0)
        {
            return new ReleaseWalk(itinerary, ReleaseWalkHold.NoStops, dropped, 0.0);
        }

        if (itinerary.Count == 1)
        {
            return new ReleaseWalk(itinerary, ReleaseWalkHold.OneStop, dropped, 0.0);
        }

        // Both sides are indices into the caller's target list, because the stops were mapped back
        // while trimming.
        if (itinerary.Stops[0].Target != lead)
        {
            return new ReleaseWalk(itinerary, ReleaseWalkHold.NotWhereTheBusIsAimed, dropped, 0.0);
        }

        // The largest pass any stop flies has to stay within the bus's pass ceiling.
        double pass = 0.0;
        for (int index = 0; index < itinerary.Count; index++)
        {
            pass = Math.Max(pass, itinerary.Stops[index].PassFlies);
        }

        // A pass exactly at the ceiling still walks.
        return pass > bus.PassCeilingMetresPerSecond
            ? new ReleaseWalk(itinerary, ReleaseWalkHold.HopBeyondOnePass, dropped, pass)
            : new ReleaseWalk(itinerary, ReleaseWalkHold.Walking, dropped, pass);
    }

    /// <summary>
    /// How long before the first arrival the release happens: the itinerary's own figure
    /// when the walk has stops and that figure is finite, otherwise the gate.
    /// </summary>
    public static double FirstBeforeArrivalSeconds(in ReleaseWalk walk, double gateSeconds)
    {
        return walk.Stops > 0 && double.IsFinite(walk.Itinerary.FirstBeforeArrivalSeconds)
            ? walk.Itinerary.FirstBeforeArrivalSeconds : gateSeconds;
    }

    /// <summary>
    /// What the walk asks the bus for at one step: which hop to fly toward and how many
    /// tubes to fire along the way.
    /// </summary>
    public static ReleaseStep Step(in ReleaseWalk walk, int stop, int awayThisStop)
    {
        int stops = walk.Stops;

        // An out-of-range stop reads as finished with no target, no next target and a NaN release
        // time.
        if (stops == 0 || stop < 0 || stop >= stops)
        {
            return new ReleaseStep(-1, 0, 0, false, false, true, -1, 0.0, double.NaN);
        }

        var current = walk.Itinerary.Stops[stop];

        int away = Math.Max(0, awayThisStop);

        // Once away reaches the stop's count, the step either hands over or finishes, and never
        // releases more.
        bool releaseHere = away < current.Warheads;

        // Only the last stop is terminal.
        bool turns = stop + 1 < stops;

        return new ReleaseStep(
            current.Target,
            current.Warheads,
            away,
            releaseHere,
            !releaseHere && turns,
            !releaseHere && !turns,
            turns ? walk.Itinerary.Stops[stop + 1].Target : -1,
            current.HopMetresPerSecond,
            current.BeforeArrivalSeconds,
            turns ? walk.Itinerary.Stops[stop + 1].HopMetresPerSecond : 0.0,
            turns ? walk.Itinerary.Stops[stop + 1].PassFlies : 0.0);
    }

    /// <summary>
    /// The velocity the bus must deliver before it releases: the hop, then the velocity owed
    /// at the release. Values that are not finite or are negative count as zero.
    /// </summary>
    public static double PassMustFly(double hopMetresPerSecond, double owedMetresPerSecond)
    {
        // For example, a hop of 120 with NaN owed gives 120.
        return Math.Max(0.0, Finite(hopMetresPerSecond)) + Math.Max(0.0, Finite(owedMetresPerSecond));
    }

    /// <summary>
    /// The ceiling a hop owns: the pass it must fly, times <see cref="HopCeilingMargin"/>,
    /// taken from the pass when one is given and from the hop otherwise. <c>NaN</c> when the
    /// hop owns no ceiling.
    /// </summary>
    public static double HopCeilingFor(
        bool ownCeiling, double hopMetresPerSecond, double owedMetresPerSecond,
        double passMetresPerSecond = double.NaN)
    {
        // For example, a pass of 80 and 20 owed give a ceiling of 1.25·100 = 125. A pass that is
        // zero or not finite falls back to the hop.
        return ownCeiling
            ? HopCeilingMargin * (double.IsFinite(passMetresPerSecond) && passMetresPerSecond > 0.0
                ? PassMustFly(passMetresPerSecond, owedMetresPerSecond)
                : PassMustFly(hopMetresPerSecond, owedMetresPerSecond))
            : double.NaN;
    }

    /// <summary>
    /// Whether the pass the hop must fly is within the ceiling.
    /// </summary>
    public static bool OnePassWillFly(double hopMetresPerSecond, double owedMetresPerSecond, double ceilingMetresPerSecond)
    {
        return PassMustFly(hopMetresPerSecond, owedMetresPerSecond) <= BusTrim.CeilingFor(ceilingMetresPerSecond);
    }

    /// <summary>
    /// The two ways a hop blocks a handover: <see cref="HopHold.BeyondOnePass"/> when the pass
    /// is beyond the ceiling, <see cref="HopHold.BeyondTheBudget"/> when what is spent plus
    /// the hop is beyond a finite budget.
    /// </summary>
    public static HopHold CanFlyTheHop(
        double hopMetresPerSecond, double owedMetresPerSecond, double ceilingMetresPerSecond,
        double spentMetresPerSecond, double budgetMetresPerSecond,
        double passMetresPerSecond = double.NaN)
    {
        double pass = PassMustFly(hopMetresPerSecond, owedMetresPerSecond);
        double passToFly =
            double.IsFinite(passMetresPerSecond) && passMetresPerSecond > 0.0
            ? PassMustFly(passMetresPerSecond, owedMetresPerSecond) : pass;

        if (passToFly > BusTrim.CeilingFor(ceilingMetresPerSecond))
        {
            return HopHold.BeyondOnePass;
        }

        // The budget is charged the hop alone, while the ceiling above is checked against the
        // given pass when there is one. The 1e-9 lets spent plus hop equal the budget despite
        // rounding. An infinite budget, as PlanningBudget gives for no budget, never blocks.
        return double.IsFinite(budgetMetresPerSecond)
            && Math.Max(0.0, Finite(spentMetresPerSecond)) + pass > budgetMetresPerSecond + 1e-9
            ? HopHold.BeyondTheBudget
            : HopHold.WillFly;
    }

    private static double Finite(double metresPerSecond)
    {
        return double.IsFinite(metresPerSecond) ? metresPerSecond : 0.0;
    }

    /// <summary>
    /// Tubes left for a stop right now: the loaded count, never more than the stop still
    /// takes and never below zero.
    /// </summary>
    public static int TubesLeftForStop(in ReleaseStep step, int loaded)
    {
        // For example, 5 loaded with 3 warheads and 1 away gives 2. If away is already at or
        // beyond the count, it gives 0.
        return Math.Max(0, Math.Min(Math.Max(0, loaded), step.Warheads - step.Away));
    }

    /// <remarks>
    /// Plan, and while not every stop fits, keep the stops that do and plan again, for at
    /// most eight rounds. The stops of each new plan are pointed back at the targets' indices
    /// in the original list.
    /// </remarks>
    private static ReleaseItinerary TrimToWhatFits(IReadOnlyList<ReleaseItinerary.Target> targets, in ReleaseItinerary.Bus bus, IReadOnlyList<double> reach, out int dropped)
    {
        dropped = 0;
        // An empty first plan returns at once with nothing dropped.
        var itinerary = ReleaseItinerary.Plan(targets, in bus, reach);

        if (itinerary.Count == 0)
        {
            return itinerary;
        }

        // Rounds 0 through 7 make at most eight re-plans. If the last one still does not fit, that
        // itinerary is returned as it stands.
        for (int round = 0; round <= 7; round++)
        {
            int fits = itinerary.Fits;

            if (fits >= itinerary.Count)
            {
                return itinerary;
            }

            var kept = new ReleaseItinerary.Target[fits];

            for (int slot = 0; slot < fits; slot++)
            {
                // Only the first fits stops are kept, in their planned order. Targets past that
                // prefix count as dropped even if a later plan could take them.
                kept[slot] = targets[itinerary.Stops[slot].Target];
            }

            // Dropped counts across every round, not only the last.
            dropped += itinerary.Count - fits;

            var atFits = ReleaseItinerary.Plan(kept, in bus, reach);
            var stops = new ReleaseItinerary.Stop[atFits.Count];

            for (int index = 0; index < stops.Length; index++)
            {
                stops[index] = atFits.Stops[index];
                // The re-plan numbers its stops by position in kept, and kept[slot] came from the
                // old stop at slot, so this maps each stop back to an index in the caller's
                // targets. It must read the old itinerary, so it has to run before the
                // reassignment below.
                stops[index].Target = itinerary.Stops[atFits.Stops[index].Target].Target;
            }

            itinerary = new ReleaseItinerary(stops, atFits.Means, atFits.WithoutWarheads);
        }

        return itinerary;
    }
}

/// <summary>
/// One step of a walk, in the terms the seat's release arm works with: how many tubes
/// to fire at this stop and which hop to fly.
/// </summary>
internal readonly record struct ReleaseStep(
    int Target,
    int Warheads,
    int Away,
    bool ReleaseHere,
    bool Handover,
    bool Finished,
    int NextTarget,
    double HopMetresPerSecond,
    // How long before this target's arrival the warheads are released.
    double BeforeArrivalSeconds,
    // The hop into the next target; 0 on a terminal step.
    double NextHopMetresPerSecond = 0.0,
    // The pass the next target flies; 0 on a terminal step.
    double NextPassMetresPerSecond = 0.0)
{
    /// <summary>The log line for this step.</summary>
    public string Say(int stop, int stops, double spentMetresPerSecond, double leftMetresPerSecond)
    {
        // Stop and target are shown counting from one.
        return
            $"stop {stop + 1} of {stops}: target {Target + 1} takes {Warheads} warhead"
            + $"{(Warheads == 1 ? "" : "s")}, released {BeforeArrivalSeconds:F0} s before arrival"
            + (HopMetresPerSecond > 0.0 ? $", hop cost {HopMetresPerSecond:F2} m/s" : ", no hop")
            + $" ({spentMetresPerSecond:F1} m/s spent, {leftMetresPerSecond:F1} left)";
    }
}
