namespace KSArmory;

// One crewed search set on its part. It owns the radar and the head that turns toward what the radar watches,
// and follows the craft the part is on.
sealed class SearchSet
{
    const double MaxHeadStepSeconds = 0.1d;

    readonly PointingDrive _head = new();
    readonly SmoothedStep _headStep = new();

    double _scanSeconds;
    bool _headMissingLogged;
    bool _headWorks = true;

    public SearchSet(Config config, KSA.Part part, SearchSetProfile profile)
    {
        Part = part;
        Profile = profile;
        Radar = new Radar(config, SensorPolicy);
        // The starting scan phase is seeded from the part's identity hash, which stays fixed for
        // this part object's life.
        _scanSeconds = SearchHead.PhaseSeconds(profile, System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(part));
    }

    // The IFF and engagement rules the radar scans under; the team on it is set from the craft the set is on.
    public Policy SensorPolicy { get; } = new();

    // The direction the radar looks along this tick, in the ecliptic frame.
    public Brutal.Numerics.double3 Boresight { get; private set; } = new(0d, 0d, 1d);

    public Brutal.Numerics.double3 HeadDirection => _head.Direction;

    public KSA.Part Part { get; }
    public SearchSetProfile Profile { get; }
    public Radar Radar { get; }

    // The craft the set is on right now.
    public KSA.Vehicle Craft { get; set; }

    public SensorProfile Sensor => Catalogue.SensorNamed(Profile.Sensor);

    // Worked out from the craft alone, before the scan.
    public void SampleWorld()
    {
        KSA.Vehicle craft = Craft;
        if (craft == null) return;

        var sensor = Sensor;
        var mode = sensor.BoresightSource;
        // The default mode gives a zero source, which falls through to local up below. PartForward
        // uses +Y, and any other mode uses +X.
        var source = mode == default(BoresightMode) ? Vec.Zero
            : mode == BoresightMode.PartForward ? new Brutal.Numerics.double3(0d, 1d, 0d) : new Brutal.Numerics.double3(1d, 0d, 0d);

        // A part or craft forward is carried into the world through its mount; without one, or when that fails,
        // the set looks straight up.
        Brutal.Numerics.double3 direction = Vec.Len2(source) > 0d
            && LauncherPart.TryLauncherDirectionEcl(craft, Part, source, out Brutal.Numerics.double3 d) ? d : KsaWorld.LocalUp(craft);
        Boresight = direction;
    }

    // One scan of the radar along the boresight, then the head's pass toward what it has just been shown.
    public void Update(double dt, System.Collections.Generic.IReadOnlyList<IContact> airborne)
    {
        KSA.Vehicle craft = Craft;
        if (craft == null || !KsaWorld.IsAlive(craft)) return;

        // The sensor is looked up by name every tick, so the radar always scans with the
        // catalogue's current entry.
        Radar.Sensor = Sensor;
        Radar.Scan(craft, Boresight, dt, airborne);
        TurnHead(craft, dt);
    }

    void TurnHead(KSA.Vehicle craft, double dt)
    {
        if (!_headWorks) return;
        string marker = Profile.HeadMarker;
        if (marker is null) return;

        // The subpart is searched for every tick, but the warning for a missing one is logged only
        // once per set.
        KSA.Part head = FindSubPart(marker);
        if (head == null)
        {
            if (!_headMissingLogged)
            {
                _headMissingLogged = true;
                Log.Warn(Profile.DisplayName + ": no subpart whose Id contains '" + marker + "', so its head will not turn");
            }
            return;
        }

        // A long frame moves the scan phase and the head by at most 0.1 s, so a 0.5 s step counts
        // as 0.1 s.
        double step = System.Math.Min(_headStep.Next(dt), MaxHeadStepSeconds);
        _scanSeconds += step;

        // The head follows the radar's watched track, taken into the part's frame from the head's pivot.
        Brutal.Numerics.double3? watchPartEcl = null;
        // With no watched track, or if either frame conversion fails, the command gets null.
        if (Radar.Watched is Track watched
            && LauncherPart.TryPartPointEcl(craft, Part, Profile.HeadPivot, KsaWorld.PositionEcl(craft), out Brutal.Numerics.double3 pivotEcl)
            && LauncherPart.TryDirectionToPartFrame(craft, Part, watched.PositionEcl - pivotEcl, out Brutal.Numerics.double3 bearing))
            watchPartEcl = bearing;

        Brutal.Numerics.double3 desired = SearchHead.Command(Profile, watchPartEcl, _scanSeconds);

        // The profile gives degrees per second and the drive takes radians, so 30 becomes about
        // 0.524.
        double slew = double.DegreesToRadians(Profile.HeadSlewDegPerSecond);
        _head.Update(step, desired, slew);

        try
        {
            head.Asmb2ParentAsmb = OpticGeometry.Rotation(OpticGeometry.MountNormal, _head.Direction);
            head.PositionParentAsmb = Profile.HeadPivot;
            // The cached matrix is reset only after both the rotation and the position have been
            // written.
            head.ResetCachedPosMatrixValues();
        }
        catch (System.Exception ex)
        {
            _headWorks = false;
            // One line, and nothing sets this back once something is wrong with it.
            Log.Warn(Profile.DisplayName + " head transform refused, holding it still: " + ex.Message);
        }
    }

    /// <summary>
    /// Returns the first subpart in list order whose Id contains the marker, ignoring case. Null
    /// entries are skipped, and any exception gives null, which TurnHead treats as missing.
    /// </summary>
    KSA.Part FindSubPart(string marker)
    {
        try
        {
            var subParts = Part.SubParts;
            for (int i = 0; i < subParts.Length; i++)
            {
                KSA.Part p = subParts[i];
                if (p == null) continue;
                string id = p.Id;
                if (id != null && id.Contains(marker, System.StringComparison.OrdinalIgnoreCase)) return p;
            }
        }
        catch { }
        return null;
    }

    // The policy a search set's radar scans under: its IFF card, and no special protection for the controlled
    // vehicle.
    internal sealed class Policy : ISensorPolicy
    {
        public IffPolicy Iff { get; } = new();
        public bool ProtectControlledVehicle => false;
    }
}
