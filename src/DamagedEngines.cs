using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using KSA;

namespace KSArmory;

/// The thrust comes off through the numbers a rocket is built from, not through its multipliers.
/// These are the numbers it starts from, and goes back to when undamaged, and the vehicle is asked
/// to recompute them afterwards.
internal static class DamagedEngines
{
    public static void Update()
    {
        foreach (var t in PartHealth.World.Damaged())
        {
            var health = t.Item2;

            if (t.Item1 is not Part part || !KsaWorld.TryCraftOf(part, out var craft) || health <= 0 || !HasEngine(part))
                continue;

            var share = EngineDamage.ThrustShare(health);
            var gimbalLost = EngineDamage.GimbalLost(health);

            // Queue only on a change, or while a dead engine is still lit.
            var state = _applied.GetValue(part, _ => new Applied());
            // Without this, an engine re-lit after dying would never be queued again, since its
            // share and gimbal state stay the same.
            var shutsDown = EngineDamage.Dead(health) && AnyLit(part);
            if (state.Share == share && state.GimbalLost == gimbalLost && !shutsDown)
                continue;

            // One edit per vehicle, and only once per part even when what it holds changes steps on
            // its way down.
            if (!_owed.TryGetValue(craft, out var owed))
                _owed[craft] = owed = new();
            // The first health queued is the one written; any later change shows up as a
            // difference on the next Update after this vehicle is applied.
            if (!owed.Exists(p => p.Part == part))
                owed.Add((part, health));
        }
    }

    /// Write what a vehicle owes.
    public static void Apply(Vehicle craft)
    {
        // The list is taken out before anything is written, so a failure part-way drops it; the
        // next Update queues the unwritten parts again because their recorded state never changed.
        if (_owed.Count == 0 || !_owed.Remove(craft, out var parts))
            return;

        try
        {
            foreach (var (part, health) in parts)
            {
                // A part no longer in this craft's tree is skipped, and what it was owed goes with
                // the list.
                if (!ReferenceEquals(part.FullPart.Tree, craft.Parts))
                    continue;

                var applied = _applied.GetValue(part, _ => new Applied());
                var share = EngineDamage.ThrustShare(health);
                var gimbalLost = EngineDamage.GimbalLost(health);

                foreach (var piece in Pieces(part))
                {
                    // Each of the engine's own rocket cores gets the same share.
                    foreach (var core in piece.Modules.Get<RocketCore>())
                        Throttle(core, share);

                    foreach (var gimbal in piece.Modules.Get<Gimbal>())
                        Hold(gimbal, gimbalLost);
                }

                // A dead engine is switched off.
                if (EngineDamage.Dead(health))
                    foreach (var engine in craft.Parts.Modules.Get<EngineController>())
                        if (engine.IsActive && OnPart(engine, part))
                            engine.SetIsActive(craft, false);

                // A step, not a live count of it: a ship's thrust moves a great deal less often than
                // the frame does, and this is worth saying once when it does.
                if (Math.Floor(applied.Share * 4) != Math.Floor(share * 4) || applied.GimbalLost != gimbalLost)
                    Log.Info($"engine damage: {part.Id} on {KsaWorld.DisplayName(craft)} at {health:P0} health, {share:P0} of its thrust{(gimbalLost ? ", gimbal lost" : string.Empty)}{(EngineDamage.Dead(health) ? ", shut down" : string.Empty)}");

                applied.Share = share;
                applied.GimbalLost = gimbalLost;
            }

            // Only after every engine on it has been looked at: this re-reads the controllers once
            // per vehicle.
            Refresh(craft);
        }
        catch (Exception e)
        {
            Log.Warn($"engine damage on {KsaWorld.DisplayName(craft)} could not be written: {e.Message}");
        }
    }

    /// Drop everything still owed.
    public static void Clear() => _owed.Clear();

    /// Scales what a rocket core's thrust is built from: a combustor's combustion pressure, a
    /// thermal core's chamber pressure, always from the value it had at full.
    static void Throttle(RocketCore core, double share)
    {
        switch (core)
        {
            case Combustor c:
                // The first touch records the full value before any scaling. With 20 saved, a
                // share of 0.5 writes 10, and a share of 1 writes 20 again.
                var pressure = _fullPressure.GetValue(core, _ => new(c.Config.CombustionPressureMax)).Value;
                c.Config.CombustionPressureMax = (float)(pressure * share);
                break;
            case ThermalCore t:
                var full = _fullPressure.GetValue(core, _ => new(t.Config.ChamberPressureMax)).Value;
                t.Config.ChamberPressureMax = (float)(full * share);
                break;
            // Cores of any other kind are left as built and not recomputed.
            default:
                return;
        }
        core.RecomputeDesignConditions();
    }

    static void Hold(Gimbal gimbal, bool lost)
    {
        // Recorded at first sight, so a lost gimbal set to 0 gets its full travel back when it
        // recovers.
        var (pitch, yaw) = _fullTravel.GetValue(gimbal, g => new(
            (g.AxisY.MaxAngle, g.AxisZ.MaxAngle))).Value;
        gimbal.AxisY.MaxAngle = lost ? 0 : pitch;
        gimbal.AxisZ.MaxAngle = lost ? 0 : yaw;
    }

    /// Recomputes each engine controller's data from its cores, then the gimbal controllers, and
    /// has the craft re-read its configuration.
    static void Refresh(Vehicle craft)
    {
        var tree = craft.Parts;
        var controllers = tree.Modules.Get<EngineController>();
        RocketControllerData vacuum = default, seaLevel = default;
        // Vacuum is computed at 0 Pa ambient and sea level at 101325 Pa, one standard atmosphere.
        for (var c = 0; c < controllers.Length; c++)
        {
            var controller = controllers[c];
            RocketControllerData.ComputeFromCores(
                controller.Cores.AsSpan(), 0f, 101325f, 1f,
                ref vacuum, ref seaLevel);
            controller.VacuumData = vacuum;
            controller.SeaLevelData = seaLevel;
        }

        foreach (var gimbal in tree.Modules.Get<GimbalController>())
            gimbal.RecomputeStaticData();

        // Marked only after every controller is recomputed, so the sequences are rebuilt from the
        // new data.
        tree.PerformanceSequences.SetDirty();
        craft.FlightComputer.ReadUpdatedVehicleConfiguration(craft);
    }

    /// Whether the part, or any piece of it, holds a rocket core or a gimbal.
    static bool HasEngine(Part part)
    {
        // A part whose pieces cannot be read counts as having no engine and is skipped.
        try
        {
            foreach (var piece in Pieces(part))
                if (!piece.Modules.Get<RocketCore>().IsEmpty || !piece.Modules.Get<Gimbal>().IsEmpty) return true;
        }
        catch { }
        return false;
    }

    static bool AnyLit(Part part)
    {
        try
        {
            if (!KsaWorld.TryCraftOf(part, out var craft)) return false;
            foreach (var engine in craft.Parts.Modules.Get<EngineController>())
                if (engine.IsActive && OnPart(engine, part)) return true;
        }
        catch { }
        return false;
    }

    /// <summary>
    /// Matches by full part, so a controller on any sub-part counts. A controller with no parent
    /// never matches.
    /// </summary>
    static bool OnPart(EngineController engine, Part part)
        => ReferenceEquals(((ModuleBase)engine).Parent?.FullPart, part.FullPart);

    /// The part's full part and its sub-parts.
    static IEnumerable<Part> Pieces(Part part)
    {
        var full = part.FullPart;
        yield return full;
        // Copied first, so the caller walks a fixed list.
        foreach (var piece in full.SubParts.ToArray()) yield return piece;
    }

    private sealed class Applied
    {
        /// <summary>
        /// Starts at full, so an engine that is still at full strength and keeps its gimbal queues
        /// nothing.
        /// </summary>
        public double Share = 1;
        public bool GimbalLost;
    }

    // Weak, so an entry goes with its part.
    static readonly ConditionalWeakTable<Part, Applied> _applied = new();

    /// What a nozzle was built with at full, whichever multiplier drives it: rewriting from the
    /// saved value keeps a nozzle repairable, where rewriting from what it holds now would only
    /// ever scale it further down.
    static readonly ConditionalWeakTable<RocketCore, StrongBox<float>> _fullPressure = new();

    static readonly ConditionalWeakTable<Gimbal, StrongBox<(float Pitch, float Yaw)>> _fullTravel = new();

    /// What each vehicle is owed until it is written, keyed by reference.
    static readonly Dictionary<Vehicle, List<(Part Part, double Health)>> _owed = new(ReferenceEqualityComparer.Instance);
}
