using System;

namespace KSArmory;

/// <summary>
/// What a skin is made of, and whether it has any.
/// <para/>
/// The rated figure is a hoop stress, so crossing it opens a seam; that is
/// <see cref="HoldsPascals"/> and <see cref="Bursts"/>. The yield figure is a
/// tensile stress, so reaching it dents and then parts; that is
/// <see cref="PlugJoules"/> and <see cref="Perforates"/>.
/// </summary>
internal readonly record struct TankWall(
    double ThicknessMetres,
    double YieldPascals,
    double RatedPascals)
{
    /// <summary>
    /// The crack length below which a hole does not weaken the wall.
    /// </summary>
    public const double CrackLengthMetres = 0.0039;

    /// <summary>
    /// The density used for every fragment, whatever the wall is made of.
    /// </summary>
    public const double FragmentDensityKgPerM3 = 7850.0;

    /// <summary>
    /// D = cbrt(6m/(ρπ)): the diameter of a solid ball of that mass.
    /// </summary>
    public static double FragmentDiameterMetres(double massKg)
    {
        if (!(massKg > 0))
        {
            return 0;
        }

        // A 1 kg fragment comes out at about 0.062 m across.
        return Math.Cbrt(6.0 * massKg / (FragmentDensityKgPerM3 * Math.PI));
    }

    /// <summary>
    /// A skin with no thickness or yield on record: the test perforates it.
    /// </summary>
    public bool Known => ThicknessMetres > 0 && YieldPascals > 0;

    /// <summary>
    /// The energy needed to push a plug of the given diameter out of the
    /// skin: <c>pi/2 * diameter * thickness^2 * yield / sqrt(3)</c>.
    /// </summary>
    public double PlugJoules(double diameterMetres)
    {
        return PlugJoules(diameterMetres, ThicknessMetres);
    }

    /// <summary>
    /// The above for a given local thickness, so a wall that changes along
    /// its length answers each patch for its own rim.
    /// </summary>
    public double PlugJoules(double diameterMetres, double thicknessMetres)
    {
        return Math.PI / 2 * diameterMetres * thicknessMetres * thicknessMetres * YieldPascals / Math.Sqrt(3);
    }

    /// <summary>
    /// Whether a round with this much energy takes the skin out with it.
    /// </summary>
    public bool Perforates(double joules, double diameterMetres)
    {
        return Perforates(joules, diameterMetres, ThicknessMetres);
    }

    /// <summary>Perforates, for a rim the skin does not have everywhere.</summary>
    public bool Perforates(double joules, double diameterMetres, double thicknessMetres)
    {
        // An unknown wall, or a diameter that is zero, negative or NaN, always counts as
        // perforated. The test is strict, so energy exactly equal to the plug energy stays in the
        // skin.
        return !Known || !(diameterMetres > 0) || joules > PlugJoules(diameterMetres, thicknessMetres);
    }

    /// <summary>
    /// How far a round that did not take the skin with it drove the wall
    /// in: the energy against the plug energy at unit thickness, square-rooted.
    /// </summary>
    public double DentMetres(double joules, double diameterMetres)
    {
        if (!Known || !(diameterMetres > 0) || !(joules > 0))
        {
            return 0;
        }

        // Plug energy grows with the square of thickness, so this is the thickness this energy
        // would just plug: a quarter of the unit-thickness energy dents 0.5 m.
        return Math.Sqrt(joules / PlugJoules(diameterMetres, 1));
    }

    /// <summary>
    /// The pressure difference the wall holds with a hole of that radius:
    /// twice the rated figure, falling with the square root of the hole's
    /// radius once it is longer than <see cref="CrackLengthMetres"/>.
    /// </summary>
    public double HoldsPascals(double holeRadiusMetres)
    {
        if (!(RatedPascals > 0))
        {
            return 0;
        }

        // At four times the crack length the factor is 0.5, so the wall holds exactly its rated
        // figure; at or below the crack length it holds twice that.
        var crack = holeRadiusMetres > CrackLengthMetres
            ? Math.Sqrt(CrackLengthMetres / holeRadiusMetres)
            : 1;

        return 2 * RatedPascals * crack;
    }

    /// <summary>
    /// Whether the walls part under the difference between inside and
    /// outside pressure.
    /// </summary>
    public bool Bursts(double insidePascals, double outsidePascals, double holeRadiusMetres)
    {
        // A wall with no rating never bursts, although HoldsPascals reports zero for it.
        return RatedPascals > 0 && insidePascals - outsidePascals > HoldsPascals(holeRadiusMetres);
    }

    /// <summary>
    /// The wall with both limits divided by the damage factor. A factor that
    /// is not positive leaves the wall as it is.
    /// </summary>
    public TankWall Scaled(double damageScale)
    {
        // A factor below 1 strengthens the wall, and thickness is never scaled.
        if (!(damageScale > 0))
        {
            return this;
        }

        return this with
        {
            YieldPascals = YieldPascals / damageScale,
            RatedPascals = RatedPascals / damageScale,
        };
    }
}
