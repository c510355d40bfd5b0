/*
 * Tests the pure rules behind burst radiation and the mushroom cloud. These cover the fission
 * share by yield, the prompt dose near the fireball, and when stem and cloud fallout land with and
 * without wind. They also cover cloud size by yield, the smooth ramp, and the air column over a
 * body.
 */
using KSA;

namespace KSArmory.Tests;

public sealed class RadiationRulesTests
{
    [Fact]
    public void TheFissionShareIsAllOfSmallYieldsAndHalfOfLargeOnes()
    {
        // Yields of 50 or NaN are all fission, and 5000 is half. In between the share falls
        // linearly in log10, from 1 at 100 to 0.5 at 1000, so 316 gives 1 - 0.5·log10(3.16).
        Assert.Equal(1.0, BurstRadiation.FissionShare(50));
        Assert.Equal(1.0, BurstRadiation.FissionShare(double.NaN));
        Assert.Equal(0.5, BurstRadiation.FissionShare(5000));
        Assert.Equal(1.0 - 0.5 * Math.Log10(3.16), BurstRadiation.FissionShare(316), 12);
    }

    [Fact]
    public void ThePromptDoseStaysFiniteInsideTheFireball()
    {
        // Inside the fireball the distance is held at its edge, so the centre gets the edge's
        // dose. A larger last argument lowers it.
        var edge = MushroomCloud.FireballRadius(20);
        Assert.Equal(BurstRadiation.PromptDoseSv(20, edge, 0), BurstRadiation.PromptDoseSv(20, 0, 0));
        Assert.True(BurstRadiation.PromptDoseSv(20, edge, 500) < BurstRadiation.PromptDoseSv(20, edge, 0));
    }

    [Fact]
    public void WithoutWindTheStemLandsEverythingWithinThePromptPhase()
    {
        // With no air, everything lands by the end of the prompt phase at any distance.
        var still = BurstRadiation.Plume.For(100, 1, hasAir: false);
        Assert.Equal(BurstRadiation.PromptPhaseSeconds, still.ArrivalSeconds(50_000));
        Assert.Equal(1.0, still.Landed(BurstRadiation.PromptPhaseSeconds));
    }

    [Fact]
    public void InWindTheCloudArrivesWithTheWindAndSettlesSlowly()
    {
        var windy = BurstRadiation.Plume.For(100, 1, hasAir: true);
        // With air, fallout at 67 km arrives after distance over wind speed, but never before the
        // prompt phase ends, as the 100 m case shows.
        Assert.Equal(67_000 / BurstRadiation.WindMetresPerSecond, windy.ArrivalSeconds(67_000), 9);
        Assert.Equal(BurstRadiation.PromptPhaseSeconds, windy.ArrivalSeconds(100));
        // The stem is down by the end of the prompt phase; the cloud has barely begun to settle.
        Assert.InRange(windy.Landed(BurstRadiation.PromptPhaseSeconds), BurstRadiation.StemShare, 0.35);
        // After a million seconds, over 99% has landed.
        Assert.True(windy.Landed(1e6) > 0.99);
    }

    [Fact]
    public void TheCloudScalesWithYield()
    {
        // A 1e6 kg charge is one kiloton, and the fireball radius scales as yield to the 0.4. A
        // 100 kt cloud top is 14 to 16 km high, and zero or negative yields give zero sizes.
        Assert.Equal(1.0, MushroomCloud.KilotonsFor(1e6));
        Assert.Equal(Math.Pow(1000, 0.4), MushroomCloud.FireballRadius(1000) / MushroomCloud.FireballRadius(1), 9);
        Assert.InRange(MushroomCloud.CloudTop(100), 14_000, 16_000);
        Assert.True(MushroomCloud.CapRadius(1000) > MushroomCloud.CapRadius(1));
        Assert.Equal(0.0, MushroomCloud.FireballRadius(0) + MushroomCloud.CloudTop(0) + MushroomCloud.CapRadius(-1));
    }

    [Fact]
    public void TheRampIsFlatOutsideItsEndsAndSmoothBetween()
    {
        // Below 30 gives 0 and above 60 gives 1. Between them, t = (x - 30)/30 goes through 3t² -
        // 2t³, so 37.5 gives t = 0.25 and 0.1875 - 0.03125 = 0.15625.
        Assert.Equal(0.0, Ramp.Smooth(30, 60, 10));
        Assert.Equal(1.0, Ramp.Smooth(30, 60, 90));
        Assert.Equal(0.5, Ramp.Smooth(30, 60, 45));
        Assert.Equal(0.15625, Ramp.Smooth(30, 60, 37.5));
    }

    [Fact]
    public void TheAirOfAKnownAtmosphereWeighsItsPressure()
    {
        // An isothermal air at 250 K over a body with surface gravity 10 m/s².
        var body = new Celestial("Test", 1_000_000, 1e13)
        {
            BodyTemplate = new BodyTemplate { Atmosphere = new AtmosphereReference(100_000, 200, [0], [250]) },
        };
        // Density at the surface is 100000 / (200 × 250) = 2. The column above is the pressure
        // over surface gravity (1e13 / 1e6² = 10), so 100000 / 10 = 10000.
        var air = KsaWorld.BodyAirOf(body);
        Assert.True(air.HasAir);
        Assert.Equal(2.0, air.DensityAt(0), 12);
        Assert.Equal(10_000, air.ColumnAbove(0), 9);
        Assert.True(air.ColumnAbove(10_000) < air.ColumnAbove(0));
    }

    [Fact]
    public void ABodyWithoutAirHasNone()
    {
        // A body with no template atmosphere reports no air, zero density and zero column.
        var air = KsaWorld.BodyAirOf(new Celestial("Rock", 1_000_000, 1e13));
        Assert.False(air.HasAir);
        Assert.Equal(0.0, air.DensityAt(0));
        Assert.Equal(0.0, air.ColumnAbove(0));
    }
}
