using System.Runtime.CompilerServices;
using Brutal.Numerics;

namespace KSArmory;

// Wall thinning: craters carved into a wall's plates are kept per plate skin,
// so the plate stays thinner where it was hit. A crater is applied on top of
// the thickness that is read rather than by editing any table.
internal sealed class WallCraters
{
    public const int MostPerSkin = 32;

    public static WallCraters World { get; } = new();

    public void Clear()
    {
        _bySkin.Clear();
    }

    // Wall thickness at one point, less the deepest crater overlapping it.
    // Craters too small to overlap the disc leave it untouched.
    public double ThicknessLeft(object skin, double3 at, double diameterMetres, double thicknessMetres)
    {
        if (!_bySkin.TryGetValue(skin, out var craters))
            return thicknessMetres;

        var deepest = 0.0;
        foreach (var crater in craters)
            if (Overlaps(crater, at, diameterMetres))
                deepest = Math.Max(deepest, crater.DepthMetres);
        // Craters deeper than the wall read as zero, never negative.
        return Math.Max(thicknessMetres - deepest, 0.0);
    }

    public void Dent(object skin, double3 at, double diameterMetres, double depthMetres)
    {
        if (depthMetres <= 0.0 || diameterMetres <= 0.0)
            return;

        var craters = _bySkin.GetValue(skin, _ => []);

        // A new blast over the same place deepens that crater rather than
        // adding a second one.
        for (var i = 0; i < craters.Count; i++)
        {
            if (!Overlaps(craters[i], at, diameterMetres))
                continue;

            craters[i] = craters[i] with
            {
                DiameterMetres = Math.Max(craters[i].DiameterMetres, diameterMetres),
                DepthMetres = craters[i].DepthMetres + depthMetres,
            };
            // Only the first overlapping crater grows; later overlapping ones stay as they were.
            return;
        }

        // A full skin drops its shallowest crater, so the list never exceeds MostPerSkin.
        if (craters.Count >= MostPerSkin)
        {
            var shallowest = 0;
            for (var i = 1; i < craters.Count; i++)
                if (craters[i].DepthMetres < craters[shallowest].DepthMetres)
                    shallowest = i;
            craters.RemoveAt(shallowest);
        }

        craters.Add(new Crater(at, diameterMetres, depthMetres));
    }

    /// <summary>
    /// Discs touch when their centres are no farther apart than the sum of their radii: diameters
    /// 0.2 and 0.4 overlap up to 0.3 apart.
    /// </summary>
    private static bool Overlaps(Crater crater, double3 at, double diameterMetres)
        => Vec.Len(crater.At - at) <= 0.5 * (crater.DiameterMetres + diameterMetres);

    private readonly record struct Crater(double3 At, double DiameterMetres, double DepthMetres);

    /// <summary>
    /// Keyed by reference and held weakly, so a skin's craters go away once the skin itself is
    /// collected.
    /// </summary>
    private readonly ConditionalWeakTable<object, List<Crater>> _bySkin = new();
}
