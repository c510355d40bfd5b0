using System;
using System.Linq;
using Brutal.Numerics;
using KSA;

namespace KSArmory;

/// <summary>
/// The liquid-and-cavity system of a KE round into a liquid tank: the speed at which
/// the pressure the round drives into the liquid cracks the wall, the share of the
/// round's energy the liquid takes up, and the pressure spike that energy raises in
/// the gas above the liquid.
/// </summary>
internal static class HydroRam
{
    // Cracking speed of the reference wall and round at full damage scale.
    public const double ReferenceSpeed = 1463.0;
    public const double ReferenceWallMetres = 0.000794;   // the cargo parts' 1/32 inch
    public const double ReferenceDiameterMetres = 0.00556;

    public const double WallExponent = 0.27;
    public const double LargerDiameterExponent = 0.5;
    public const double SmallerDiameterExponent = 1.4;
    public const double UnloadedSpeedFactor = 1.85;

    // Denser liquids transmit the pressure more strongly and crack the wall at a
    // slightly lower speed.
    public const double LiquidDensityExponent = 0.10;

    // A round of higher sectional density than the reference cracks the wall at a
    // lower speed, down to the densest factor.
    public const double ReferenceSectionalDensity = 28.8;
    public const double SectionalDensityExponent = 0.75;
    public const double DensestSpeedFactor = 0.6;

    public const double OperatingPascals = 300000.0;
    public const double TumbledCalibres = 3.0;
    public const double DragCoefficient = 0.6;
    public const double CavityShare = 0.7;
    public const double AluminiumModulusPascals = 7.2e10;

    private const double Gamma = 1.4;

    /// <summary>
    /// The impact speed at which the round cracks a wall of the given thickness.
    /// Infinite when the wall, the diameter or the mass is not positive.
    /// </summary>
    public static double CrackingSpeed(
        double wallMetres, double diameterMetres, double massKg, double loadedShare,
        double liquidKgPerM3, double damageScale = 1.0)
    {
        // The negated tests also treat NaN as not positive.
        if (!(wallMetres > 0.0) || !(diameterMetres > 0.0) || !(massKg > 0.0)) return double.PositiveInfinity;
        // Both branches give 1 at the reference diameter. Smaller rounds raise the speed steeply
        // and larger ones lower it gently.
        var diameter = diameterMetres >= ReferenceDiameterMetres
            ? Math.Pow(ReferenceDiameterMetres / diameterMetres, LargerDiameterExponent)
            : Math.Pow(ReferenceDiameterMetres / diameterMetres, SmallerDiameterExponent);
        // Sectional density in kg/m2, the mass over the frontal area.
        var density = massKg / (0.25 * Math.PI * diameterMetres * diameterMetres);
        // The clamp keeps rounds lighter than the reference at factor 1, so they never raise the
        // speed, and stops denser ones at 0.6.
        var longRound = Math.Clamp(Math.Pow(density / ReferenceSectionalDensity,
            -SectionalDensityExponent), DensestSpeedFactor, 1.0);
        // A share of 1 gives factor 1 and a share of 0 gives 1.85. Shares outside 0 to 1 are
        // clamped.
        var unloaded = 1.0 + (UnloadedSpeedFactor - 1.0) * (1.0 - Math.Clamp(loadedShare, 0.0, 1.0));
        // Water at 1000 kg/m3 gives 1. The floor of 1 keeps zero or negative densities out of the
        // power.
        var liquid = Math.Pow(Math.Max(liquidKgPerM3, 1.0) / 1000.0, -LiquidDensityExponent);
        // A higher damage scale lowers the cracking speed by its square root.
        var damage = damageScale > 0.0 ? 1.0 / Math.Sqrt(damageScale) : 1.0;
        return ReferenceSpeed * Math.Pow(wallMetres / ReferenceWallMetres, WallExponent)
             * diameter * longRound * unloaded * liquid * damage;
    }

    /// <summary>
    /// Whether the tumbled round perforates the exit wall and leaves fast enough to
    /// crack it, judged at a diameter of the tumbled calibres.
    /// </summary>
    public static bool ExitCracks(TankWall wall, double massKg, double diameterMetres,
        double leavingSpeed, double loadedShare, double liquidKgPerM3, double damageScale = 1.0)
    {
        // The round is taken to leave sideways, so both perforation and cracking use three
        // calibres.
        var exitDiameter = TumbledCalibres * diameterMetres;
        if (!wall.Known
            || !wall.Perforates(0.5 * massKg * leavingSpeed * leavingSpeed, exitDiameter))
            return false;
        return leavingSpeed > CrackingSpeed(wall.ThicknessMetres, exitDiameter, massKg,
            loadedShare, liquidKgPerM3, damageScale);
    }

    public static double DepositedShare(double massKg, double diameterMetres,
        double liquidKgPerM3, double pathMetres)
    {
        if (!(massKg > 0.0) || !(pathMetres > 0.0) || !(liquidKgPerM3 > 0.0)) return 0.0;
        var frontal = 0.25 * Math.PI * diameterMetres * diameterMetres;
        var perMetre = liquidKgPerM3 * DragCoefficient * frontal / (2.0 * massKg);
        // Speed decays as exp(-perMetre * path), so energy decays at twice that rate. For 1000
        // kg/m3, the reference diameter, 4 g and 0.5 m, perMetre is about 1.82 and the share is
        // about 0.84.
        return 1.0 - Math.Exp(-2.0 * perMetre * pathMetres);
    }

    /// <summary>
    /// The pressure rise the cavity energy raises in the tank. The ullage gas is
    /// compressed adiabatically and the wall stores strain energy as it gives under
    /// the rise; the compression ratio at which both together take up the cavity
    /// energy is found by bisection.
    /// </summary>
    /// <remarks>
    /// Without a resolvable ullage or a known ullage pressure, the whole energy goes
    /// into the wall's strain. The compression is capped at ten thousand to one.
    /// </remarks>
    public static double CavityPascals(double cavityJoules, double tankM3,
        double ullageM3, double ullageAbsolutePascals,
        double radiusMetres, double wallMetres)
    {
        if (!(cavityJoules > 0.0) || !(tankM3 > 0.0) || !(radiusMetres > 0.0) || !(wallMetres > 0.0)) return 0.0;
        // How far the tank's volume gives per pascal of extra pressure.
        var give = 2.0 * radiusMetres * 0.835 / (wallMetres * AluminiumModulusPascals);
        // A ullage too small to resolve, or a tank whose pressure the caller did not
        // read, falls back to the incompressible depth: the jet pushes what it displaces.
        if (!(ullageM3 > 1e-6) || !(ullageAbsolutePascals > 0.0))
            return Math.Sqrt(2.0 * cavityJoules / (tankM3 * give));
        var p0 = ullageAbsolutePascals;
        var v0 = ullageM3;
        // The strain energy at a pressure rise f, the same form the fallback inverts.
        double Wall(double f) { return 0.5 * f * f * tankM3 * give; }
        // The work done compressing the gas by the given volume ratio.
        double Gas(double ratio) { return p0 * v0 / (Gamma - 1.0) * (Math.Pow(ratio, Gamma - 1.0) - 1.0); }
        // The adiabatic pressure rise above the starting pressure when the gas shrinks to 1/ratio
        // of its volume.
        double Rise(double ratio) { return p0 * (Math.Pow(ratio, Gamma) - 1.0); }
        var lo = 1.0;
        var hi = 10000.0;
        // If even the capped compression cannot take up the energy, the rise at that cap is
        // returned rather than searching past it.
        if (Gas(hi) + Wall(Rise(hi)) < cavityJoules) return Rise(hi);
        // Sixty halvings shrink the bracket from 9999 by 2^60, far below double precision, so the
        // loop never ends early and needs no tolerance test.
        for (int i = 0; i < 60; i++)
        {
            var mid = 0.5 * (lo + hi);
            if (Gas(mid) + Wall(Rise(mid)) < cavityJoules) lo = mid; else hi = mid;
        }
        return Rise(0.5 * (lo + hi));
    }

    /// <summary>
    /// How far the round travels through liquid along its path from the entry point.
    /// The path is sampled in steps until it leaves the tank after having been inside;
    /// a floating fill counts each step inside by the fill fraction, otherwise a step
    /// counts only where it lies at or below the surface along the up direction.
    /// </summary>
    public static double WetPath(Func<double3, bool> inTank, double3 entry,
        double3 direction, double3 up, double surface, bool floating, double floatingFill,
        double longestMetres, double stepMetres = 0.02)
    {
        if (!(longestMetres > 0.0) || !(stepMetres > 0.0)) return 0.0;
        var axis = Vec.Unit(direction);
        // A direction that cannot be made a unit vector yields no wet path.
        if (Vec.Len2(axis) < 0.5) return 0.0;
        var wet = 0.0;
        var inside = false;
        // Each sample sits at the middle of its step, so every step counts once with its full
        // length.
        for (var along = 0.5 * stepMetres; along < longestMetres; along += stepMetres)
        {
            var sample = entry + axis * along;
            if (!inTank(sample))
            {
                // The first exit after being inside ends the path, so a later re-entry along the
                // line is never counted.
                if (inside) break;
                continue;
            }
            inside = true;
            if (floating)
                wet += stepMetres * Math.Clamp(floatingFill, 0.0, 1.0);
            else if (Vec.Dot(sample, up) <= surface)
                wet += stepMetres;
        }
        return wet;
    }
}
