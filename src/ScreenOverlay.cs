/*
 * Covers the main viewport with a borderless, transparent ImGui window that ignores input, so
 * callers can draw over the whole screen; Begin re-pins its position and size before opening it.
 */
namespace KSArmory;

internal static class ScreenOverlay
{
    /// <summary>
    /// NoInputs lets clicks pass through to what lies beneath.
    /// </summary>
    const Brutal.ImGuiApi.ImGuiWindowFlags Flags =
          Brutal.ImGuiApi.ImGuiWindowFlags.NoDecoration
        | Brutal.ImGuiApi.ImGuiWindowFlags.NoBackground
        | Brutal.ImGuiApi.ImGuiWindowFlags.NoSavedSettings
        | Brutal.ImGuiApi.ImGuiWindowFlags.NoInputs
        | Brutal.ImGuiApi.ImGuiWindowFlags.NoFocusOnAppearing
        | Brutal.ImGuiApi.ImGuiWindowFlags.NoBringToFrontOnFocus;

    public static bool Begin(string id) => Begin(id, out _);

    public static bool Begin(string id, out Brutal.ImGuiApi.ImGuiViewportPtr main)
    {
        main = Brutal.ImGuiApi.ImGui.GetMainViewport();
        // ImGuiCond.Always reapplies each frame, tracking viewport moves and resizes.
        Brutal.ImGuiApi.ImGui.SetNextWindowPos(main.Pos,
            Brutal.ImGuiApi.ImGuiCond.Always, default(Brutal.Numerics.float2?));
        Brutal.ImGuiApi.ImGui.SetNextWindowSize(main.Size, Brutal.ImGuiApi.ImGuiCond.Always);
        Brutal.ImGuiApi.ImGui.SetNextWindowBgAlpha(0f);
        return Brutal.ImGuiApi.ImGui.Begin(id, Flags);
    }
}
