namespace KSArmory;

/// <summary>
/// The easing back of the tail end's drive tuck. It runs only when the settle has finished, the tilt
/// resting at its search-regime angle, and the mount has stopped in its stow. Its check is
/// <see cref="KSArmory.Tests.StowTuckTests"/>.
/// </summary>
public sealed class StowTuck
{
    public double Rad { get; private set; }

    /// <summary>Whether the tuck is spent, and with it the drive's claim on the joints.</summary>
    public bool DriveFree => Rad <= 0.0;

    /// <summary>
    /// One frame: ease toward <paramref name="tuckRad"/> at most <paramref name="rateRadPerSec"/> a second,
    /// a settle charge holding it at zero. Does nothing where the frame length is not a usable number.
    /// </summary>
    public void Step(double dt, bool parkedAndSettled, double tuckRad, double rateRadPerSec)
    {
        // Zero, negative, NaN or infinite frames leave Rad as it was.
        if(!(dt > 0.0) || !double.IsFinite(dt))
            return;

        double step = System.Math.Max(0.0, rateRadPerSec) * dt;
        // Leaving the parked and settled state sets the goal to zero, so the tuck eases back out.
        double goal = parkedAndSettled ? System.Math.Max(0.0, tuckRad) : 0.0;
        // Moves toward the goal from either side without overshoot. For example, 0.1 rad easing to
        // 0 at 0.5 rad/s over 0.1 s gives 0.05.
        Rad = Rad < goal ? System.Math.Min(goal, Rad + step) : System.Math.Max(goal, Rad - step);
    }

    public void Reset() => Rad = 0.0;
}
