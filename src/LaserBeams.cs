/*
 * Gathers the laser beams fired by optical heads during a frame and hands them out later in
 * ego-relative coordinates. BeginFrame empties the list and restarts a timer, Collect is called
 * for each optical head, and TryAt reads a beam back by index. Count and Painting go stale half a
 * second after the last BeginFrame or MarkPainted, so a stalled frame loop reads as no beams.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Brutal.Numerics;
using KSA;

namespace KSArmory;

internal static class LaserBeams
{
    private const double StaleSeconds = 0.5;

    public static int Count
    {
        get
        {
            // Reports zero once more than half a second has passed since BeginFrame, even though
            // the list still holds entries.
            return _sinceCollected.Elapsed.TotalSeconds > StaleSeconds ? 0 : _beams.Count;
        }
    }

    public static bool Painting
    {
        get
        {
            // False until MarkPainted has been called once, and again after half a second without
            // another call.
            return _sincePainted.IsRunning && _sincePainted.Elapsed.TotalSeconds < StaleSeconds;
        }
    }

    public static void BeginFrame()
    {
        _beams.Clear();
        _sinceCollected.Restart();
    }

    public static void Collect(OpticalHead head)
    {
        if (!head.BeamOn)
        {
            return;
        }

        Vehicle? craft = head.Platform;
        if (craft == null || !KsaWorld.IsAlive(craft))
        {
            return;
        }

        Celestial? body = KsaWorld.ParentBody(craft);
        // Unit direction from the parent body's centre to the beam end; zero when there is no
        // parent body or the result is not finite.
        double3 up = body != null ? Vec.Unit(head.BeamToEcl - body.GetPositionEcl()) : Vec.Zero;
        // Endpoints are stored relative to the platform so TryAt can re-anchor them to the craft's
        // position when read. A beam is open-ended only when it has no spot and is not in cloud.
        _beams.Add(new Firing(
            craft,
            head.BeamFromEcl - head.PlatformEcl,
            head.BeamToEcl - head.PlatformEcl,
            Air(KsaWorld.AirDensityRatioAt(craft, head.BeamFromEcl)),
            Air(KsaWorld.AirDensityRatioAt(craft, head.BeamToEcl)),
            head.Burning != null,
            !head.Spot.HasValue && !head.InCloud,
            head.InCloud,
            Vec.IsFinite(up) ? up : Vec.Zero));
    }

    private static double Air(double ratio)
    {
        // Non-finite densities become 0 and negatives clamp to 0, so -0.2 gives 0 while 0.7 stays
        // 0.7.
        return double.IsFinite(ratio) ? Math.Max(ratio, 0) : 0;
    }

    public static void MarkPainted()
    {
        _sincePainted.Restart();
    }

    public static bool TryAt(
        int index,
        out double3 fromEgo,
        out double3 toEgo,
        out double airAtStart,
        out double airAtEnd,
        out bool burning,
        out bool openEnded,
        out bool inCloud,
        out double3 up)
    {
        // Every out value is zeroed first so it is defined on a false return; index must lie
        // within the list filled since BeginFrame.
        fromEgo = Vec.Zero;
        toEgo = Vec.Zero;
        airAtStart = 0;
        airAtEnd = 0;
        burning = false;
        openEnded = false;
        inCloud = false;
        up = Vec.Zero;

        Firing firing = _beams[index];
        double3 ego;
        if (!KsaWorld.TryVehicleEgo(firing.Craft, out ego))
        {
            return false;
        }

        fromEgo = ego + firing.From;
        toEgo = ego + firing.To;
        airAtStart = firing.AirAtStart;
        airAtEnd = firing.AirAtEnd;
        burning = firing.Burning;
        openEnded = firing.OpenEnded;
        inCloud = firing.InCloud;
        up = firing.Up;
        // The fields are copied even when an endpoint is not finite, but the result is then false.
        return Vec.IsFinite(fromEgo) && Vec.IsFinite(toEgo);
    }

    private static readonly List<Firing> _beams = new();
    private static readonly Stopwatch _sinceCollected = new();
    private static readonly Stopwatch _sincePainted = new();

    private readonly record struct Firing(
        Vehicle Craft,
        double3 From,
        double3 To,
        double AirAtStart,
        double AirAtEnd,
        bool Burning,
        bool OpenEnded,
        bool InCloud,
        double3 Up);
}
