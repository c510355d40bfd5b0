using System;
using Brutal.Numerics;

namespace KSArmory;

/// <summary>
/// A part's breaking-point energy, in joules, from its mass and crash limit, and the shares of
/// it that blasts, impacts and fragments take.
/// </summary>
internal static class PartToughness
{
    /// <summary>
    /// Joules a 1,000 kilogram part can take, at the 9 MPa crash point.
    /// </summary>
    public const double ReferenceJoules = 150_000;
    public const double ReferenceMassKg = 1_000;
    private const double LightestMassKg = 1.0;

    /// <summary>
    /// The crash limit a part without a usable one is read at.
    /// </summary>
    private const double ReferencePa = 9e6;

    /// <summary>
    /// Joules per kilogram of TNT.
    /// </summary>
    public const double TntJoulesPerKg = 4.184e6;

    /// <summary>
    /// The share of a charge's joules that reaches a part's presented area.
    /// </summary>
    public const double BlastCoupling = 0.2;

    /// <summary>
    /// The share of a round's kinetic energy that reaches the part it strikes.
    /// </summary>
    public const double KineticCoupling = 0.5;

    /// <summary>
    /// The share of each fragment's energy that reaches the part it strikes.
    /// </summary>
    public const double FragmentCoupling = 0.5;

    /// <summary>
    /// The share of a breach's burst that its crews see.
    /// </summary>
    public const double RoundVulnerability = 0.15;

    /// <summary>
    /// A part's breaking-point joules, from what it weighs and how much stress it can carry.
    /// </summary>
    public static double Joules(double massKg, double crashTolerancePascals)
    {
        // A missing or bad mass reads as the reference mass; real masses under 1 kg are raised to
        // 1 kg.
        double mass = double.IsFinite(massKg) && massKg > 0 ? Math.Max(massKg, LightestMassKg) : ReferenceMassKg;
        double p = double.IsFinite(crashTolerancePascals) && crashTolerancePascals > 0 ? crashTolerancePascals : ReferencePa;
        // Scales with mass^(2/3) and the cube root of stress; an 8,000 kg part at 9 MPa gives
        // 150,000 * 4 = 600,000 J.
        return ReferenceJoules * Math.Pow(mass / ReferenceMassKg, 2.0 / 3.0) * Math.Cbrt(p / ReferencePa);
    }

    /// <summary>
    /// The share of a part's breaking joules a blast can take: the charge's energy, scaled by
    /// <see cref="BlastCoupling"/> and by the fraction of the sphere at that range the part's
    /// presented area covers.
    /// </summary>
    public static double BlastShareCeiling(double chargeKg, double centreRangeMetres,
        double presentedAreaM2, double partJoules)
    {
        if(!(chargeKg > 0) || !(presentedAreaM2 > 0) || !(partJoules > 0)) return 0;
        // The range is held to at least 1 mm so the sphere's area never reaches zero.
        double r = Math.Max(centreRangeMetres, 1e-3);
        // The part's share of the sphere, capped at a hemisphere.
        const double Sphere = 4 * Math.PI;
        // For example 1 m² at 1 m covers 1/12.57 = 0.08 of the sphere; a part right at the charge
        // is held to 0.5.
        double forward = Math.Min(presentedAreaM2 / (Sphere * r * r), 0.5);
        // A 1 kg charge against a 150,000 J part at 1 m: 0.2 * 4.184e6 * 0.0796 / 150,000 = 0.44.
        return BlastCoupling * chargeKg * TntJoulesPerKg * forward / partJoules;
    }

    /// <summary>
    /// The share of a part's breaking joules one impact's kinetic energy is worth.  Zero where
    /// any input isn't a real measure.
    /// </summary>
    public static double KineticShare(double massKg, double speed, double partJoules)
    {
        if(!(massKg > 0) || !(partJoules > 0) || !double.IsFinite(speed)) return 0;
        // A 0.1 kg round at 1,000 m/s carries 50,000 J; half of that against 150,000 J gives a
        // share of 0.167.
        return KineticCoupling * 0.5 * massKg * speed * speed / partJoules;
    }

    /// <summary>
    /// The share of a part's breaking joules a sheaf's fragments do against it as a whole, given
    /// how many of the swarm reached it and what each carried toward it.
    /// </summary>
    public static double FragmentShare(int hits, double joulesPerHit, double partJoules)
    {
        if(hits <= 0 || !(joulesPerHit > 0) || !(partJoules > 0)) return 0;
        return FragmentCoupling * hits * joulesPerHit / partJoules;
    }
}
