// Stand-in for KSA's world (bodies, vehicles and the engine's systems), which cannot be had here:
// only what the mod reads, holding plain data the example and the tests lay out. No part of the mod.
using Brutal.Numerics;

namespace KSA;

/// <summary>A body others orbit.</summary>
public interface IParentBody;

/// <summary>A celestial body.</summary>
public sealed class Celestial(string id, double meanRadius, double gravitationalParameter) : IParentBody
{
    public string Id { get; } = id;

    public double MeanRadius { get; } = meanRadius;

    /// <summary>GM, in m³/s².</summary>
    public double GravitationalParameter { get; } = gravitationalParameter;

    public BodyTemplate? BodyTemplate { get; init; }

    public double3 PositionEcl { get; init; }

    /// <summary>The turn from the body-centred inertial frame into the body-fixed one.</summary>
    public doubleQuat Cce2Ccf { get; init; } = doubleQuat.Identity;

    public double3 GetPositionEcl() => PositionEcl;

    public doubleQuat GetCce2Ccf() => Cce2Ccf;
}

/// <summary>What a body is made from: its magnetosphere and its air.</summary>
public sealed class BodyTemplate
{
    public MagnetosphereReference? MagnetosphereReference { get; init; }

    public AtmosphereReference? Atmosphere { get; init; }
}

/// <summary>A body's air: the sea-level pressure, the gas and a temperature at each altitude.</summary>
public sealed class AtmosphereReference(double seaLevelPascals, double specificGasConstant,
    double[] altitudes, double[] kelvin)
{
    public double SeaLevelPascals { get; } = seaLevelPascals;
    public double SpecificGasConstant { get; } = specificGasConstant;
    public double[] Altitudes { get; } = altitudes;
    public double[] Kelvin { get; } = kelvin;
}

/// <summary>A craft in flight.</summary>
public sealed class Vehicle(string id)
{
    // KSA's orbit dose average for this vehicle, which the mod clears by reflection.
    private OrbitDoseAverageCache _orbitDoseAverageCache = new();

    public string Id { get; } = id;

    public double3 PositionEcl { get; init; }

    public bool IsDisposed { get; init; }

    public double3 GetPositionEcl() => PositionEcl;
}

/// <summary>An orbit's dose average, kept against the magnetosphere it was built from.</summary>
public sealed class OrbitDoseAverageCache
{
    private MagnetosphereReference? _magnetosphere;
}

/// <summary>The game's own state: the orbit dose averages the flight and burn views keep.</summary>
public static class Program
{
    private static OrbitDoseAverageCache _orbitDoseAverageCache = new();
    private static OrbitDoseAverageCache _burnOrbitDoseAverageCache = new();
}

/// <summary>What is in flight.</summary>
public static class Universe
{
    public static Vehicle? ControlledVehicle { get; set; }

    public static List<Vehicle> Vehicles { get; } = [];
}

// The engine systems the mod's warm-up compiles ahead; it names the types only.
public sealed class PartFailure;
public sealed class ExplosionSystem;
public sealed class ExplosionVolumeManager;
public sealed class ExplosionVolumeSpawner;
public sealed class ExplosionVolumeStore;
public sealed class ExplosionFlashSystem;
