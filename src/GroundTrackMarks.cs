using System;
using Brutal.ImGuiApi;
using Brutal.Numerics;
using KSA;

namespace KSArmory;

// The marks this mod draws on KSA's own ground-track map: the chosen targets, a reach region, and the
// calibration crosses. Cheap per frame, and a nil when there is nothing to show.
/// <summary>
/// Draws this mod's marks onto a map KSA is drawing - the chosen targets, their effect rings, the craft and
/// the reach region - so the map shows where the computer is aimed under its own grid and axes. The
/// projection is KSA's (GroundTrackWindow.ProjectOnImage).
/// </summary>
internal static class GroundTrackMarks
{
    private static readonly ImColor8 Lead = new ImColor8(255, 170, 60, 255);
    private static readonly ImColor8 Other = new ImColor8(255, 170, 60, 170);
    private static readonly ImColor8 Count = new ImColor8(255, 200, 130, 200);
    private static readonly ImColor8 Reach = new ImColor8(90, 190, 255, 150);
    private static readonly ImColor8 Craft = new ImColor8(120, 255, 170, 230);
    private static readonly ImColor8 Ceiling = new ImColor8(120, 255, 170, 90);
    private static readonly ImColor8 Fireball = new ImColor8(255, 240, 180, 210);
    private static readonly ImColor8 Lethal = new ImColor8(255, 90, 60, 200);
    private static readonly ImColor8 Damage = new ImColor8(255, 170, 60, 110);
    private static readonly ImColor8 Calibration = new ImColor8(80, 230, 255, 220);
    private static readonly ImColor8 Label = new ImColor8(80, 230, 255, 160);

    // The calibration points: 45N, the equator and 45S, each at 90W, 0 and 90E.
    private static readonly double[] Latitudes = { 45, 0, -45 };
    private static readonly double[] Longitudes = { -90, 0, 90 };

    private const float MarkPx = 5f;       // half the target's size

    private const float CrossArmPx = 5f;   // half the calibration cross's size

    private const float CraftPx = 5f;      // the craft's triangle's size

    private const int ReachPoints = 96;    // the reach region's outline

    private const int RingPoints = 48;     // an effect ring's outline

    private const float RingLeastPx = 6f;  // a ring smaller than this on screen is not drawn

    private const float GrabPx = 11f;      // how near a click must be to one

    // The spot the lead target's mark was last drawn at, for the designator's diagnostics.
    private static float2 _leadAt;
    private static int _drawn = -1;   // how many targets were on the crop last time, so a frame's line is only ever a change
    private static string _said = "";

    /// <summary>Draws the marks into the draw area just filled; the clip is set and restored here.</summary>
    /// <remarks>
    /// <paramref name="calibration"/> draws the calibration points, so a map's placement can be checked
    /// against them - those are drawn with or without a computer.
    /// </remarks>
    public static void Draw(IcbmComputer? computer, float2 at, float2 size, float2 min, float2 max,
        bool calibration)
    {
        // The clip rect keeps rings and labels near the edges from spilling outside the map area.
        var draw = ImGui.GetWindowDrawList();
        float2 end = at + size;
        draw.PushClipRect(at, end, true);
        try
        {
            if (calibration) DrawCalibration(draw, at, size, min, max);
            // Calibration crosses are drawn before this return, so they appear even with no
            // computer.
            if (computer == null) return;   // the Calibration grid, when this window was opened from there
            DrawReach(draw, computer, at, size, min, max);
            DrawEffects(draw, computer, at, size, min, max);
            DrawTargets(draw, computer, at, size, min, max);
            DrawCraft(draw, computer, at, size, min, max);
            // The designator runs last, after every mark has been placed for this frame.
            GroundTrackDesignator.Update(computer, at, size, min, max);
        }
        finally { draw.PopClipRect(); }
    }

    /// <summary>
    /// The index of the chosen target whose mark is nearest the cursor and within reach of it, or -1.
    /// </summary>
    public static int Nearest(IcbmComputer computer, float2 at, float2 size, float2 min, float2 max,
        float2 point)
    {
        var targets = computer.Targets;
        int best = -1;
        // The search starts at the grab radius squared, so a target farther than 11 px never wins.
        // On a tie the later index wins because the comparison is <=.
        float bestD = GrabPx * GrabPx;
        for (int i = 0; i < targets.Count; i++)
        {
            var site = targets[i].Site;
            if (!site.IsSet) continue;
            // The visibility test uses UV, so off-crop targets cannot be grabbed through a
            // projection that lands outside the area.
            if (!MapViewport.Shows(MapViewport.ToUv(site.LongitudeDeg, site.LatitudeDeg), min, max)) continue;
            var p = GroundTrackWindow.ProjectOnImage(at, size, site.LongitudeDeg, site.LatitudeDeg, min, max);
            float dx = point.X - p.X, dy = point.Y - p.Y;
            float d = dx * dx + dy * dy;
            if (d <= bestD) { bestD = d; best = i; }
        }
        return best;
    }

    /// <summary>
    /// Each chosen target's rings: the blast (damage), the lethal, and the fireball radius around its
    /// point. Only where a ring is at least RingLeastPx high on screen, and only for targets with
    /// warheads assigned.
    /// </summary>
    private static void DrawEffects(ImDrawListPtr draw, IcbmComputer computer, float2 at, float2 size, float2 min, float2 max)
    {
        var munition = computer.Munition;
        if (munition == null) return;
        var body = computer.Parent;
        if (body == null) return;
        double charge = munition.ChargeKg;
        // Writing it as !(charge > 0) also rejects NaN.
        if (!(charge > 0)) return;

        double pixelsPerDegree = PixelsPerDegree(size, min, max);
        var targets = computer.Targets;
        for (int i = 0; i < targets.Count; i++)
        {
            var site = targets[i].Site;
            if (!site.IsSet) continue;
            // Targets with no warheads assigned get a diamond but no rings.
            if (targets[i].Warheads <= 0) continue;
            if (!MapViewport.Shows(MapViewport.ToUv(site.LongitudeDeg, site.LatitudeDeg), min, max)) continue;
            // Blast first, then lethal, then the fireball on top.
            Ring(draw, body, site, Warhead.BlastRadius(charge), pixelsPerDegree, Damage, at, size, min, max);
            Ring(draw, body, site, Warhead.LethalRadius(charge), pixelsPerDegree, Lethal, at, size, min, max);
            Ring(draw, body, site, Warhead.FireballRadius(charge), pixelsPerDegree, Fireball, at, size, min, max);
        }
    }

    /// <summary>The screen pixels per degree of latitude on the current crop.</summary>
    private static double PixelsPerDegree(float2 size, float2 min, float2 max)
        => size.Y / (Math.Max(1e-6, max.Y - min.Y) * 180.0);

    private static void Ring(ImDrawListPtr draw, Celestial body, AimSite site, double metres, double pixelsPerDegree,
        ImColor8 colour, float2 at, float2 size, float2 min, float2 max)
    {
        if (!(metres > 0)) return;
        // Rings too small to read are skipped before any points are computed.
        if (GroundCircle.HeightDeg(metres, body.MeanRadius) * pixelsPerDegree < RingLeastPx) return;
        float2 previous = default;
        float previousGx = 0f;
        bool first = false;
        // The loop runs RingPoints+1 times, so the last point lands back on the first and closes
        // the ring.
        for (int k = 0; k <= RingPoints; k++)
        {
            GroundCircle.At(site.LatitudeDeg, site.LongitudeDeg, metres, body.MeanRadius,
                2.0 * Math.PI * k / RingPoints, out double latDeg, out double lonDeg);
            float gx = MapViewport.ToUv(lonDeg, latDeg).X;
            float2 p = GroundTrackWindow.ProjectOnImage(at, size, lonDeg, latDeg, min, max);
            // Segments that jump across the map's left-right seam are dropped, so no line spans
            // the whole picture.
            if (first && MapViewport.Joins(previousGx, gx))
                draw.AddLine(previous, p, colour, 1.2f);
            previous = p;
            previousGx = gx;
            first = true;
        }
    }

    // The craft's own position, drawn as a filled triangle and named.
    private static void DrawCraft(ImDrawListPtr draw, IcbmComputer computer, float2 at, float2 size, float2 min, float2 max)
    {
        if (!KsaWorld.IsAlive(computer.Craft)) return;
        if (!KsaWorld.TryLatitudeLongitude(KsaWorld.PositionEcl(computer.Craft),
            out _, out double la, out double lo)) return;
        // If the craft is off the crop, its ceiling ring is skipped too, even when part of the
        // ring would show.
        if (!MapViewport.Shows(MapViewport.ToUv(lo, la), min, max)) return;
        // Its own booster's ceiling, so the limit of its guidance is on the map too.
        if (computer.BoosterCeilingMetres > 0 && computer.Parent is { } heavenly)
            Ring(draw, heavenly, new AimSite(heavenly.Id, la, lo, ""), computer.BoosterCeilingMetres,
                PixelsPerDegree(size, min, max), Ceiling, at, size, min, max);
        var p = GroundTrackWindow.ProjectOnImage(at, size, lo, la, min, max);
        draw.AddTriangleFilled(new float2(p.X, p.Y - CraftPx), new float2(p.X - CraftPx, p.Y + CraftPx),
            new float2(p.X + CraftPx, p.Y + CraftPx), Craft);
        draw.AddText(new float2(p.X + CraftPx + 3f, p.Y - 6f), Craft, KsaWorld.DisplayName(computer.Craft));
    }

    /// <summary>A diamond marker per chosen target, the current/lead one filled bright.</summary>
    private static void DrawTargets(ImDrawListPtr draw, IcbmComputer computer, float2 at, float2 size, float2 min, float2 max)
    {
        var targets = computer.Targets;
        int frames = 0;
        for (int i = 0; i < targets.Count; i++)
        {
            var site = targets[i].Site;
            if (!site.IsSet) continue;
            if (!MapViewport.Shows(MapViewport.ToUv(site.LongitudeDeg, site.LatitudeDeg), min, max)) continue;
            bool lead = i == computer.LeadTarget;
            var p = GroundTrackWindow.ProjectOnImage(at, size, site.LongitudeDeg, site.LatitudeDeg, min, max);
            DrawDiamond(draw, p, lead ? Lead : Other, filled: lead);
            // Its warhead count, beside the mark.
            draw.AddText(new float2(p.X + MarkPx + 3f, p.Y - 6f), lead ? Lead : Count,
                targets[i].Warheads.ToString());
            if (lead) _leadAt = p;
            frames++;
        }
        // The log line depends only on the count; a change in the lead or in positions alone does
        // not trigger one.
        if (frames == _drawn) return;   // a line only when something changed - a selection moved or one fell off the map
        _drawn = frames;
        Log.Debug($"ground-track map: {frames} of {targets.Count} target(s) on the crop" +
            (frames > 0 ? $", lead at {_leadAt.X:F0},{_leadAt.Y:F0} px" : ""));
    }

    /// <summary>
    /// The current reach region as a closed outline - see ReachDisplay for the shape.
    /// </summary>
    private static void DrawReach(ImDrawListPtr draw, IcbmComputer computer, float2 at, float2 size, float2 min, float2 max)
    {
        var display = computer.Reach;
        if (!display.HasRegion) { SayReach("no region"); return; }
        var centre = computer.ReachCentreEcl();
        if (centre is not { } centreEcl) { SayReach("no centre"); return; }
        if (!computer.TryReachAxesEcl(out var along, out var across))
        { SayReach("no axes"); return; }
        // It does not matter where along the outline the wrap-around line is drawn, because a line between
        // successive points that are a long way apart in the map's coordinates is skipped rather than drawn
        // across the whole picture - see MapViewport.Joins.
        float2 previous = default;
        float previousGx = 0f;
        bool havePrevious = false;
        int drawn = 0;
        for (int i = 0; i <= ReachPoints; i++)
        {
            double angle = 2.0 * Math.PI * i / ReachPoints;
            // The rim is an ellipse in ecliptic space built from the two semi-axis vectors, and it
            // is converted to latitude and longitude point by point.
            var rim = centreEcl + along * Math.Cos(angle) + across * Math.Sin(angle);
            if (!KsaWorld.TryLatitudeLongitude(rim, out _, out double lat, out double lon))
            {
                // A point with no latitude and longitude is left as a break in the line.
                havePrevious = false;
                continue;
            }
            float gx = MapViewport.ToUv(lon, lat).X;
            var p = GroundTrackWindow.ProjectOnImage(at, size, lon, lat, min, max);
            if (havePrevious && MapViewport.Joins(previousGx, gx))
                draw.AddLine(previous, p, Reach, 1.5f);
            previous = p;
            previousGx = gx;
            havePrevious = true;
            drawn++;
        }
        string offset = "";
        // This indexes LeadTarget directly, relying on it being within range whenever the target
        // list is non-empty.
        if (computer.Targets.Count > 0 && computer.SiteEcl(computer.Targets[computer.LeadTarget].Site) is { } lead)
            offset = $", centre {Vec.Len(centreEcl - lead) / 1000.0:F2} km from the lead";
        SayReach($"{drawn} point(s), semi-axes {Vec.Len(along) / 1000.0:F1} x {Vec.Len(across) / 1000.0:F1} km{offset}");
    }

    /// <summary>The reach's state, once when it changes - because it needs to be in a report, not a line a frame.</summary>
    private static void SayReach(string what)
    {
        // Messages are compared by their text, so a change in the point count or semi-axes also
        // produces a line.
        if (what == _said) return;
        _said = what;
        Log.Debug("ground-track map: reach " + what);
    }

    private static void DrawDiamond(ImDrawListPtr draw, float2 at, ImColor8 colour, bool filled)
    {
        var top = new float2(at.X, at.Y - MarkPx);
        var right = new float2(at.X + MarkPx, at.Y);
        var bottom = new float2(at.X, at.Y + MarkPx);
        var left = new float2(at.X - MarkPx, at.Y);
        if (filled)
        {
            // Two triangles that share the vertical diagonal fill the diamond.
            draw.AddTriangleFilled(top, right, bottom, colour);
            draw.AddTriangleFilled(top, left, bottom, colour);
        }
        else
        {
            draw.AddLine(top, right, colour, 1.5f);
            draw.AddLine(right, bottom, colour, 1.5f);
            draw.AddLine(bottom, left, colour, 1.5f);
            draw.AddLine(left, top, colour, 1.5f);
        }
    }

    /// <summary>The calibration points - a cross, and the lat,lon beside it.</summary>
    private static void DrawCalibration(ImDrawListPtr draw, float2 at, float2 size, float2 min, float2 max)
    {
        for (int i = 0; i < Latitudes.Length; i++)
            for (int j = 0; j < Longitudes.Length; j++)
            {
                double la = Latitudes[i], lo = Longitudes[j];
                // Only crosses inside the crop are drawn, so a zoomed map may show none.
                if (!MapViewport.Shows(MapViewport.ToUv(lo, la), min, max)) continue;
                var p = GroundTrackWindow.ProjectOnImage(at, size, lo, la, min, max);
                draw.AddLine(new float2(p.X - CrossArmPx, p.Y), new float2(p.X + CrossArmPx, p.Y), Calibration, 1.5f);
                draw.AddLine(new float2(p.X, p.Y - CrossArmPx), new float2(p.X, p.Y + CrossArmPx), Calibration, 1.5f);
                draw.AddText(new float2(p.X + 7f, p.Y - 6f), Label, $"{la:F0},{lo:F0}");
            }
    }
}
