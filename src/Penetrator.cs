using System;
using System.Collections.Generic;

namespace KSArmory;

/// <summary>
/// One armour layer or wall a round crosses, in distance order.  <c>Judged</c> is the game's own
/// verdict on whether the round carried on through (true) or stopped (false); null leaves the
/// call to the model.
/// </summary>
internal readonly record struct LayerCrossing(
    int Index,
    double PartJoules,
    TankWall Wall,
    ArmourLayer Layer,
    double CosObliquity,
    double ThicknessLeftMetres,
    bool? Judged = null);

/// <summary>
/// What happened at one crossing in a penetrator's walk, as reported back to the caller that
/// will do the damage.
/// </summary>
internal readonly record struct CrossingResult(
    int Ordinal,
    int Index,
    double Share,
    bool Struck,
    CrossingOutcome Outcome,
    double DentMetres);

/// <summary>
/// A penetrator's walk through the crossings a caller built for it: each armour layer answered
/// through, glanced or stopped, each wall holed or not, and the round spending what it lost.
/// </summary>
internal static class Penetrator
{
    /// <summary>
    /// Walks the round through <paramref name="crossings"/> in order, recording into
    /// <paramref name="into"/> what each crossing took.  Returns the speed left, zero where a
    /// layer or wall stopped the round; the walk ends early once the round's energy falls under
    /// <paramref name="leftoverJoules"/>.
    /// </summary>
    public static double Walk(System.ReadOnlySpan<LayerCrossing> crossings,
        double massKg, double diameterMetres, double lengthOverDiameter, double speed,
        double damageScale, double leftoverJoules, Func<int, double, double>? ram, List<CrossingResult> into)
    {
        into.Clear();
        // With no mass or speed the walk records nothing and the list stays empty.
        if(!(massKg > 0) || !(speed > 0)) return 0;
        double rho = ArmourLayer.RoundDensity(massKg, diameterMetres, lengthOverDiameter);
        double current = speed;
        for(int i = 0; i < crossings.Length; i++)
        {
            var c = crossings[i];
            // Recomputed at each crossing from the speed left after the one before.
            double joules = 0.5 * massKg * current * current;
            // A crossing without part joules belongs to no part and takes no share.
            double partJoules = c.PartJoules > 0 ? c.PartJoules : double.PositiveInfinity;
            bool pierced;
            if(c.Layer.Known)
            {
                // The game's own verdict where there is one; otherwise the round goes through when
                // it is faster than the layer's ballistic limit.
                pierced = c.Judged ?? current > c.Layer.BallisticLimit(massKg, diameterMetres, lengthOverDiameter,
                    c.CosObliquity, c.ThicknessLeftMetres, damageScale);
                // A stopped round ends the walk at zero speed, and nothing after this crossing is
                // recorded.
                if(!pierced)
                {
                    var outcome = c.Layer.Glances(current, c.CosObliquity, rho)
                        ? CrossingOutcome.Glanced : CrossingOutcome.Stopped;
                    double dent = c.Layer.DentMetres(current, massKg, diameterMetres, lengthOverDiameter,
                        c.CosObliquity, damageScale);
                    // A stopping layer is charged half the round's whole remaining energy.
                    into.Add(new CrossingResult(i, c.Index, 0.5 * joules / partJoules, false, outcome, dent));
                    return 0;
                }
                // The layer's share is half the energy the round lost crossing it.
                double leaving = c.Layer.ResidualSpeed(current, massKg, diameterMetres, lengthOverDiameter,
                    c.CosObliquity, c.ThicknessLeftMetres, damageScale);
                // For example 10,000 J in and 6,000 J out leaves 4,000 J lost, so a share of 2,000
                // J.
                double lost = joules - 0.5 * massKg * leaving * leaving;
                into.Add(new CrossingResult(i, c.Index, 0.5 * lost / partJoules, true, CrossingOutcome.Through,
                    0));
                current = leaving;
            }
            else if(c.Wall.Known)
            {
                bool holed = c.Judged ?? c.Wall.Perforates(joules, diameterMetres, c.ThicknessLeftMetres);
                if(!holed)
                {
                    double dent = c.Wall.DentMetres(joules, diameterMetres);
                    into.Add(new CrossingResult(i, c.Index, 0.5 * joules / partJoules, false,
                        CrossingOutcome.Stopped, dent));
                    return 0;
                }
                // With no ram callback the round crosses a holed wall without losing speed.
                double share = ram == null ? 0 : ram(i, current);
                // A holed wall takes no share itself; only the ram callback can slow the round.
                into.Add(new CrossingResult(i, c.Index, 0, true, CrossingOutcome.Through, 0));
                // Speed goes as the square root of the energy kept; the share is held to at most 1
                // so the root never goes negative.
                current *= Math.Sqrt(Math.Max(1 - share, 0));
            }
            else
            {
                // Neither a known layer nor a known wall: it takes half the round's energy.
                into.Add(new CrossingResult(i, c.Index, 0.5 * joules / partJoules, true, CrossingOutcome.Through, 0));
                // Keeping half the energy means keeping about 0.707 of the speed.
                current *= Math.Sqrt(0.5);
            }
            // Below the leftover the round is returned still moving, and later crossings go
            // unrecorded.
            if(0.5 * massKg * current * current < leftoverJoules) return current;
        }
        return current;
    }
}
