using System;

namespace KSArmory;

/// <summary>The one spin of a rotary gun, shared by every barrel on the mount.</summary>
public sealed class GunRotor
{
    /// <summary>Radians the barrels have turned through, wrapped to (-pi, pi].</summary>
    public double AngleRad { get; private set; }

    /// <summary>Radians per second now, signed.</summary>
    public double RateRadPerSec { get; private set; }

    /// <summary>
    /// Radians per second the rotor turns at while firing: the mount's rounds per minute split
    /// across its muzzles. A profile with no muzzles has no rate.
    /// </summary>
    public static double FiringRateRadPerSec(LauncherProfile profile)
    {
        if (profile.GunMuzzles.Length == 0)
            return 0.0;

        // Rounds per minute over muzzles gives barrel turns per minute, and pi/30 turns that into
        // rad/s. For example, 3000 rpm over 6 muzzles is 500 turns per minute, about 52.4 rad/s.
        return profile.GunRoundsPerMinute / profile.GunMuzzles.Length * 0.10471975511965977;
    }

    /// <summary>
    /// Spins toward <paramref name="firingRateRadPerSec"/> while <paramref name="firing"/> and back
    /// down to a stop otherwise.
    /// </summary>
    /// <remarks>
    /// <paramref name="spinUpSeconds"/> and <paramref name="spinDownSeconds"/> are how long a full
    /// spin-up and spin-down take; zero or less changes the rate at once.
    /// </remarks>
    public void Update(double dt, bool firing, double firingRateRadPerSec,
                       double spinUpSeconds, double spinDownSeconds)
    {
        // Zero, negative and NaN steps all leave the rotor untouched.
        if (!(dt > 0.0))
            return;

        double command = firing ? firingRateRadPerSec : 0.0;
        double tau     = firing ? spinUpSeconds : spinDownSeconds;
        // The step is sized from the firing rate in both directions, so a full spin-down from
        // firing rate also takes spinDownSeconds. For example, 50 rad/s with tau 2 s and dt 0.02 s
        // allows 0.5 rad/s per tick.
        double maxRateChange = tau > 0.0 ? firingRateRadPerSec / tau * dt : double.PositiveInfinity;

        RateRadPerSec += Math.Clamp(command - RateRadPerSec, -maxRateChange, maxRateChange);
        AngleRad = Turret.WrapPi(AngleRad + RateRadPerSec * dt);
    }
}
