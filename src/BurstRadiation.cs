using System;
using Brutal.Numerics;

namespace KSArmory;

internal static class BurstRadiation
{
    public const double SecondsPerHour = 3600.0;

    // Prompt gamma.
    public const double PromptSvM2PerKt = 5.8e6;
    public const double PromptColumnKgPerM2 = 527.0;
    public const double PromptYieldExponent = 0.075;
    public const double PromptReferenceKt = 15.0;
    public const double PlaneSvM2PerSecondPerKt = 18151.499233333332;
    public const double GammaColumnKgPerM2 = 171.0;
    public const double PointSvM2PerSecondPerKt = 8303.522064653858;

    // Where the released gamma goes: a local share near the ground, the rest with the stem and the cloud.
    public const double LocalShare = 0.6;
    public const double StemShare = 0.30;
    public const double WindMetresPerSecond = 6.7;
    public const double SettleMetresPerSecond = 3.0;
    public const double PlumeCoreShare = 0.3;
    public const double CrosswindSpread = 0.04;
    public const double PromptPhaseSeconds = 60.0;

    public const double BeltMilliSvPerHourPerFissionKt = 5.714285714285714;
    public const double BeltReferenceL = 1.2;
    public const double BeltLongLifeL = 1.25;

    // Durations in seconds.
    public const double BeltLongLifeSeconds = 3.15576e7;
    public const double BeltShortestLifeSeconds = 432000.0;

    // Fission share of the yield, falling from all of it at 100 kt to half at 1000 kt.
    public static double FissionShare(double kt)
    {
        // Also gives 1 for NaN and non-positive yields. The curve meets both limits: 316 kt gives
        // 1 - 0.5·log10(3.16), about 0.75.
        if (!(kt > 100.0)) return 1.0;
        if (kt >= 1000.0) return 0.50;
        return 1.0 - 0.50 * Math.Log10(kt / 100.0);
    }

    /// <summary>
    /// Prompt gamma reaching <paramref name="slantMetres"/> at the instant of detonation.
    /// </summary>
    public static double PromptDoseSv(double kt, double slantMetres, double columnKgPerM2)
    {
        if (!(kt > 0.0) || !double.IsFinite(slantMetres)) return 0.0;
        // The range is never taken closer than the fireball radius, so the inverse square stays
        // finite as the slant range nears zero.
        var distance = Math.Max(slantMetres, MushroomCloud.FireballRadius(kt));
        // The attenuation length grows slowly with yield: 527 kg/m2 at 15 kt, about 885 kg/m2 at
        // 15000 kt (1000^0.075 ≈ 1.68).
        var attenuation = PromptColumnKgPerM2 * Math.Pow(kt / PromptReferenceKt, PromptYieldExponent);
        return PromptSvM2PerKt * kt / (distance * distance) * Math.Exp(-Math.Max(columnKgPerM2, 0.0) / attenuation);
    }

    /// <summary>Seconds over which the decaying gamma is treated as constant.</summary>
    public static double PromptSeconds(double kt) => Math.Clamp(Math.Pow(Math.Max(kt, 0.0), 0.2), 0.3, 10.0);

    /// <summary>
    /// Prompt gamma rate <paramref name="ageSeconds"/> after detonation: exponential, because the
    /// fission-product activity dies away and nothing else replaces it.
    /// </summary>
    public static double PromptRate(double doseSv, double kt, double ageSeconds)
    {
        if (!(ageSeconds >= 0.0) || !(doseSv > 0.0)) return 0.0;
        var seconds = PromptSeconds(kt);
        // Integrated over all ages this gives back exactly doseSv, so the rate and the instant
        // dose agree.
        return doseSv / seconds * Math.Exp(-ageSeconds / seconds);
    }

    /// <summary>
    /// Fission-product decay rate relative to one hour after fission, following
    /// the age^-1.2 rule and held flat before <see cref="PromptPhaseSeconds"/>.
    /// </summary>
    public static double Decay(double ageSeconds) => Math.Pow(Math.Max(ageSeconds, PromptPhaseSeconds) / SecondsPerHour, -1.2);

    /// <summary>
    /// What an air column of the given areal density lets through: one exponential
    /// relaxation length per <see cref="GammaColumnKgPerM2"/>.
    /// </summary>
    public static double GammaThrough(double columnKgPerM2) => Math.Exp(-Math.Max(columnKgPerM2, 0.0) / GammaColumnKgPerM2);

    /// <summary>
    /// The cloud as an emitter of the given radius, seen from <paramref name="distance"/>,
    /// ramped in before the prompt phase ends and shielded by the given column.
    /// </summary>
    public static double CloudRate(double aloftKt, double ageSeconds, double distance, double radius, double column)
    {
        if (!(aloftKt > 0.0) || !(radius > 0.0)) return 0.0;
        // Zero before 30 s and full from 60 s on.
        var ramp = Ramp.Smooth(PromptPhaseSeconds - 30.0, PromptPhaseSeconds, ageSeconds); // keel rising before the cap forms
        // At zero distance the denominator is still 4πr²/3, so a point inside the cloud gets a
        // finite rate.
        var solid = 4.0 * Math.PI * (distance * distance + radius * radius / 3.0);
        return PointSvM2PerSecondPerKt * aloftKt * Decay(ageSeconds) * ramp / solid * GammaThrough(column);
    }

    /// <summary>
    /// Peak belt dose rate for the given fission yield at shell <paramref name="l"/>.
    /// </summary>
    public static double BeltPeakMilliSvPerHour(double fissionKt, double l)
    {
        // Shells at or inside L = 1 give nothing, and so do NaN inputs. The rate falls as L^-4, so
        // at L = 2.4 it is a sixteenth of the rate at 1.2.
        if (!(fissionKt > 0.0) || !(l > 1.0)) return 0.0;
        return BeltMilliSvPerHourPerFissionKt * fissionKt * Math.Pow(BeltReferenceL / l, 4.0);
    }

    /// <summary>
    /// Belt width at shell <paramref name="l"/>.
    /// </summary>
    public static double BeltWidth(double l) => 0.15 * l;

    /// <summary>
    /// Belt lifetime in seconds: the long life up to <see cref="BeltLongLifeL"/>, falling off
    /// exponentially beyond it, never below the shortest life.
    /// </summary>
    public static double BeltLifeSeconds(double l) => Math.Max(BeltLongLifeSeconds * Math.Exp(-Math.Max(0.0, l - BeltLongLifeL) / 0.15), BeltShortestLifeSeconds);

    /// <summary>
    /// Areal density in kg/m2 between two points: the local air density averaged along the
    /// segment, times its length.
    /// </summary>
    public static double Column(BodyAir air, double3 a, double3 b, int samples = 16)
    {
        // Points are relative to the body's centre, because altitude is their distance from it
        // less the radius. Samples must be positive.
        if (!air.HasAir) return 0.0;
        var length = Vec.Len(b - a);
        if (!(length > 0.0)) return 0.0;
        var accumulated = 0.0;
        for (var i = 0; i < samples; i++)
        {
            // Midpoint rule: each sample sits at the centre of its 1/samples slice.
            var point = a + (b - a) * ((i + 0.5) / samples);
            accumulated += air.DensityAt(Vec.Len(point) - air.RadiusMetres);
        }
        return accumulated * length / samples;
    }

    /// <summary>
    /// One burst's contribution to the ground. Downwind and across are measured from the source;
    /// the stem settling near the source and the wind-carried cloud are the two parts of the
    /// ground gamma, and they arrive differently.
    /// </summary>
    public readonly record struct Plume(double FissionKt, double Local, double Wind, double MeanFallSeconds, double StemSigma, double CapRadius)
    {
        /// <summary>
        /// Without air there is no wind, so all local fallout goes with the stem. Clamping the
        /// coupling keeps Local within 0..0.6, and the fall time is never shorter than the prompt
        /// phase.
        /// </summary>
        public static Plume For(double kt, double coupling, bool hasAir)
            => new(kt * BurstRadiation.FissionShare(kt), BurstRadiation.LocalShare * Math.Clamp(coupling, 0.0, 1.0),
                hasAir ? BurstRadiation.WindMetresPerSecond : 0.0,
                Math.Max(MushroomCloud.CloudTop(kt) / BurstRadiation.SettleMetresPerSecond, BurstRadiation.PromptPhaseSeconds),
                3.0 * MushroomCloud.FireballRadius(kt),
                MushroomCloud.CapRadius(kt));

        /// <summary>Whether the burst lays any fallout at all.</summary>
        public bool Lays => FissionKt > 0.0 && Local > 0.0;

        /// <summary>The stem's share of the local fallout: all of it without wind.</summary>
        private double StemPart => Wind > 0.0 ? BurstRadiation.StemShare : 1.0;

        /// <summary>Ground rate per kilotonne of fission, before decay.</summary>
        public double UnitRate(double downwind, double across)
        {
            if (!Lays) return 0.0;
            var coefficient = BurstRadiation.PlaneSvM2PerSecondPerKt * FissionKt * Local;
            var stemSigma2 = StemSigma * StemSigma;
            // A normalised 2D Gaussian that integrates to StemPart. The cloud term integrates to 1
            // - StemPart, so the whole pattern integrates to the coefficient.
            var stem = StemPart * Math.Exp(-(downwind * downwind + across * across) / (2.0 * stemSigma2)) / (2.0 * Math.PI * stemSigma2);
            var cloud = 0.0;
            if (Wind > 0.0 && downwind > 0.0)
            {
                // The mean carriage distance: a 15 km cloud top settles in 5000 s and is carried
                // 33.5 km at 6.7 m/s.
                var lambda = Wind * MeanFallSeconds;
                var arrivalRate = Math.Exp(-downwind / lambda) / lambda; // m⁻¹
                // The crosswind width grows with carriage, adding 400 m at 10 km downwind.
                var sigma = BurstRadiation.PlumeCoreShare * CapRadius + BurstRadiation.CrosswindSpread * downwind;
                cloud = (1.0 - StemPart) * arrivalRate * Math.Exp(-(across * across) / (2.0 * sigma * sigma)) / (Math.Sqrt(2.0 * Math.PI) * sigma);
            }
            return coefficient * (stem + cloud);
        }

        /// <summary>When the cloud's share passes over a ground point, in seconds after detonation.
        /// Never sooner than the prompt phase.</summary>
        public double ArrivalSeconds(double downwind)
        {
            if (!(Wind > 0.0) || !(downwind > 0.0)) return BurstRadiation.PromptPhaseSeconds;
            return Math.Max(downwind / Wind, BurstRadiation.PromptPhaseSeconds);
        }

        /// <summary>The fraction of the local fallout on the ground at this age: the stem over the
        /// prompt phase, the cloud's part settling exponentially.</summary>
        public double Landed(double ageSeconds)
        {
            if (!(ageSeconds > 0.0)) return 0.0;
            var landed = StemPart * Ramp.Smooth(0.0, BurstRadiation.PromptPhaseSeconds, ageSeconds);
            if (!(Wind > 0.0)) return landed;
            return landed + (1.0 - StemPart) * (1.0 - Math.Exp(-ageSeconds / MeanFallSeconds));
        }

        /// <summary>Live ground rate per kilotonne of fission at one point.</summary>
        public double GroundRate(double downwind, double across, double ageSeconds)
        {
            var arrival = ArrivalSeconds(downwind);
            // The ramp runs from 0.8 to 1.2 times the arrival, plus 60 s. An arrival at 1000 s
            // ramps in between 800 and 1260 s; at the source it ramps in between 48 and 132 s.
            var growth = Ramp.Smooth(0.8 * arrival, 1.2 * arrival + BurstRadiation.PromptPhaseSeconds, ageSeconds);
            if (!(growth > 0.0)) return 0.0;
            return UnitRate(downwind, across) * BurstRadiation.Decay(ageSeconds) * growth;
        }

        /// <summary>Yield still aloft, for the cloud's gamma.</summary>
        public double AloftKt(double ageSeconds) => FissionKt * (1.0 - Local * Landed(ageSeconds));

        /// <summary>
        /// Where the cloud re-emits, as its downwind carriage, height above the ground and
        /// horizontal radius. It rises for the first 57 seconds and then drifts with the wind.
        /// </summary>
        public (double Downwind, double Height, double Radius) Cloud(double kt, double ageSeconds)
        {
            // The cloud rises to 0.8 of the cloud top over 57 s and drifts only after that. Its
            // radius is never below the fireball radius.
            var ramp = Math.Clamp(ageSeconds / 57.0, 0.0, 1.0);
            var downwind = Wind * Math.Max(0.0, ageSeconds - 57.0);
            var radius = Math.Max(MushroomCloud.FireballRadius(kt), CapRadius * ramp) + BurstRadiation.CrosswindSpread * downwind;
            return (downwind, 0.8 * MushroomCloud.CloudTop(kt) * ramp, radius);
        }
    }
}
