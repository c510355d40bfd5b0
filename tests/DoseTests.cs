/*
 * Tests the hook that adds nuclear burst radiation to KSA's dose rates. A burst raises the cosmic
 * rate until its prompt phase ends. A burst above the air adds a belt shell that the storm factor
 * leaves unscaled, and the shell ages only from its burst. Each test clears all bursts and
 * installs the hook, then removes it. The tests run in the Host collection, so these shared
 * statics are not used by tests running in parallel.
 */
using System.Reflection;
using KSA;

namespace KSArmory.Tests;

[Collection("Host")]
public sealed class DoseTests : IDisposable
{
    public DoseTests()
    {
        Radioactivity.Clear();
        DoseRateHook.Install();
    }

    public void Dispose()
    {
        DoseRateHook.Remove();
        Radioactivity.Clear();
    }

    /// <summary>
    /// An airless test body, given a magnetosphere only when one is passed in.
    /// </summary>
    private static Celestial Airless(MagnetosphereReference? field = null) =>
        new("Moon", 1_737_000, 4.9e12) { BodyTemplate = new BodyTemplate { MagnetosphereReference = field } };

    /// <summary>
    /// Starts a burst with zero coupling and no air. Its surface point lies on the mean radius
    /// straight below the burst, along the burst's up direction.
    /// </summary>
    private static void Burst(Celestial body, double3 at, double chargeKg) =>
        Radioactivity.Begin(body, at, at, Vec.Unit(at) * body.MeanRadius, Vec.Unit(at), new double3(0, 1, 0),
            chargeKg, coupling: 0, hasAir: false, thin: true);

    private static double Cosmic(Celestial body, double3 at) =>
        Radiation.ComputeDoseRates(body, at, double3.Zero, 0).Cosmic.Value;

    [Fact]
    public void ABurstRaisesKsasCosmicDoseUntilItIsSpent()
    {
        var body = Airless();
        var craft = new double3(body.MeanRadius + 5_000, 0, 0);
        // Without a burst the cosmic rate is KSA's base constant. A burst 1 km below the craft
        // raises it, and advancing by the prompt phase restores it exactly.
        Assert.Equal(Radiation.CosmicSievertsPerSecond, Cosmic(body, craft));

        Burst(body, new double3(body.MeanRadius + 4_000, 0, 0), 1e6);
        Assert.True(Cosmic(body, craft) > Radiation.CosmicSievertsPerSecond);

        Radioactivity.Update(BurstRadiation.PromptPhaseSeconds);
        Assert.Equal(Radiation.CosmicSievertsPerSecond, Cosmic(body, craft));
    }

    [Fact]
    public void ABurstAboveTheAirFillsABeltThatTheStormDoesNotScale()
    {
        var field = new MagnetosphereReference();
        var natural = new RadiationBeltReference(1.5, 0.3, 10, 1);
        field.Belts.Add(natural);
        var body = Airless(field);
        // KSA's orbit dose average, built against the shells as they were.
        var cache = typeof(KSA.Program).GetField("_orbitDoseAverageCache", BindingFlags.Static | BindingFlags.NonPublic)!.GetValue(null)!;
        var builtAgainst = cache.GetType().GetField("_magnetosphere", BindingFlags.Instance | BindingFlags.NonPublic)!;
        builtAgainst.SetValue(cache, field);

        var at = new double3(1.3 * body.MeanRadius, 0, 0);
        Burst(body, at, 1e9);

        // The burst adds exactly one shell beside the natural belt.
        var shell = Assert.Single(field.Belts, b => b != natural);
        Assert.Null(builtAgainst.GetValue(cache));
        // A belt's dose at shell L is its peak in mSv/h, scaled by a Gaussian in L around the
        // belt's centre.
        static double Peak(RadiationBeltReference belt, double l) =>
            belt.PeakMilliSvPerHour * Math.Exp(-0.5 * Math.Pow((l - belt.L) / belt.HalfWidth, 2));
        // The natural belt is multiplied by the storm factor, and the burst's shell is added
        // unscaled. The rate comes in Sv/s, so multiplying by 3.6e6 gives mSv/h.
        var expected = Peak(natural, 1.3) * Radiation.StormDoseFactor + Peak(shell, 1.3);
        var belt = Radiation.ComputeDoseRates(body, at, double3.Zero, 0).Belt.Value * 3.6e6;
        Assert.Equal(expected, belt, expected * 1e-9);

        // Clearing removes the added shell and leaves only the natural belt.
        Radioactivity.Clear();
        Assert.Equal([natural], field.Belts);
    }

    [Fact]
    public void ABeltFilledAfterALongQuietAgesOnlyFromItsBurst()
    {
        var field = new MagnetosphereReference();
        field.Belts.Add(new RadiationBeltReference(1.5, 0.3, 10, 1));
        var body = Airless(field);
        // A billion quiet seconds pass before the burst. Afterwards the new shell's peak must stay
        // within 0.01% over a minute, so the quiet does not age it.
        Radioactivity.Update(1e9);

        Burst(body, new double3(1.3 * body.MeanRadius, 0, 0), 1e9);
        var peak = field.Belts[1].PeakMilliSvPerHour;
        Radioactivity.Update(60);
        Assert.Equal(peak, field.Belts[1].PeakMilliSvPerHour, peak * 1e-4);
    }
}
