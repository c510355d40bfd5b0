namespace KSArmory;

/// <summary>
/// One body's air as the radiation model reads it: the density at an altitude and the mass of air
/// above it, on the body's <see cref="AtmosphereProfile"/>. A body with no atmosphere has no air:
/// <see cref="HasAir"/> is false and both figures are zero, so a burst there is unshielded.
/// </summary>
internal sealed class BodyAir
{
    private readonly AtmosphereProfile? _profile;
    private readonly double _gravitationalParameter;

    /// <param name="radiusMetres">The body's mean radius; altitudes are measured from it.</param>
    /// <param name="gravitationalParameter">GM, in m³/s², for the gravity at an altitude.</param>
    /// <param name="profile">The body's air, or null for a body with none.</param>
    public BodyAir(double radiusMetres, double gravitationalParameter, AtmosphereProfile? profile)
    {
        RadiusMetres = radiusMetres;
        _gravitationalParameter = gravitationalParameter;
        _profile = profile;
    }

    public bool HasAir => _profile is not null;

    /// <summary>The body's mean radius, in metres.</summary>
    public double RadiusMetres { get; }

    /// <summary>The air's density at an altitude, in kg/m³.</summary>
    public double DensityAt(double altitude) => _profile?.At(altitude).DensityKgPerCubicMetre ?? 0.0;

    /// <summary>
    /// The air above an altitude, in kg/m²: the pressure there over the gravity there, which is what
    /// the column weighs per square metre.
    /// </summary>
    public double ColumnAbove(double altitude)
    {
        if (_profile is null) return 0.0;
        double fromCentre = RadiusMetres + altitude;
        double gravity = _gravitationalParameter / (fromCentre * fromCentre);
        return gravity > 0.0 ? _profile.At(altitude).Pascals / gravity : 0.0;
    }
}
