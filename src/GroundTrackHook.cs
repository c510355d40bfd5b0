using System;
using System.Reflection;
using Brutal.ImGuiApi;
using Brutal.Numerics;
using HarmonyLib;
using KSA;

namespace KSArmory;

// Marks on KSA's own ground-track map.
/// <summary>
/// Draws into KSA's ground-track map once the window has drawn its content.
/// </summary>
/// <remarks>
/// A prefix on the window's DrawContent reads the cursor position and content region, a postfix on
/// GenericImGuiViewport.CreateDraggableZoomableViewport records the map's crop, and a postfix on
/// DrawContent asks the drawer to add its marks.
/// </remarks>
internal static class GroundTrackHook
{
    private const string HarmonyId = "com.sydabex.ksarmory.groundtrack";
    private static Harmony? _harmony;
    private static Action<GroundTrackWindow, float2, float2, float2, float2>? _draw;
    private static bool _complained;
    private static float2 _at;
    private static float2 _size;
    private static bool _measured;
    private static GenericImGuiViewport? _cropOwner;   // the viewport whose crop we last applied
    private static float2 _cropMin;
    private static float2 _cropMax;
    private static bool _warnedCrop;
    private const int ConfirmUpTo = 8;
    private static int _confirmed;
    private static float _centreZoom = 1f;
    private static float2 _centreOn;
    private static bool _centreWanted;

    /// <summary>True once the map is hooked.</summary>
    public static bool Installed { get; private set; }

    /// <summary>Why the map is not hooked, for the designator's chooser to show; empty once it is.</summary>
    public static string Trouble { get; private set; } = "";

    /// <summary>Patches KSA's map-drawing method. <paramref name="draw"/> runs once per frame while the map is open.</summary>
    public static void Install(Action<GroundTrackWindow, float2, float2, float2, float2> draw)
    {
        _draw = draw;
        // The drawer is replaced even when already installed, so a second Install swaps what is
        // drawn without patching twice.
        if (Installed) return;
        try
        {
            // Only the overload taking an IViewport is hooked; if KSA renames or reshapes it, the
            // mod logs the reason, leaves Trouble set and draws nothing rather than failing at
            // load.
            var ksaMethod = AccessTools.Method(typeof(GroundTrackWindow), "DrawContent", new[] { typeof(IViewport) });
            if (ksaMethod == null)
            {
                Trouble = "KSA has no GroundTrackWindow.DrawContent(IViewport) to draw on";
                Log.Warn("no marks on the ground-track map: " + Trouble);
                return;
            }
            var crop = AccessTools.Method(typeof(GenericImGuiViewport), "CreateDraggableZoomableViewport");
            if (crop == null)
            {
                Trouble = "KSA has no GenericImGuiViewport.CreateDraggableZoomableViewport to read the map's crop from";
                Log.Warn("no marks on the ground-track map: " + Trouble);
                return;
            }
            var preInfo = typeof(GroundTrackHook).GetMethod(nameof(BeforeDrawContent), BindingFlags.Static | BindingFlags.NonPublic);
            var postInfo = typeof(GroundTrackHook).GetMethod(nameof(AfterDrawContent), BindingFlags.Static | BindingFlags.NonPublic);
            var cropPostInfo = typeof(GroundTrackHook).GetMethod(nameof(AfterCrop), BindingFlags.Static | BindingFlags.NonPublic);
            _harmony = new Harmony(HarmonyId);
            // The prefix measures before KSA moves the cursor and the postfix draws after it, so
            // both see the same layout position for one frame.
            _harmony.Patch(ksaMethod, prefix: new HarmonyMethod(preInfo), postfix: new HarmonyMethod(postInfo));
            _harmony.Patch(crop, postfix: new HarmonyMethod(cropPostInfo));
            Installed = true;
            Trouble = "";
            Log.Info("drawing on KSA's ground-track map, via GroundTrackWindow.DrawContent");
        }
        catch (Exception ex)
        {
            Trouble = ex.Message;
            Log.Warn($"could not hook the ground-track map; it draws without this mod's marks ({ex.Message})");
        }
    }

    /// <summary>Removes the patch. It normally lives as long as the session.</summary>
    public static void Remove()
    {
        // Clearing the drawer first means a frame still in flight finds nothing to call.
        _draw = null;
        try { _harmony?.UnpatchAll(HarmonyId); }
        catch (Exception ex) { Log.Warn($"could not remove the ground-track hook: {ex.Message}"); }
        _harmony = null;
        Installed = false;
        _measured = false;
        _cropOwner = null;
    }

    /// <summary>Reads the cursor position and content region before KSA lays the map out.</summary>
    private static void BeforeDrawContent()
    {
        try
        {
            _size = ImGui.GetContentRegionAvail();
            _at = ImGui.GetCursorScreenPos();
            // A zero or negative region, such as a collapsed window, counts as not measured, so no
            // marks are drawn that frame.
            _measured = _size.X > 0f && _size.Y > 0f;
        }
        catch { _measured = false; }
    }

    /// <summary>The map is on screen; adds the marks.</summary>
    private static void AfterDrawContent(GroundTrackWindow __instance)
    {
        if (!_measured) return;
        // Each measurement is used once, so a postfix without a matching prefix never draws with a
        // stale position.
        _measured = false;
        if (!__instance.IsShown) return;
        var draw = _draw;
        if (draw == null) return;
        // The crop postfix fires for every draggable viewport; marks are drawn only when the last
        // crop recorded belongs to this window's viewport.
        if (!ReferenceEquals(_cropOwner, __instance.Viewport)) return;   // the crop recorded is not this window's
        try { draw(__instance, _at, _size, _cropMin, _cropMax); }
        catch (Exception ex)
        {
            if (_complained) return;   // once; the loss is not worth flooding the log over
            _complained = true;
            Log.Error("drawing on the ground-track map failed; it draws without the marks from here", ex);
        }
    }

    /// <summary>
    /// Asks that the map be centred on a point, at a zoom, the next time KSA builds its crop - which is the
    /// next frame it is open.
    /// </summary>
    public static void CentreOn(double latitudeDeg, double longitudeDeg, double zoom)
    {
        _centreOn = MapViewport.ToUv(longitudeDeg, latitudeDeg);
        // The zoom is held between 1 and 5000, and the point is kept in map UV so the crop postfix
        // can use it without converting again.
        _centreZoom = (float)Math.Clamp(zoom, 1.0, 5000.0);
        _centreWanted = true;
    }

    /// <summary>
    /// KSA has computed the map's crop. Records it for the marks, checks it against MapViewport's answer,
    /// and applies a centring that was asked for.
    /// </summary>
    private static void AfterCrop(GenericImGuiViewport __instance, float2 imGuiArea, ref float2 viewportMin, ref float2 viewportMax)
    {
        _cropOwner = __instance;
        _cropMin = viewportMin;
        _cropMax = viewportMax;
        // The check only logs; the recorded crop is KSA's own whether or not MapViewport agrees.
        Check(__instance, imGuiArea, viewportMin, viewportMax);   // the marks use KSA's crop either way
        if (!_centreWanted) return;
        _centreWanted = false;
        // s is half the visible width in UV at this zoom. For example, at zoom 4, s is 0.125, and
        // a point at u 0.5 gives a pan of -(0.375) times the area width times 4, so the crop
        // starts at u 0.375 and the point sits at its middle.
        float s = 0.5f / _centreZoom;
        KsaWorld.SetMapView(__instance, _centreZoom,
            new float2(-(_centreOn.X - s) * imGuiArea.X * _centreZoom, -(_centreOn.Y - s) * imGuiArea.Y * _centreZoom));
    }

    private static float _lastConfirmed = float.NaN;

    private static void Check(GenericImGuiViewport __instance, float2 imGuiArea,
        float2 viewportMin, float2 viewportMax)
    {
        // After one mismatch is reported, the comparison stops for the session.
        if (_warnedCrop) return;
        MapViewport.FromPanZoom(imGuiArea, __instance.GetPan(), __instance.GetZoom(), out var min, out var max);
        if (MapViewport.Same(min, max, viewportMin, viewportMax))
        {
            // Up to ConfirmUpTo times, each the first at a zoom level not yet checked: enough to run the
            // comparison at the zoom levels the map gets used at, without a line a frame while it does.
            float z = __instance.GetZoom();
            // Zooms within 0.01 of the last one confirmed count as the same level.
            if (_confirmed >= ConfirmUpTo || Math.Abs(z - _lastConfirmed) < 0.01f) return;
            _confirmed++;
            _lastConfirmed = z;
            Log.Debug($"ground-track map: the crop matches MapViewport at zoom {z:F2} " +
                $"({viewportMin}..{viewportMax})");
            return;
        }
        _warnedCrop = true;
        Log.Warn($"the ground-track map's crop no longer matches MapViewport: KSA says {viewportMin}..{viewportMax}, " +
            $"this mod works out {min}..{max}. The marks use KSA's, so they stay right; MapViewport's fallback does not.");
    }

    /// <summary>
    /// Calls the patched methods with their real shapes. It is never called - it is here to be compiled,
    /// so any drift from the real methods is a build error rather than a silent pass.
    /// </summary>
    private static void PinTheSignature(GroundTrackWindow window, IViewport viewport, GenericImGuiViewport crop, float2 area)
    {
        // The calls put the exact signatures Harmony patches into compiled code.
        window.DrawContent(viewport);
        float2 viewportMin = default, viewportMax = default;
        crop.CreateDraggableZoomableViewport(area, ref viewportMin, ref viewportMax);
    }
}
