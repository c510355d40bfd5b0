using Brutal.Numerics;

namespace KSArmory;

/// <summary>One rocket engine nozzle as body-frame positions.</summary>
public readonly record struct SpinNozzle(double3 MouthBody, double3 ExhaustBody);

/// <summary>Additive runtime spin for any authored module. The rate ramps linearly from 0 over
/// SpinUpSeconds, producing a quadratic angle.</summary>
public sealed class RoundSpin
{
    public required double RateDegPerSecond { get; init; }
    public required double SpinUpSeconds { get; init; }
    public required SpinNozzle[] Nozzles { get; init; }
    public double IgnitionSeconds { get; init; } = 0.0;

    /// <summary>Authoritative spin angle (rad about +Z) at a time since release.</summary>
    public double RollRadAt(double sinceRelease)
    {
        // Negative ignition times are clamped, so the spin never starts before release.
        double dt = sinceRelease - System.Math.Max(0.0, IgnitionSeconds);
        // NaN or infinite times give no roll instead of propagating.
        if (!double.IsFinite(dt) || dt <= 0.0)
        {
            return 0.0;
        }
        double rate = double.DegreesToRadians(RateDegPerSecond);
        if (SpinUpSeconds <= 0.0)
        {
            return rate * dt;
        }
        // Angle integrates the linear ramp: before spin-up ends it is rate*dt²/(2*SpinUpSeconds),
        // then it continues linearly, offset by half the spin-up. E.g. 360°/s over 2s at dt=3
        // gives 2π*(3-1)=4π rad.
        return dt < SpinUpSeconds
            ? 0.5 * rate * dt * dt / SpinUpSeconds
            : rate * (dt - 0.5 * SpinUpSeconds);
    }

    public bool Burning(double sinceRelease)
    {
        double dt = sinceRelease - System.Math.Max(0.0, IgnitionSeconds);
        // True only during the spin-up window; with zero or negative SpinUpSeconds it is never
        // true.
        return dt >= 0.0 && dt < SpinUpSeconds;
    }
}
