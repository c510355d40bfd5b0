using System;
using Brutal.ImGuiApi;
using Brutal.Numerics;
using KSA;

namespace KSArmory;

/// <summary>
/// The map stops being a report and starts being how the set is built. A click on a target's mark gives
/// it one more warhead (shift-click takes one back), a click on empty ground adds or designates a target,
/// and a right-click on a mark removes it. A press that moves before release does nothing, so the dragging
/// that pans the globe never changes the set.
///
/// The cursor arrives as the plate's own pixel from GroundTrackPlate, and the projection below is the one
/// that drew it - there is no second projection to disagree with.
/// </summary>
internal static class GroundTrackDesignator
{
    /// <summary>Movement past this many pixels is a drag, not a click.</summary>
    private const float SlopPx = 4f;

    private static readonly ImColor8 Refused = new(185, 185, 195, 235);
    private static readonly ImColor8 Takes   = new(255, 170,  60, 235);

    private static float2 _pressed;
    private static bool   _pressing;

    public static void Update(IcbmComputer computer, float2 at, float2 size, float2 min, float2 max)
    {
        var mouse   = ImGui.GetMousePos();
        var onPlate = MapViewport.TryPlace(at, size, min, max, mouse, out var lon, out var lat);
        // -1 means no mark is under the cursor, and it is always -1 off the plate.
        var mark    = onPlate ? GroundTrackMarks.Nearest(computer, at, size, min, max, mouse) : -1;

        if (onPlate)
            Say(computer, mouse, lon, lat, mark);

        if (ImGui.IsMouseClicked(ImGuiMouseButton.Left))
        {
            // A press that starts off the plate can never become a click, even if it is released
            // on the plate.
            _pressing = onPlate;
            _pressed  = mouse;
        }

        // A right-click on a mark removes that target.
        if (onPlate && mark >= 0 && ImGui.IsMouseReleased(ImGuiMouseButton.Right))
        {
            Drop(computer, mark);
            return;
        }

        if (!ImGui.IsMouseReleased(ImGuiMouseButton.Left))
            return;

        // The release must also be on the plate and within SlopPx of the press on each axis
        // separately, so the allowed area is a square and not a circle.
        var click = _pressing && onPlate
            && Math.Abs(mouse.X - _pressed.X) <= SlopPx
            && Math.Abs(mouse.Y - _pressed.Y) <= SlopPx;
        _pressing = false;
        if (!click)
            return;

        if (mark >= 0)
        {
            // Shift takes a warhead back and a plain click adds one.
            Weigh(computer, mark, ImGui.GetIO().KeyShift ? -1 : 1);
            return;
        }

        Take(computer, lon, lat);
    }

    /// <summary>
    /// Right-click removes a target where the computer allows it. The lead is the one that stays while
    /// others remain; when it is the only target left, the set is cleared instead.
    /// </summary>
    private static void Drop(IcbmComputer computer, int index)
    {
        if (computer.MayRemoveTarget(index))
        {
            computer.RemoveTarget(index);
            Log.Debug($"ground-track map: target {index + 1} removed, {computer.Targets.Count} left");
            return;
        }

        if (computer.Targets.Count == 1)
        {
            // One target is the lead on its own: clear the set rather than leave a right-click that
            // visibly accomplished nothing.
            computer.Designate(AimSite.None);
            Log.Debug("ground-track map: the last target was the lead, so the set is cleared");
            return;
        }

        Log.Debug($"ground-track map: target {index + 1} is the lead and stays; "
                + "clear the set to start over");
    }

    /// <summary>
    /// A click moves a mark's warheads one at a time. Taking one from a mark that has none removes the
    /// mark, unless it is the lead. The refusals log rather than answering on the plate.
    /// </summary>
    private static void Weigh(IcbmComputer computer, int index, int delta)
    {
        // An index past the end reads as holding no warheads.
        var held = index < computer.Targets.Count ? computer.Targets[index].Warheads : 0;
        // Only a take-back from an empty mark removes it. An add, or a take-back from a mark that
        // still holds warheads, goes to ShiftTargetWarheads.
        if (delta < 0 && held == 0)
        {
            if (!computer.MayRemoveTarget(index))
            {
                Log.Debug($"ground-track map: target {index + 1} is the lead and stays");
                return;
            }
            computer.RemoveTarget(index);
            Log.Debug($"ground-track map: target {index + 1} removed, {computer.Targets.Count} left");
            return;
        }

        if (!computer.ShiftTargetWarheads(index, delta))
        {
            Log.Debug($"ground-track map: {delta:+0;-0} on target {index + 1} refused, "
                    + $"{computer.Targets.Count} target(s) over {computer.WarheadsAboard}");
            return;
        }
        Log.Debug($"ground-track map: target {index + 1} now has {computer.Targets[index].Warheads} warhead(s)");
    }

    private static void Take(IcbmComputer computer, double lon, double lat)
    {
        if (computer.Parent is not Celestial body)
            return;

        var site = new AimSite(body.Id, lat, lon, "");
        if (!site.IsSet)
            return;

        var verdict = Verdict(computer, site);
        if (!ReachDisplay.Takes(verdict))
        {
            Log.Debug($"ground-track map: click on {site.Coordinates} refused, {verdict}");
            return;
        }
        // Adds appends a new target. Any other accepted verdict designates the site instead.
        if (verdict == ReachVerdict.Adds)
        {
            if (!computer.AddTarget(site))
            {
                Log.Debug($"ground-track map: click on {site.Coordinates} not added");
                return;
            }
            // A target added by a click starts with one warhead. The result of the shift is not
            // checked.
            computer.ShiftTargetWarheads(computer.Targets.Count - 1, 1);
            Log.Debug($"ground-track map: click on {site.Coordinates} added, {computer.Targets.Count} target(s)");
            return;
        }
        computer.Designate(site);
        Log.Debug($"ground-track map: click designated {site.Coordinates}");
    }

    /// <summary>
    /// What a click on this ground would do and whether the computer's reach allows it. Offsets that
    /// cannot be worked out go in as NaN.
    /// </summary>
    private static ReachVerdict Verdict(IcbmComputer computer, AimSite site)
    {
        var kind = TargetEdit.ClickDoes(computer.Targets.Count, computer.Program.Phase, computer.Reach.HasRegion);
        // NaN offsets are still passed to Verdict, so the reach check decides what unknown offsets
        // mean.
        if (!computer.TryReachOffsets(site, out var alongKm, out var acrossKm))
        {
            alongKm  = double.NaN;
            acrossKm = double.NaN;
        }
        return computer.Reach.Verdict(kind, true, alongKm, acrossKm);
    }

    private static void Say(IcbmComputer computer, float2 mouse, double lon, double lat, int mark)
    {
        var draw = ImGui.GetWindowDrawList();
        // The hint sits 14 px right of and 6 px below the cursor, and any second line goes 14 px
        // below that.
        var at   = new float2(mouse.X + 14f, mouse.Y + 6f);

        // The upper bound guards against a mark index from GroundTrackMarks that is past the end
        // of Targets.
        if (mark >= 0 && mark < computer.Targets.Count)
        {
            // The line names what a click does for this point rather than restating its place.
            var warheads = computer.Targets[mark].Warheads;
            var key      = ImGui.GetIO().KeyShift;
            // With shift held, an empty mark offers removal, because a shift-click on it removes
            // the target unless it is the lead.
            var was      = key
                ? (warheads == 0 ? "right-click to remove" : $"take one back ({warheads - 1})")
                : $"one more here ({warheads + 1})   right-click removes";
            draw.AddText(ref at, Takes, was);

            // The point's own place under the line that names it.
            var under = new float2(at.X, at.Y + 14f);
            draw.AddText(ref under, Refused, computer.Targets[mark].Site.Coordinates);
            return;
        }

        if (computer.Parent is not Celestial body)
            return;

        var site = new AimSite(body.Id, lat, lon, "");
        if (!site.IsSet)
            return;

        var verdict = Verdict(computer, site);
        var says    = ReachDisplay.CursorSays(verdict, computer.Targets.Count);
        draw.AddText(ref at, ReachDisplay.Takes(verdict) ? Takes : Refused,
                     says.Length > 0 ? says : site.Coordinates);

        // When the line says something, the coordinates go beneath it.
        if (says.Length > 0)
        {
            var under = new float2(at.X, at.Y + 14f);
            draw.AddText(ref under, Refused, site.Coordinates);
        }
    }
}
