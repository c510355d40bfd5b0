using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Brutal.Numerics;
using KSA;

namespace KSArmory;

/// <summary>
/// One mark a half-bus left where it came in. The point is anchored to the body it landed on, so the mark
/// keeps its place under the floating origin instead of being dragged along with it.
///
/// A run of barrages over one city stacks marks rather than repainting one. A point of the same hue
/// landing inside one already kept folds in: the kept mark moves to the area-weighted middle of the two
/// and grows to cover them, within a limit. A bounded number is kept; past that the oldest falls away
/// rather than the ground filling with grey.
/// </summary>
internal static class GroundSplats
{
    /// <summary>How many landings are kept before the oldest falls away.</summary>
    public const int MostKept = 64;

    /// <summary>
    /// A kept mark grows only so far past the larger of the two radii it folds: folding a run of barrages
    /// into one mark is how a planet full of rings is avoided, but left unchecked every impact nearby would
    /// accrete into one ring the size of the whole operation. Past six radii a fresh ring reads better than
    /// a bigger one.
    /// </summary>
    private const double GrowthLimit = 6.0;

    /// <summary>
    /// Oldest first: index 0 is the mark evicted once MostKept is reached, and merged marks are
    /// re-appended at the end.
    /// </summary>
    private static readonly List<Splat> _splats = new();

    /// <summary>Marks made so far; each new mark's seed is taken from it.</summary>
    private static int _made;

    public static int Count => _splats.Count;

    public static void Add(double3 groundEcl, double radius, float hue)
    {
        // A zero, negative or NaN radius fails the test and leaves no mark, as does a point that
        // cannot be anchored to a body.
        if (!(radius > 0.0) || !KsaWorld.TryAnchorToGround(groundEcl, out var body, out var anchor) || body == null)
            return;

        var (r, g, b) = Paintball.Colour(hue);
        var colour = new float3(r, g, b);

        // Newest marks are checked first, and at most one kept mark absorbs the new point.
        for (var i = _splats.Count - 1; i >= 0; i--)
        {
            var kept = _splats[i];
            // Hues count as the same within 1e-4, so tiny float differences still fold together.
            if (kept.Body != body || Math.Abs(kept.Hue - hue) > 1e-4f)
                continue;
            // Folds only when the two circles touch or overlap, since their centres are no farther
            // apart than the sum of the radii.
            if (Vec.Len(kept.Anchor - anchor) > kept.Radius + radius)
                continue;
            // Weights are the squared radii, so areas add. Radii 3 and 4 give weights 9 and 16:
            // the anchor sits 16/25 of the way toward the new point and the radius becomes
            // sqrt(25) = 5, under the cap of 4 * 6 = 24 and never below the kept 3.
            var wKept = kept.Radius * kept.Radius;
            var wNew  = radius  * radius;
            // Removing and re-appending makes the merged mark the newest, so it is the last to be
            // evicted.
            _splats.RemoveAt(i);
            _splats.Add(kept with
            {
                Anchor = (kept.Anchor * wKept + anchor * wNew) / (wKept + wNew),
                Radius = Math.Max(kept.Radius, Math.Min(Math.Sqrt(wKept + wNew), Math.Max(kept.Radius, radius) * GrowthLimit))
            });
            return;
        }

        if (_splats.Count >= MostKept)
            _splats.RemoveAt(0);

        _splats.Add(new Splat(body, anchor, radius, colour, _made++ % 97 * 3.17f, hue));
    }

    public static void Paint()
    {
        foreach (var s in _splats)
            GroundRings.AddSplat(s.Body, s.Anchor, s.Radius, s.Colour, s.Seed);
    }

    public static void Clear() => _splats.Clear();

    private readonly record struct Splat(object Body, double3 Anchor, double Radius, float3 Colour,
                                          float Seed, float Hue);
}
