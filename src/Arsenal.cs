/*
 * Holds the mod's tuning tables as static profiles for munitions, sensors, launchers and optics,
 * plus read-only catalogues and lookup helpers over them. Launcher and optic profiles refer to
 * munitions and sensors by their Name strings rather than by object, and LauncherForPart followed
 * by LoadoutFor turns a part id into the matching launcher, munition and sensor. Static readonly
 * fields initialise in the order they are written, so every profile that reads another field
 * (EoDirector, the catalogues, Components) must stay below the fields it reads. Otherwise it sees
 * null while the type initialiser runs. Mk21WithDragFromShape and RoundAtSubStep return edited
 * copies, not changed catalogue entries.
 */
using Brutal.Numerics;
using System;
using System.Collections.Generic;

namespace KSArmory
{
    // === TUNING DATA ===
    public static class Arsenal
    {
        // === MUNITIONS ===

        public static readonly MunitionProfile Missile9J = new MunitionProfile
        {
            MinRange = 400.0f,
            MaxRange = 14000.0f,
            Name = "AIM9J", DisplayName = "AIM-9J Sidewinder", BodyMarker = "Aim9",
            BodyLength = 3.05f,
            LaunchSpeed = 25.0f, BoostSeconds = 2.2f, BoostAccel = 370.0f,
            MaxFlightSeconds = 40.0f,
            DragK = 4.2e-5f,
            Guidance = GuidanceMode.Seeker, SeekerFovDeg = 40.0f,
            NavConstant = 4.0f, MaxLateralG = 30.0f, SeparationSeconds = 0.4f,
            FuseRadius = 12.0f, FuseArmSeconds = 1.0f, ChargeKg = 9.4f,
        };

        /// <summary>
        /// The AIM120SEEK sensor that AmraamRail pairs with this round reaches 40000 m, well short
        /// of this MaxRange of 105000 m. Missile9J's seeker, by contrast, reaches 16000 m against a
        /// MaxRange of 14000 m.
        /// </summary>
        public static readonly MunitionProfile Missile120C = new MunitionProfile
        {
            MinRange = 900.0f,
            MaxRange = 105000.0f,
            Name = "AIM120C", DisplayName = "AIM-120C-7 AMRAAM", BodyMarker = "Amraam_Round",
            BodyLength = 3.645f,
            LaunchSpeed = 25.0f,
            BoostSeconds = 5.5f, BoostAccel = 235.0f,
            MaxFlightSeconds = 120.0f, DragK = 2.6e-5f,
            Guidance = GuidanceMode.Seeker, SeekerFovDeg = 60.0f,
            NavConstant = 4.0f, MaxLateralG = 40.0f, SeparationSeconds = 0.4f,
            FuseRadius = 14.0f, FuseArmSeconds = 1.2f, ChargeKg = 20.0f,
        };

        /// <summary>
        /// Only this profile fills Stages. The two BoostStage arguments are positional, so their
        /// order must follow the BoostStage constructor. Its AntiRadiation guidance pairs with the
        /// AGM88SEEK sensor, whose Scope is Emitters.
        /// </summary>
        public static readonly MunitionProfile MissileAgm88 = new MunitionProfile
        {
            MinRange = 1200.0f,
            MaxRange = 148000.0f,
            Name = "AGM88", DisplayName = "AGM-88 HARM", BodyMarker = "Harm_Round",
            BodyLength = 4.17f,
            LaunchSpeed = 25.0f,
            BoostSeconds = 5.0f, BoostAccel = 210.0f,
            Stages = new BoostStage[] { new BoostStage(18.0f, 26.0f) },
            MaxFlightSeconds = 180.0f,
            DragK = 3.1e-5f,
            Guidance = GuidanceMode.AntiRadiation, SeekerFovDeg = 70.0f,
            NavConstant = 4.0f, MaxLateralG = 20.0f, SeparationSeconds = 0.4f,
            FuseRadius = 16.0f, FuseArmSeconds = 1.5f, ChargeKg = 66.0f,
        };

        /// <summary>
        /// Sets no BodyMarker or DragK. It gives MassKg, CalibreMm and DragCoefficient instead, the
        /// same trio Shell5In54 uses. Ciws names this round through both Munition and GunMunition,
        /// so renaming "20MM" means editing both strings.
        /// </summary>
        public static readonly MunitionProfile Cannon20Mm = new MunitionProfile
        {
            Name = "20MM", DisplayName = "M61A2 20 mm", LaunchSpeed = 1100.0f,
            BoostSeconds = 0.0f, BoostAccel = 0.0f,
            MinRange = 100.0f, MaxRange = 1486.0f,
            MaxFlightSeconds = 2.5f,
            MassKg = 0.102f, CalibreMm = 20.0f, DragCoefficient = 0.3f,
            FuseRadius = 2.5f, FuseArmSeconds = 0.03f, ChargeKg = 0.05f,
        };

        /// <summary>
        /// This is the only profile that sets TimedFuse. MaxRange 15700 equals the ThreatRadius of
        /// FireControlMk68, the sensor Mk42 pairs with it.
        /// </summary>
        public static readonly MunitionProfile Shell5In54 = new MunitionProfile
        {
            MinRange = 350.0f, MaxRange = 15700.0f,
            Name = "5IN54", DisplayName = "5\"/54 HEDP", BodyMarker = "Mk42_Shell",
            BodyLength = 0.42825f, LaunchSpeed = 807.7f,
            BoostSeconds = 0.0f, BoostAccel = 0.0f,
            MaxFlightSeconds = 120.0f,
            MassKg = 31.75f, CalibreMm = 127.0f, DragCoefficient = 0.306f,
            TimedFuse = true,
            FuseRadius = 12.0f,
            FuseArmSeconds = 0.45f,
            ChargeKg = 3.3f, HitsTerrain = true,
        };

        /// <summary>
        /// This is the only profile with MaxFaithfulStepSeconds. It sets that and
        /// PreferredStepSeconds to the same 30 s, against 0.18 s for ReentryVehicleMk21. FuseRadius
        /// is 0 with a FuseArmSeconds of 4.
        /// </summary>
        public static readonly MunitionProfile NukeB61 = new MunitionProfile
        {
            Name = "B61", DisplayName = "B61 tactical bomb", BodyMarker = "B61",
            BodyLength = 3.556f, FinMarker = "Blade", FinsPerRound = 4,
            FinHingeStation = -1.521f,
            FinDeflectionDeg = 12.0f,
            Guidance = GuidanceMode.Inertial, NavConstant = 3.0f, MaxLateralG = 0.4f,
            LaunchSpeed = 4.0f, BoostSeconds = 0.0f, BoostAccel = 0.0f,
            MinRange = 0.0f, MaxRange = 20000.0f, MaxFlightSeconds = 300.0f,
            DragK = 1.25e-4f, FuseRadius = 0.0f, FuseArmSeconds = 4.0f,
            ChargeKg = 3.0e5f,
            HitsTerrain = true,
            MaxFaithfulStepSeconds = 30.0f,
            PreferredStepSeconds = 30.0f,
        };

        /// <summary>
        /// SubStepSeconds 0.001 is set only here. RoundAtSubStep makes copies with another value,
        /// and Mk21WithDragFromShape adds mass, calibre and drag coefficient on top of the DragK
        /// kept here.
        /// </summary>
        public static readonly MunitionProfile ReentryVehicleMk21 = new MunitionProfile
        {
            Name = "MK21", DisplayName = "Mk 21 reentry vehicle", BodyMarker = "Mirv_Rv",
            BodyLength = 1.8f,
            Guidance = GuidanceMode.None, LaunchSpeed = 0.5f, BoostSeconds = 0.0f, BoostAccel = 0.0f,
            MinRange = 0.0f, MaxRange = 20000000.0f, MaxFlightSeconds = 1800.0f,
            DragK = 1.5e-5f,
            SubStepSeconds = 0.001f,
            FuseRadius = 0.0f, FuseArmSeconds = 10.0f,
            ChargeKg = 2.0e7f,
            PreferredStepSeconds = 0.18f,
            HitsTerrain = true,
        };

        // === SENSORS ===

        public static readonly SensorProfile SeekerHeadAim9 = new SensorProfile
        {
            Name = "AIM9SEEK", DisplayName = "AIM-9 seeker head",
            Range = 16000.0f, ConeDeg = 50.0f, BoresightSource = BoresightMode.PartForward,
            ThreatRadius = 6000.0f, ThreatHorizonSeconds = 30.0f, LockSeconds = 1.0f,
        };

        /// <summary>
        /// This is the only seeker that sets ReferenceCrossSectionM2 and Emits true. The AGM88
        /// seeker sets Emits false explicitly.
        /// </summary>
        public static readonly SensorProfile SeekerHeadAim120 = new SensorProfile
        {
            Name = "AIM120SEEK", DisplayName = "AIM-120 seeker head",
            Range = 40000.0f, ConeDeg = 60.0f, BoresightSource = BoresightMode.PartForward,
            ThreatRadius = 30000.0f, ThreatHorizonSeconds = 60.0f, LockSeconds = 1.4f,
            ReferenceCrossSectionM2 = 5.0f, Emits = true,
        };

        /// <summary>
        /// Scope Emitters pairs with MissileAgm88's AntiRadiation guidance. MinTargetSpeed is
        /// written as 0 here, as in the optic sensors.
        /// </summary>
        public static readonly SensorProfile SeekerHeadAgm88 = new SensorProfile
        {
            Name = "AGM88SEEK", DisplayName = "AGM-88 seeker head",
            Range = 60000.0f, ConeDeg = 70.0f, BoresightSource = BoresightMode.PartForward,
            Scope = ScopePresentation.Emitters,
            ThreatRadius = 50000.0f, ThreatHorizonSeconds = 90.0f, LockSeconds = 1.0f,
            MinTargetSpeed = 0.0f, Emits = false,
        };

        /// <summary>
        /// No BoresightSource is set, so this takes the SensorProfile default, as does
        /// FireControlMk68. ThreatRadius 2500 exceeds the 1486 m MaxRange of the Cannon20Mm round
        /// it is paired with.
        /// </summary>
        public static readonly SensorProfile SearchRadarVps2 = new SensorProfile
        {
            Name = "VPS2", DisplayName = "VPS-2 search and track",
            Scope = ScopePresentation.Search, Range = 6000.0f, ConeDeg = 85.0f,
            ThreatRadius = 2500.0f, ThreatHorizonSeconds = 15.0f, LockSeconds = 0.6f, Emits = true,
        };

        /// <summary>
        /// Mk42 pairs with this sensor through the "MK68" Name.
        /// </summary>
        public static readonly SensorProfile FireControlMk68 = new SensorProfile
        {
            Name = "MK68", DisplayName = "Mk 68 fire control",
            Scope = ScopePresentation.Search, Range = 18000.0f, ConeDeg = 80.0f,
            ThreatRadius = 15700.0f, ThreatHorizonSeconds = 30.0f, LockSeconds = 1.2f, Emits = true,
        };

        /// <summary>
        /// MirvBus names this profile as "MIRVBUS". Its Range of 400000 m and ThreatHorizonSeconds
        /// of 600 are the largest in the table.
        /// </summary>
        public static readonly SensorProfile BusDesignation = new SensorProfile
        {
            Name = "MIRVBUS", DisplayName = "PBV designation set",
            Range = 400000.0f, ConeDeg = 100.0f, BoresightSource = BoresightMode.MountNormal,
            ThreatRadius = 200000.0f, ThreatHorizonSeconds = 600.0f, LockSeconds = 1.0f,
        };

        // === LAUNCHER PROFILES ===

        public static readonly LauncherProfile MirvBus = new LauncherProfile
        {
            PartId = "KSArmory_Prefab_MirvBus",
            DisplayName = "MIRV bus",
            Munition = "MK21",
            Sensor = "MIRVBUS",
            TubeArmamentLabel = "Warheads",
            Tubes = new Tube[]
            {
                new Tube(new double3(2.6401, 0.86, 0.0), new double3(1.0, 0.0, 0.0)),
                new Tube(new double3(2.6401, 0.43, 0.74478), new double3(1.0, 0.0, 0.0)),
                new Tube(new double3(2.6401, -0.43, 0.74478), new double3(1.0, 0.0, 0.0)),
                new Tube(new double3(2.6401, -0.86, 0.0), new double3(1.0, 0.0, 0.0)),
                new Tube(new double3(2.6401, -0.43, -0.74478), new double3(1.0, 0.0, 0.0)),
                new Tube(new double3(2.6401, 0.43, -0.74478), new double3(1.0, 0.0, 0.0)),
            },
            MuzzleForwardOffset = 0.0,
            LaunchAlongTube = true,
            EjectAwayFromMount = 0.0f,
            LaunchLoft = 0.0f,
            MuzzleOffset = 0.0f,
            ReloadSeconds = 3.0f,
            SettleSeconds = 0.0f,
        };

        /// <summary>
        /// The tube's y of 1.525 is half of Missile9J's BodyLength of 3.05. AmraamRail, HarmRail
        /// and NukeRack keep the same half-length relation with their rounds, so changing a
        /// BodyLength leaves the tube out of step unless both are edited. MuzzleForwardOffset
        /// tracks the tube's x, 0.408 against 0.4085.
        /// </summary>
        public static readonly LauncherProfile SidewinderRail = new LauncherProfile
        {
            PartId = "KSArmory_Prefab_SidewinderRail",
            DisplayName = "LAU-7 Sidewinder rail",
            Munition = "AIM9J",
            Sensor = "AIM9SEEK",
            Tubes = new Tube[] { new Tube(new double3(0.4085, 1.525, 0.0), new double3(0.0, 1.0, 0.0)) },
            MuzzleForwardOffset = 0.408,
            LaunchAlongTube = true,
            EjectAwayFromMount = 0.55f,
            LaunchLoft = 0.0f,
            MuzzleOffset = 2.0f,
            ReloadSeconds = 0.0f,
            SettleSeconds = 0.0f,
        };

        /// <summary>
        /// Tube y 1.8225 is half of Missile120C's BodyLength of 3.645, and MuzzleForwardOffset
        /// equals the tube's x of 0.424.
        /// </summary>
        public static readonly LauncherProfile AmraamRail = new LauncherProfile
        {
            PartId = "KSArmory_Prefab_AmraamRail",
            DisplayName = "LAU-128 AMRAAM rail",
            Munition = "AIM120C",
            Sensor = "AIM120SEEK",
            Tubes = new Tube[] { new Tube(new double3(0.424, 1.8225, 0.0), new double3(0.0, 1.0, 0.0)) },
            MuzzleForwardOffset = 0.424,
            LaunchAlongTube = true,
            EjectAwayFromMount = 0.55f,
            LaunchLoft = 0.0f,
            MuzzleOffset = 2.0f,
            ReloadSeconds = 0.0f,
            SettleSeconds = 0.0f,
        };

        /// <summary>
        /// Tube y 2.085 is half of MissileAgm88's BodyLength of 4.17, and MuzzleForwardOffset
        /// equals the tube's x of 0.54.
        /// </summary>
        public static readonly LauncherProfile HarmRail = new LauncherProfile
        {
            PartId = "KSArmory_Prefab_HarmRail",
            DisplayName = "LAU-118 HARM rail",
            Munition = "AGM88",
            Sensor = "AGM88SEEK",
            Tubes = new Tube[] { new Tube(new double3(0.54, 2.085, 0.0), new double3(0.0, 1.0, 0.0)) },
            MuzzleForwardOffset = 0.54,
            LaunchAlongTube = true,
            EjectAwayFromMount = 0.55f,
            LaunchLoft = 0.0f,
            MuzzleOffset = 2.0f,
            ReloadSeconds = 0.0f,
            SettleSeconds = 0.0f,
        };

        /// <summary>
        /// The "BOMBSIGHT" sensor is the BombSight profile declared under optics. Tube y 1.778 is
        /// half of NukeB61's BodyLength of 3.556. EjectAwayFromMount is 1.2, against 0.55 on the
        /// missile rails.
        /// </summary>
        public static readonly LauncherProfile NukeRack = new LauncherProfile
        {
            PartId = "KSArmory_Prefab_NukeRack",
            DisplayName = "B61 bomb rack",
            Munition = "B61",
            Sensor = "BOMBSIGHT",
            TubeArmamentLabel = "Bombs",
            Tubes = new Tube[] { new Tube(new double3(0.4351, 1.778, 0.0), new double3(0.0, 1.0, 0.0)) },
            MuzzleForwardOffset = 0.435,
            LaunchAlongTube = true,
            EjectAwayFromMount = 1.2f,
            LaunchLoft = 0.0f,
            MuzzleOffset = 2.0f,
            ReloadSeconds = 0.0f,
            SettleSeconds = 0.0f,
        };

        /// <summary>
        /// Tubes is empty, and the six GunMuzzles lie on a 0.064 m ring centred at x 0.015 in the
        /// x-z plane at y 2.15. For example, (0.047, 0.05543) is 0.032 and 0.05543 from that
        /// centre. At 4500 rounds per minute, a 60-round burst takes 0.8 s, and 1550 rounds give 25
        /// full bursts plus 50 rounds.
        /// </summary>
        public static readonly LauncherProfile Ciws = new LauncherProfile
        {
            PartId = "KSArmory_Prefab_Ciws",
            DisplayName = "Mk 15 Phalanx",
            Munition = "20MM",
            Sensor = "VPS2",
            TurretMarker = "Ciws_Turret",
            GunsMarker = "Ciws_Guns",
            Tubes = Array.Empty<Tube>(),
            TurretPivot = new double3(0.8, 0.0, 0.0),
            GunPivotFromTurret = new double3(1.45, 0.0, 0.0),
            GunReferenceElevationRad = 0.0,
            GunMunition = "20MM",
            GunMuzzles = new double3[]
            {
                new double3(0.079, 2.15, 0.0),
                new double3(0.047, 2.15, 0.05543),
                new double3(-0.017, 2.15, 0.05543),
                new double3(-0.049, 2.15, 0.0),
                new double3(-0.017, 2.15, -0.05543),
                new double3(0.047, 2.15, -0.05543),
            },
            SlewRateDeg = 100.0f,
            ElevationRateDeg = 86.0f,
            MinElevationDeg = -25.0f,
            MaxElevationDeg = 85.0f,
            ForwardMinElevationDeg = -25.0f,
            SettleSeconds = 0.2f,
            SearchRadarRpm = 90.0f,
            GunAmmo = 1550,
            GunRoundsPerMinute = 4500.0f,
            GunBurstRounds = 60,
            GunBurstGapSeconds = 0.35f,
            GunReloadSeconds = 0.0f,
            ReloadSeconds = 0.0f,
        };

        /// <summary>
        /// At 40 rounds per minute, one round leaves every 1.5 s. The barrel's 0.08 s recoil plus
        /// 0.6 s return, 0.68 s in all, fits inside that interval. This is the only launcher that
        /// sets GunBarrelMarker, recoil timings and a GunshotSoundId.
        /// </summary>
        public static readonly LauncherProfile Mk42 = new LauncherProfile
        {
            PartId = "KSArmory_Prefab_Mk42",
            DisplayName = "5\"/54 Mk 42",
            Munition = "5IN54",
            Sensor = "MK68",
            TurretMarker = "Mk42_Turret",
            GunsMarker = "Mk42_Cannon",
            GunBarrelMarker = "Mk42_Barrel",
            Tubes = Array.Empty<Tube>(),
            TurretPivot = new double3(0.01664, 0.0, 0.0),
            GunPivotFromTurret = new double3(1.53777, 0.48097, 0.0),
            GunReferenceElevationRad = 0.0,
            GunMunition = "5IN54",
            GunMuzzles = new double3[] { new double3(0.0, 4.1886, 0.0) },
            SlewRateDeg = 40.0f,
            ElevationRateDeg = 25.0f,
            MinElevationDeg = -15.0f,
            MaxElevationDeg = 85.0f,
            ForwardMinElevationDeg = -15.0f,
            SettleSeconds = 0.4f,
            SearchRadarFaces = 0,
            GunAmmo = 599,
            GunRoundsPerMinute = 40.0f,
            GunBurstRounds = 1,
            GunBurstGapSeconds = 0.0f,
            GunReloadSeconds = 0.0f,
            GunRecoilMetres = 0.3f,
            GunRecoilSeconds = 0.08f,
            GunReturnSeconds = 0.6f,
            GunshotSoundId = "KSArmoryMk42Gunshot",
            ReloadSeconds = 0.0f,
        };

        // === OPTICS ===

        public static readonly SensorProfile BombSight = new SensorProfile
        {
            Name = "BOMBSIGHT", DisplayName = "Mk 9 bombsight",
            Range = 8000.0f, ConeDeg = 60.0f, BoresightSource = BoresightMode.MountNormal,
            ThreatRadius = 3000.0f, ThreatHorizonSeconds = 20.0f, LockSeconds = 0.8f,
        };

        /// <summary>
        /// EoDirector and PantsirDirector both name this sensor through EoSensor.Name.
        /// </summary>
        public static readonly SensorProfile EoSensor = new SensorProfile
        {
            Name = "EO", DisplayName = "EO director",
            Range = 12000.0f, ConeDeg = 110.0f, BoresightSource = BoresightMode.MountNormal,
            ThreatRadius = 4000.0f, ThreatHorizonSeconds = 30.0f, LockSeconds = 0.6f, MinTargetSpeed = 0.0f,
        };

        /// <summary>
        /// Reading EoSensor.Name works only because EoSensor is declared above. If the two fields
        /// swapped places, EoSensor would still be null during static initialisation and this line
        /// would throw.
        /// </summary>
        public static readonly OpticProfile EoDirector = new OpticProfile
        {
            PartId = "KSArmory_Prefab_Optic", DisplayName = "EO Director", Sensor = EoSensor.Name,
            BaseMarker = "Optic_Base", HeadMarker = "Optic_Head",
            HeadPivot = new double3(0.63, 0.0, 0.0), EyeForward = 0.3f,
            MinElevationDeg = -20.0f, MaxElevationDeg = 85.0f,
        };

        /// <summary>
        /// This shares EoSensor with EoDirector. It has no entry in Components, unlike EoDirector
        /// and Litening.
        /// </summary>
        public static readonly OpticProfile PantsirDirector = new OpticProfile
        {
            PartId = "KSArmory_Prefab_Launcher6", DisplayName = "1TPP1 director", Sensor = EoSensor.Name,
            BaseMarker = "Launcher_OpticBase", HeadMarker = "Launcher_OpticHead",
            HeadPivot = new double3(0.63, 0.0, 0.0), EyeForward = 0.3f,
            MinElevationDeg = -20.0f, MaxElevationDeg = 85.0f,
        };

        /// <summary>
        /// Litening names this profile through PodSensor.Name, "Litening". That is the same text as
        /// the optic's DisplayName, but the two are separate fields.
        /// </summary>
        public static readonly SensorProfile PodSensor = new SensorProfile
        {
            Name = "Litening", DisplayName = "LITENING",
            Range = 20000.0f, ConeDeg = 100.0f, BoresightSource = BoresightMode.MountNormal,
            ThreatRadius = 6000.0f, ThreatHorizonSeconds = 30.0f, LockSeconds = 0.6f, MinTargetSpeed = 0.0f,
        };

        /// <summary>
        /// This is the only optic with Gimbal RollNod, a RollMarker, and slew, off-boresight and
        /// keyhole limits. The other two optics set elevation limits instead.
        /// </summary>
        public static readonly OpticProfile Litening = new OpticProfile
        {
            PartId = "KSArmory_Prefab_Litening", DisplayName = "LITENING", Sensor = PodSensor.Name,
            Gimbal = GimbalKind.RollNod,
            BaseMarker = "Litening_Body", RollMarker = "Litening_Roll", HeadMarker = "Litening_Head",
            HeadPivot = new double3(0.26669, 0.94282, 0.0), EyeForward = 0.223f,
            SlewRateDeg = 140.0f, MaxOffBoresightDeg = 150.0f, KeyholeDeg = 4.0f,
        };

        // === CATALOGUES ===

        public static readonly IReadOnlyList<LauncherProfile> Launchers =
            [SidewinderRail, AmraamRail, HarmRail, Ciws, NukeRack, MirvBus, Mk42];

        /// <summary>
        /// Order matters because Named returns entry 0 when no name matches, so Missile9J is the
        /// fallback munition. Every Munition name used by the launcher profiles matches an entry
        /// here.
        /// </summary>
        public static readonly IReadOnlyList<MunitionProfile> Munitions =
            [Missile9J, Missile120C, MissileAgm88, Cannon20Mm, NukeB61, ReentryVehicleMk21, Shell5In54];

        /// <summary>
        /// SeekerHeadAim9 comes first and is Named's fallback sensor. The list gathers sensors from
        /// all three sections, and every Sensor name used by launchers and optics matches an entry.
        /// </summary>
        public static readonly IReadOnlyList<SensorProfile> Sensors =
            [SeekerHeadAim9, SeekerHeadAim120, SeekerHeadAgm88, SearchRadarVps2, BombSight, EoSensor, PodSensor, BusDesignation, FireControlMk68];

        /// <summary>
        /// PantsirDirector appears here but has no Components entry.
        /// </summary>
        public static readonly IReadOnlyList<OpticProfile> Optics =
            [EoDirector, PantsirDirector, Litening];

        /// <summary>
        /// This list has nine entries: two cameras and one for each of the seven launchers. The
        /// built-in names come from the profiles' DisplayName fields, so renaming a profile flows
        /// through. Fire-control labels are literal strings. Only Ciws and Mk42 list a Gun, and
        /// only MirvBus lists Guidance.
        /// </summary>
        public static readonly IReadOnlyList<ComponentProfile> Components =
        [
            new ComponentProfile { PartId = EoDirector.PartId, Role = WeaponRole.Camera, DisplayName = EoDirector.DisplayName },
            new ComponentProfile { PartId = Litening.PartId, Role = WeaponRole.Camera, DisplayName = Litening.DisplayName },
            new ComponentProfile
            {
                PartId = SidewinderRail.PartId, Role = WeaponRole.Launcher, DisplayName = SidewinderRail.DisplayName,
                Provides =
                [
                    new BuiltInComponent(WeaponRole.Sensor, SeekerHeadAim9.DisplayName),
                    new BuiltInComponent(WeaponRole.FireControl, "LAU-7 fire control"),
                ],
            },
            new ComponentProfile
            {
                PartId = AmraamRail.PartId, Role = WeaponRole.Launcher, DisplayName = AmraamRail.DisplayName,
                Provides =
                [
                    new BuiltInComponent(WeaponRole.Sensor, SeekerHeadAim120.DisplayName),
                    new BuiltInComponent(WeaponRole.FireControl, "LAU-128 fire control"),
                ],
            },
            new ComponentProfile
            {
                PartId = HarmRail.PartId, Role = WeaponRole.Launcher, DisplayName = HarmRail.DisplayName,
                Provides =
                [
                    new BuiltInComponent(WeaponRole.Sensor, SeekerHeadAgm88.DisplayName),
                    new BuiltInComponent(WeaponRole.FireControl, "LAU-118 fire control"),
                ],
            },
            new ComponentProfile
            {
                PartId = Ciws.PartId, Role = WeaponRole.Launcher, DisplayName = Ciws.DisplayName,
                Provides =
                [
                    new BuiltInComponent(WeaponRole.Sensor, SearchRadarVps2.DisplayName),
                    new BuiltInComponent(WeaponRole.Gun, Cannon20Mm.DisplayName),
                    new BuiltInComponent(WeaponRole.FireControl, "Mk 15 fire control"),
                ],
            },
            new ComponentProfile
            {
                PartId = Mk42.PartId, Role = WeaponRole.Launcher, DisplayName = Mk42.DisplayName,
                Provides =
                [
                    new BuiltInComponent(WeaponRole.Sensor, FireControlMk68.DisplayName),
                    new BuiltInComponent(WeaponRole.Gun, Shell5In54.DisplayName),
                    new BuiltInComponent(WeaponRole.FireControl, "Mk 68 fire control"),
                ],
            },
            new ComponentProfile
            {
                PartId = NukeRack.PartId, Role = WeaponRole.Launcher, DisplayName = NukeRack.DisplayName,
                Provides =
                [
                    new BuiltInComponent(WeaponRole.Sensor, BombSight.DisplayName),
                    new BuiltInComponent(WeaponRole.FireControl, "B61 release"),
                ],
            },
            new ComponentProfile
            {
                PartId = MirvBus.PartId, Role = WeaponRole.Launcher, DisplayName = MirvBus.DisplayName,
                Provides =
                [
                    new BuiltInComponent(WeaponRole.Sensor, BusDesignation.DisplayName),
                    new BuiltInComponent(WeaponRole.FireControl, "Warhead deployment"),
                    new BuiltInComponent(WeaponRole.Guidance, "Ballistic computer"),
                ],
            },
        ];

        /// <summary>
        /// The incoming profile's fields come through Copy unchanged, DragK included. The three
        /// fields set below are the mass, calibre and drag-coefficient trio that the gun rounds
        /// use.
        /// </summary>
        internal static MunitionProfile Mk21WithDragFromShape(MunitionProfile mk21)
        {
            // Edits go to the result of Copy, so the argument passed in, often a catalogue entry,
            // is not assigned to here.
            MunitionProfile copy = mk21.Copy();
            copy.MassKg = 270.0f;
            copy.CalibreMm = 550.0f;
            copy.DragCoefficient = 0.1f;
            return copy;
        }

        /// <summary>
        /// Returns a copy of the round with only SubStepSeconds replaced.
        /// </summary>
        internal static MunitionProfile RoundAtSubStep(MunitionProfile round, double seconds)
        {
            MunitionProfile copy = round.Copy();
            // The double is narrowed to float, so a value such as 0.001 becomes the nearest float.
            copy.SubStepSeconds = (float)seconds;
            return copy;
        }

        /// <summary>
        /// Scans in list order and returns the first profile whose PartId matches exactly. This is
        /// case-sensitive, so with duplicate ids the earlier entry wins.
        /// </summary>
        internal static LauncherProfile LauncherForPart(IReadOnlyList<LauncherProfile> from, string partId)
        {
            // A null or empty id returns null before the loop, so it never matches a profile whose
            // PartId is empty.
            if (string.IsNullOrEmpty(partId))
            {
                return null;
            }
            for (int i = 0; i < from.Count; i++)
            {
                if (from[i].PartId == partId)
                {
                    return from[i];
                }
            }
            // Unlike Named, a miss here gives null rather than a fallback, so callers must check
            // it before passing the result to LoadoutFor.
            return null;
        }

        /// <summary>
        /// Resolves a launcher's munition and sensor by Name and returns them in that order.
        /// GunMunition is not consulted, so Ciws and Mk42 get their round through Munition.
        /// </summary>
        internal static (MunitionProfile, SensorProfile) LoadoutFor(
            LauncherProfile launcher, IReadOnlyList<MunitionProfile> munitions, IReadOnlyList<SensorProfile> sensors)
        {
            // Both lookups go through Named. A Munition or Sensor string that matches nothing
            // yields Missile9J or SeekerHeadAim9 when the catalogues above are passed in, rather
            // than an error.
            return (Named(munitions, launcher.Munition, m => m.Name),
                    Named(sensors, launcher.Sensor, s => s.Name));
        }

        // Falls back to the first entry when no name matches.
        internal static T Named<T>(IReadOnlyList<T> from, string name, Func<T, string> key)
        {
            // This is a linear scan in list order, so with duplicate keys the first one wins.
            for (int i = 0; i < from.Count; i++)
            {
                // This is an ordinal string comparison, so "aim9j" does not match "AIM9J". A null
                // name matches only an entry whose key is null.
                if (key(from[i]) == name)
                {
                    return from[i];
                }
            }
            // Any miss lands here. An empty list has no entry 0, so the indexer throws instead of
            // returning a default.
            return from[0];
        }
    }
}
