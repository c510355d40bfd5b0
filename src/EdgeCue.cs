using System;

namespace KSArmory;

// Where an off-screen point's direction meets the rim of the screen's safe margins, so the
// arrow points at it. Y is flipped (up on screen is negative dy).
public static class EdgeCue
{
    public static bool TryOffset(double right, double up, double width, double height, double margin,
        out double dx, out double dy)
    {
        dx = 0d;
        dy = 0d;
        if (!double.IsFinite(right) || !double.IsFinite(up)) return false;

        // A point dead on centre has no direction for the arrow to follow.
        if (Math.Abs(right) < 1e-9 && Math.Abs(up) < 1e-9) return false;

        double length = Math.Sqrt(right * right + up * up);
        double ux = right / length;
        double uy = -up / length;

        double maxX = width * 0.5 - margin;
        double maxY = height * 0.5 - margin;
        // Stretch the unit direction until it first reaches a side. For 1920x1080 with margin 40
        // the limits are 920 and 500, so a 45° direction stops at (500, -500).
        double t = Math.Min(Math.Abs(ux) > 1e-9 ? maxX / Math.Abs(ux) : double.MaxValue,
            Math.Abs(uy) > 1e-9 ? maxY / Math.Abs(uy) : double.MaxValue);

        dx = ux * t;
        dy = uy * t;
        return true;
    }
}
