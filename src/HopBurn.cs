using System;
using Brutal.Numerics;

namespace KSArmory;

/// <summary>
/// The outer hold's burn, taken apart into turning toward the gain, pushing along where that
/// points, and turning back.
/// </summary>
internal sealed class HopBurn
{
    /// <summary>
    /// At or below this many m/s of gain the burn is not started.
    /// </summary>
    public const double EngineAboveMetresPerSecond = 10.0;

    /// <summary>
    /// m/s left to the nozzles when the burn stops.
    /// </summary>
    public const double LeaveForTheNozzlesMetresPerSecond = 1.0;

    /// <summary>
    /// Seconds between burn resolves.
    /// </summary>
    public const double ResolveEverySeconds = 2.0;

    /// <summary>
    /// Seconds the nose takes to swing to the heading, and again to come back.
    /// </summary>
    public const double TurnsSeconds = 27.0;

    /// <summary>
    /// Metres the ship must be clear before the turn toward the gain starts.
    /// </summary>
    public const double ClearMetres = 10.0;

    /// <summary>
    /// Seconds a turn may take at most — a nose that never comes round must not hold the hop
    /// forever.
    /// </summary>
    public const double TurnCapSeconds = 60.0;

    /// <summary>
    /// Degrees of nose off what is left to gain past which a burn stops.
    /// </summary>
    public const double OffLineDegrees = 20.0;

    /// <summary>Seconds a burn waits at most for a stack in the way.</summary>
    public const double StackHoldCapSeconds = 240.0;

    /// <summary>
    /// _lineCci and _backToCci are kept as unit headings.
    /// </summary>
    private readonly BusTurn _turn = new();
    private double3 _backToCci;
    private double3 _lineCci;
    private double _sinceResolve;

    public Stage Now { get; private set; }

    /// <summary>Whether the burn is in a state that holds the ship on its line.</summary>
    public bool Holds => Now is Stage.Pending or Stage.Pointing or Stage.Burning or Stage.TurningBack;

    /// <summary>Whether the engines actually burnt.</summary>
    public bool Burnt { get; private set; }

    /// <summary>m/s this burn was asked to buy — `NaN` until one has been asked for.</summary>
    public double AskedMetresPerSecond { get; private set; } = double.NaN;

    /// <summary>m/s still to gain when the burn stopped.</summary>
    public double LeftMetresPerSecond { get; private set; } = double.NaN;

    /// <summary>Why the burn ended or produced nothing.</summary>
    public string Said { get; private set; } = "";

    /// <summary>Seconds spent turning.</summary>
    public double TurnedSeconds { get; private set; }

    /// <summary>Seconds the engines actually burnt for.</summary>
    public double BurnSeconds { get; private set; }

    /// <summary>Seconds the burn has waited for a stack in the way.</summary>
    public double HeldForTheStackSeconds { get; private set; }

    /// <summary>Start a burn; once it is done the nose turns back to `backToCci`.</summary>
    public void Begin(double3 backToCci)
    {
        _backToCci = Vec.Unit(backToCci);
        _lineCci = Vec.Zero;
        _sinceResolve = 0.0;
        Burnt = false;
        AskedMetresPerSecond = double.NaN;
        BurnSeconds = 0.0;
        TurnedSeconds = 0.0;
        HeldForTheStackSeconds = 0.0;
        LeftMetresPerSecond = double.NaN;
        Said = "";
        // Clearing every result here keeps one burn's figures out of the next.
        _turn.Reset();
        Now = Stage.Pending;
    }

    /// <summary>
    /// Only the stage and the turn are cleared; the last burn's results stay readable.
    /// </summary>
    public void Reset()
    {
        _turn.Reset();
        Now = Stage.Idle;
    }

    /// <summary>How close the ship comes to the stack while burning along `lineCci` and coasting
    /// after it, sampled every 0.25 s.</summary>
    public static double ClosestToTheStackMetres(
        double3 fromStackCci, double3 relativeCci, double3 lineCci,
        double accelerationMetresPerSecond2, double metresPerSecond, double coastSeconds = 120.0)
    {
        // A zero line gives no direction to burn along. Acceleration is not checked here; a
        // non-positive value just means a pure coast.
        if (!Vec.IsFinite(fromStackCci) || !Vec.IsFinite(relativeCci)
                || !(Vec.Len2(lineCci) > 0.0))
        {
            return double.NaN;
        }

        double3 unit = Vec.Unit(lineCci);
        double accel = accelerationMetresPerSecond2 > 0.0 ? accelerationMetresPerSecond2 : 0.0;
        // Burn length is Δv over acceleration. For example, 50 m/s at 2 m/s² takes 25 s, and
        // sampling then runs to 145 s.
        double burn = accel > 0.0 && metresPerSecond > 0.0 ? metresPerSecond / accel : 0.0;
        double end = burn + Math.Max(0.0, coastSeconds);

        // The starting distance counts, so the result is never more than the gap at t=0.
        double closest = Vec.Len(fromStackCci);
        for (double t = 0.25; t <= end; t += 0.25)
        {
            double burning = Math.Min(t, burn);
            // Separation along the line is ½a·b² while burning, then grows at a·b. For example,
            // a=2, b=25, t=30 gives 2·25·(12.5+5) = 875 m.
            double3 apart = fromStackCci + relativeCci * t
                + unit * (accel * burning * (0.5 * burning + (t - burning)));
            closest = Math.Min(closest, Vec.Len(apart));
        }

        return closest;
    }

    /// <summary>What this tick asks of everything.</summary>
    /// <param name="toGainCci">What is left to gain.</param>
    /// <param name="noseCci">Where the nose points.</param>
    /// <param name="stackInTheWay">A stack on the line holds the burn, for at most
    /// <see cref="StackHoldCapSeconds"/>.</param>
    public Decision Update(double stepSeconds, double3 toGainCci, double3 noseCci,
                           double accelerationMetresPerSecond2,
                           double releasedMetres = double.NaN,
                           bool stackInTheWay = false)
    {
        double left = Vec.Len(toGainCci);

        switch (Now)
        {
            case Stage.Pending:
                // This is rewritten on every Pending tick, so it keeps the gain from the tick the
                // burn left Pending.
                AskedMetresPerSecond = left;
                // The negated tests catch NaN. For example, 8 m/s of gain ends here as "8.0 m/s is
                // the nozzles'".
                if (!(left > EngineAboveMetresPerSecond) || !(accelerationMetresPerSecond2 > 0.0))
                {
                    Finish(left > 0.0
                        ? $"{left:F1} m/s is the nozzles'"
                        : "nothing to gain");
                    return Holding();
                }

                // Wait until the ship is clear.
                if (releasedMetres < ClearMetres)
                    return Holding();

                // The default NaN releasedMetres passes the clearance check above, since NaN <
                // ClearMetres is false. The stack only delays the burn: once 240 s have been held,
                // it goes ahead anyway.
                if (stackInTheWay && HeldForTheStackSeconds < StackHoldCapSeconds)
                {
                    HeldForTheStackSeconds += Math.Max(0.0, stepSeconds);
                    return Holding();
                }

                // The line is fixed here for the turn; Burn re-aims it at the remaining gain each
                // tick.
                _lineCci = Vec.Unit(toGainCci);
                _turn.Begin(_lineCci, TurnCapSeconds);
                Now = Stage.Pointing;
                return new Decision(_lineCci, EngineOn: false, ResolveNow: false);

            case Stage.Pointing:
                TurnedSeconds += Math.Max(0.0, stepSeconds);
                if (_turn.Update(stepSeconds, noseCci) == BusTurn.Stage.Turning)
                    return new Decision(_lineCci, EngineOn: false, ResolveNow: false);

                // A capped pointing turn ends without a turn-back, and Burnt stays false.
                if (_turn.Now == BusTurn.Stage.Capped)
                {
                    // Not on the line within `TurnCapSeconds`: give the hop up.
                    Finish($"not on the hop's line after {TurnCapSeconds:F0} s, so the nozzles fly it");
                    return Holding();
                }

                // The burn starts on the same tick the turn ends, and Burnt is set even if Burn
                // stops at once.
                Now = Stage.Burning;
                Burnt = true;
                return Burn(stepSeconds, toGainCci, noseCci, accelerationMetresPerSecond2, left);

            case Stage.Burning:
                return Burn(stepSeconds, toGainCci, noseCci, accelerationMetresPerSecond2, left);

            case Stage.TurningBack:
                TurnedSeconds += Math.Max(0.0, stepSeconds);
                if (_turn.Update(stepSeconds, noseCci) == BusTurn.Stage.Turning)
                    return new Decision(_backToCci, EngineOn: false, ResolveNow: false);

                // A capped turn-back holds where the nose got to.
                if (_turn.Now == BusTurn.Stage.Capped)
                    _backToCci = _turn.ReachedCci;

                Now = Stage.Done;
                return Holding();

            default:
                return Holding();
        }
    }

    private Decision Burn(double stepSeconds, double3 toGainCci, double3 noseCci,
                          double accelerationMetresPerSecond2, double left)
    {
        double3 along = Vec.Unit(noseCci);
        // With no nose direction, all that is left is taken as lying along the nose, and the angle
        // as zero.
        double fromNose = along.Equals(Vec.Zero) ? left : Vec.Dot(toGainCci, along);
        double offLine = along.Equals(Vec.Zero) || !(left > 0.0)
            ? 0.0
            : double.RadiansToDegrees(Vec.AngleBetween(along, toGainCci));

        double stepped = Math.Max(0.0, accelerationMetresPerSecond2) * Math.Max(0.0, stepSeconds);
        // This stops when one more step would leave 1 m/s or less along the nose. For example, 5
        // m/s² over 0.1 s is 0.5, so 1.4 m/s stops. A negative fromNose, from overshooting, stops
        // too.
        bool estimateLeaves = fromNose - stepped <= LeaveForTheNozzlesMetresPerSecond;
        bool offLineNow = offLine > OffLineDegrees;
        if (estimateLeaves || offLineNow)
        {
            LeftMetresPerSecond = left;
            Said = offLineNow
                ? $"stopped {offLine:F0} deg off what is left to gain"
                : $"stopped with {left:F2} m/s for the nozzles";
            return TurnBack();
        }

        BurnSeconds += Math.Max(0.0, stepSeconds);
        // Only burning time counts toward the 2 s resolve interval.
        _sinceResolve += Math.Max(0.0, stepSeconds);
        bool resolve = _sinceResolve >= ResolveEverySeconds;
        if (resolve)
            _sinceResolve = 0.0;

        // The line follows the remaining gain, but the stop tests use the nose, so a nose trailing
        // by more than 20° ends the burn.
        if (left > 0.0)
            _lineCci = Vec.Unit(toGainCci);

        return new Decision(_lineCci, EngineOn: true, ResolveNow: resolve);
    }

    private Decision Holding() => new(_backToCci, EngineOn: false, ResolveNow: false);

    private Decision TurnBack()
    {
        // With no heading to return to, the burn goes straight to Done.
        if (_backToCci.Equals(Vec.Zero))
        {
            Now = Stage.Done;
            return Holding();
        }

        _turn.Begin(_backToCci, TurnCapSeconds);
        Now = Stage.TurningBack;
        return new Decision(_backToCci, EngineOn: false, ResolveNow: false);
    }

    private void Finish(string why)
    {
        Said = why;
        Now = Stage.Done;
    }

    internal enum Stage
    {
        Idle,
        Pending,
        Pointing,
        Burning,
        TurningBack,
        Done
    }

    /// <param name="LineCci">Where the nose should point this tick.</param>
    /// <param name="EngineOn">Whether the ship should be asked for thrust.</param>
    /// <param name="ResolveNow">Whether to fold the measured Δv into the predictor now.</param>
    internal readonly record struct Decision(double3 LineCci, bool EngineOn, bool ResolveNow);
}
