namespace KSArmory;

/// <summary>
/// One kind of round, missile or bomb: how it flies, how it is guided, how it fuses and what it
/// carries. The tuning numbers are public fields so that <see cref="Arsenal"/> and the packs set them
/// and a copy can be retuned.
/// </summary>
public sealed class MunitionProfile
{
    /// <summary>Catalogue name that a launcher's Munition gives, for example <c>AIM9J</c>.</summary>
    public required string Name { get; init; }

    public required string DisplayName { get; init; }

    /// <summary>Marker of the round's body in the part model; null where the round has none.</summary>
    public string? BodyMarker;

    /// <summary>Model the round's body is drawn from, where it has one of its own.</summary>
    public string? BodyModel;

    /// <summary>Length of the body, in metres.</summary>
    public float BodyLength;

    /// <summary>Marker of the fins in the body model, and how many the round has.</summary>
    public string? FinMarker;
    public int FinsPerRound;

    /// <summary>Station of the fins' hinge along the body, in metres, and their most deflection.</summary>
    public float FinHingeStation;
    public float FinDeflectionDeg;

    /// <summary>Speed off the rail, in m/s.</summary>
    public float LaunchSpeed;

    /// <summary>The main boost: seconds and m/s².</summary>
    public float BoostSeconds;
    public float BoostAccel;

    /// <summary>Burns after the main boost, in order.</summary>
    public BoostStage[] Stages = [];

    public float MaxFlightSeconds;

    /// <summary>Drag per metre for a missile; a shell uses its mass, calibre and coefficient.</summary>
    public float DragK;
    public float MassKg;
    public float CalibreMm;
    public float DragCoefficient;

    public GuidanceMode Guidance;
    public float SeekerFovDeg;
    public float NavConstant;
    public float MaxLateralG;

    /// <summary>Seconds after release before guidance takes over.</summary>
    public float SeparationSeconds;

    public float MinRange;
    public float MaxRange;

    /// <summary>Whether the fuse is set by time rather than by proximity.</summary>
    public bool TimedFuse;
    public float FuseRadius;
    public float FuseArmSeconds;

    /// <summary>Explosive charge, in kilograms of TNT.</summary>
    public float ChargeKg;

    /// <summary>Whether striking the ground sets the round off.</summary>
    public bool HitsTerrain;

    /// <summary>Longest step the flight stays faithful at, the step it prefers, and its own sub-step,
    /// in seconds; zero leaves each to the flight model.</summary>
    public float MaxFaithfulStepSeconds;
    public float PreferredStepSeconds;
    public float SubStepSeconds;

    /// <summary>The fragments a burst throws: how many, each one's mass and speed, and the cone they
    /// fly in, off the nose axis.</summary>
    public int FragmentCount;
    public float FragmentMassGrams;
    public float FragmentSpeed;
    public float SprayAngleDeg;
    public float SprayHalfWidthDeg;

    /// <summary>A copy to retune, so the shared profile stays as it is.</summary>
    public MunitionProfile Copy() => (MunitionProfile)MemberwiseClone();
}
