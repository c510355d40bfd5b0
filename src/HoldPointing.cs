using System;

namespace KSArmory;

/// <summary>
/// When a hold starts turning the busses toward the gain, so each is on its line by ignition.
/// </summary>
/// <remarks>
/// <see cref="Points"/> turns <see cref="TurnSeconds"/> — how long a turn takes — into when to
/// start it.
/// </remarks>
internal static class HoldPointing
{
    /// <summary>Seconds of slack added to every lead.</summary>
    public const double MarginSeconds = 30.0;

    /// <summary>Ceiling on how far ahead of ignition the busses are turned.</summary>
    public const double MaxLeadSeconds = 300.0;

    /// <summary>
    /// Seconds past its lead that a ship already pointing keeps pointing, so a refired burn does
    /// not turn it away and back.
    /// </summary>
    public const double RedriftSeconds = 60.0;

    /// <summary>Multiplied onto the arithmetic bang-bang estimate to cover controller transients.</summary>
    private const double ControllerSlack = 1.5;

    /// <summary>
    /// Seconds a bus takes to swing through `angleRad` out of a standing stop,
    /// with both ends at rest.
    /// </summary>
    /// <remarks>
    /// Bang-bang over the angle: torque until the ship is half-way there, then the same back to
    /// zero, which is twice the time to traverse the first half. For a swing short enough to hit
    /// no rate limit that is <c>2·sqrt(θ/α)</c>; past <c>ω_max² / α</c> the profile becomes
    /// trapezoidal in rate and the time is <c>θ/ω_max + ω_max/α</c>.
    ///
    /// <para><c>NaN</c> with no torque — there is no number to compute time from.</para>
    /// </remarks>
    public static double TurnSeconds(double angleRad, double accelRadPerS2, double rateLimitRadPerS)
    {
        double a = Math.Abs(angleRad);
        if (a == 0.0) return 0.0;
        // A zero angle has already returned 0, so a ship with no torque still reports no turn when
        // it needs none.
        if (!(accelRadPerS2 > 0.0) || !double.IsFinite(accelRadPerS2)) return double.NaN;

        // ω_max²/α is the angle at which speeding up to ω_max and braking back, each covering
        // ω_max²/(2α), just fills the swing. Both formulas agree there: ω=0.1, α=0.01 gives 1 rad
        // and 20 s either way.
        if (rateLimitRadPerS > 0.0
            && double.IsFinite(rateLimitRadPerS)
            && a >= rateLimitRadPerS * rateLimitRadPerS / accelRadPerS2)
        {
            return a / rateLimitRadPerS + rateLimitRadPerS / accelRadPerS2;
        }

        // For example, 0.5 rad at 0.01 rad/s² takes 2·sqrt(50), about 14.1 s.
        return 2.0 * Math.Sqrt(a / accelRadPerS2);
    }

    /// <summary>
    /// Seconds before ignition a bus starts turning: the turn with slack and margin, clamped to
    /// <see cref="MarginSeconds"/> and <see cref="MaxLeadSeconds"/>.
    /// </summary>
    public static double LeadSeconds(double angleRad, double accelRadPerS2, double rateLimitRadPerS)
    {
        double t = TurnSeconds(angleRad, accelRadPerS2, rateLimitRadPerS);
        // With no torque to time the turn by, the ship starts as early as allowed.
        if (!double.IsFinite(t)) return MaxLeadSeconds;
        // For example, a 20 s turn gives 1.5·20+30 = 60 s; a 200 s turn would give 330 s and is
        // held to 300 s.
        return Math.Clamp(ControllerSlack * t + MarginSeconds, MarginSeconds, MaxLeadSeconds);
    }

    /// <summary>
    /// Whether a ship should slew toward its bias at this tick rather than hold its tether.
    /// </summary>
    /// <param name="secondsToIgnition">Seconds left to ignition; not finite means point now.</param>
    /// <param name="leadSeconds">This ship's lead; see <see cref="LeadSeconds"/>.</param>
    /// <param name="pointingNow">Whether this ship is already pointing.</param>
    public static bool Points(double secondsToIgnition, double leadSeconds, bool pointingNow)
    {
        // With a 60 s lead, a ship not yet pointing starts at 60 s to go, while one already
        // pointing keeps on until 120 s to go.
        if (!double.IsFinite(secondsToIgnition)) return true;

        // A ship already on its line keeps it for a refired burn.
        return pointingNow ? secondsToIgnition <= leadSeconds + RedriftSeconds
                           : secondsToIgnition <= leadSeconds;
    }
}
