using System;

namespace KSArmory;

// The spent-case ejector's piston: the acceleration by which a muzzle speed drives the shuttle
// down its stroke, the time to run the stroke, and the share of a frame's step that covers it.
internal static class Ejector
{
    public const double HoldSeconds = 0.3;

    /// <summary>
    /// Constant push that takes the shuttle from rest to the muzzle speed over the stroke, v²/2s:
    /// speed 10 over stroke 0.5 gives 100.
    /// </summary>
    public static double Acceleration(double speed, double stroke) =>
        !(speed > 0d) || !(stroke > 0d) ? 0d : speed * speed / (2d * stroke);

    public static double StrokeSeconds(double speed, double stroke) =>
        !(speed > 0d) || !(stroke > 0d) ? 0d : 2d * stroke / speed;

    public static double ShareOfStep(double from, double h, double strokeSeconds)
    {
        if (!(h > 0d) || !(strokeSeconds > 0d)) return 0d;
        // The overlap of this step with the stroke, as a share of the step: from 0.08, step 0.05
        // and stroke 0.1 give 0.4.
        return Math.Clamp((Math.Min(from + h, strokeSeconds) - Math.Max(from, 0d)) / h, 0d, 1d);
    }

    // The shaft's extension along its axis, t seconds after the round crosses the gate: out
    // under a muzzle-speed push over `stroke`, held long enough to eject, and folded back by
    // `returnSeconds`.
    public static double ArmOffset(double t, double speed, double stroke, double returnSeconds)
    {
        double strokeSeconds = StrokeSeconds(speed, stroke);
        if (!(strokeSeconds > 0d) || !double.IsFinite(t) || t < 0d) return 0d;
        if (t < strokeSeconds) return 0.5 * Acceleration(speed, stroke) * t * t;
        double held = t - strokeSeconds - HoldSeconds;
        if (held < 0d) return stroke;
        // With no return time, the arm drops to zero right after the hold.
        if (!(returnSeconds > 0d) || held >= returnSeconds) return 0d;
        double u = held / returnSeconds;
        // Smoothstep easing, so the return leaves full extension and reaches zero without a jump.
        return stroke * (1d - u * u * (3d - 2d * u));
    }
}
