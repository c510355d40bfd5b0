using System.Runtime.CompilerServices;

namespace KSArmory;

/// <summary>
/// The mod's one door to KSA's world, so the models read the host through a few calls that can be
/// followed when KSA changes.
/// </summary>
internal static class KsaWorld
{
    /// <summary>Built once per body and kept while the body lives, since its air never changes.</summary>
    private static readonly ConditionalWeakTable<Celestial, BodyAir> _air = new();

    /// <summary>The craft the player flies, if any.</summary>
    public static Vehicle? ControlledVehicle => Universe.ControlledVehicle;

    /// <summary>Every craft in flight.</summary>
    public static IEnumerable<Vehicle> Vehicles => Universe.Vehicles;

    /// <summary>A body's air, from the body's own atmosphere data.</summary>
    public static BodyAir BodyAirOf(Celestial body) => _air.GetValue(body, static body =>
    {
        var atmosphere = body.BodyTemplate?.Atmosphere;
        double surfaceGravity = body.GravitationalParameter / (body.MeanRadius * body.MeanRadius);
        return new BodyAir(body.MeanRadius, body.GravitationalParameter, atmosphere is null
            ? null
            : new AtmosphereProfile(body.MeanRadius, surfaceGravity, atmosphere.SpecificGasConstant,
                atmosphere.SeaLevelPascals, atmosphere.Altitudes, atmosphere.Kelvin));
    });
}
