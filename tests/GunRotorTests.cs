/*
 * Tests the rate at which a rotary gun's barrels turn for a given fire rate, and how a rotor ramps
 * that rate up and down while keeping its angle wrapped.
 */
namespace KSArmory.Tests;

public sealed class GunRotorTests
{
    [Fact]
    public void TheFiringRateIsTheMountsRoundsSplitAcrossItsMuzzles()
    {
        // The CIWS mount's 4500 rounds a minute over six muzzles is 750 turns a minute, and π/30
        // converts that to rad/s. A launcher with no gun gets 0.
        Assert.Equal(4500.0 / 6 * Math.PI / 30, GunRotor.FiringRateRadPerSec(Arsenal.Ciws), 9);
        var noGun = new LauncherProfile { PartId = "rail", DisplayName = "Rail", Munition = "AIM9J", Sensor = "AIM9SEEK" };
        Assert.Equal(0.0, GunRotor.FiringRateRadPerSec(noGun));
    }

    [Fact]
    public void TheRotorSpinsUpAndDownOverItsTimesAndKeepsItsAngleWrapped()
    {
        var rotor = new GunRotor();
        // Spinning up to 50 over 2 s ramps the rate at 25 rad/s², so one second of 0.01 s steps
        // reaches 25 and two seconds reach 50.
        for (var i = 0; i < 100; i++) rotor.Update(0.01, firing: true, 50, spinUpSeconds: 2, spinDownSeconds: 4);
        Assert.Equal(25, rotor.RateRadPerSec, 9);
        for (var i = 0; i < 100; i++) rotor.Update(0.01, firing: true, 50, spinUpSeconds: 2, spinDownSeconds: 4);
        Assert.Equal(50, rotor.RateRadPerSec, 9);
        Assert.InRange(rotor.AngleRad, -Math.PI, Math.PI);

        // Spinning down over 4 s loses 12.5 rad/s each second, so 2 s takes 50 down to 25. A zero
        // spin-down time stops the rotor at once.
        rotor.Update(2, firing: false, 50, spinUpSeconds: 2, spinDownSeconds: 4);
        Assert.Equal(25, rotor.RateRadPerSec, 9);
        rotor.Update(0.01, firing: false, 50, spinUpSeconds: 2, spinDownSeconds: 0);
        Assert.Equal(0, rotor.RateRadPerSec);
    }
}
