namespace KSArmory;

/// <summary>
/// A launcher part: its rounds and sensor by catalogue name, its tubes or its gun mount, and how it
/// turns, fires and reloads.
/// </summary>
public sealed class LauncherProfile
{
    /// <summary>Part-catalogue Id, for example <c>KSArmory_Prefab_Ciws</c>.</summary>
    public required string PartId { get; init; }

    public required string DisplayName { get; init; }

    /// <summary>Name of the <see cref="MunitionProfile"/> the tubes hold.</summary>
    public required string Munition { get; init; }

    /// <summary>Name of the <see cref="SensorProfile"/> the launcher aims with.</summary>
    public required string Sensor { get; init; }

    /// <summary>What the tubes' rounds are called on the panel, such as "Warheads".</summary>
    public string? TubeArmamentLabel;

    public Tube[] Tubes = [];

    /// <summary>Where along the tube a round leaves, in metres.</summary>
    public double MuzzleForwardOffset;
    public bool LaunchAlongTube;
    public float EjectAwayFromMount;
    public float LaunchLoft;
    public float MuzzleOffset;
    public float ReloadSeconds;
    public float SettleSeconds;

    /// <summary>Markers of the turret, the guns and the recoiling barrel in the part model.</summary>
    public string? TurretMarker;
    public string? GunsMarker;
    public string? GunBarrelMarker;

    public double3 TurretPivot;
    public double3 GunPivotFromTurret;
    public double GunReferenceElevationRad;

    /// <summary>Name of the <see cref="MunitionProfile"/> the gun fires.</summary>
    public string? GunMunition;

    /// <summary>The gun's muzzles, gun-relative; none for a launcher without a gun.</summary>
    public double3[] GunMuzzles = [];

    public float SlewRateDeg;
    public float ElevationRateDeg;
    public float MinElevationDeg;
    public float MaxElevationDeg;
    public float ForwardMinElevationDeg;

    /// <summary>How fast the search radar turns, and how many faces it has.</summary>
    public float SearchRadarRpm;
    public int SearchRadarFaces;

    public int GunAmmo;
    public float GunRoundsPerMinute;
    public int GunBurstRounds;
    public float GunBurstGapSeconds;
    public float GunReloadSeconds;

    /// <summary>How far the barrel recoils, how quickly, and how long it takes to run out again.</summary>
    public float GunRecoilMetres;
    public float GunRecoilSeconds;
    public float GunReturnSeconds;

    public string? GunshotSoundId;
}
