using Brutal.Numerics;

namespace KSArmory;

/// Where the eye looks in a map, and where the cursor is on it.
internal static class MapViewport
{
    /// Half of one map width, in map units. An east-west step between two points that is
    /// longer than this crosses the date line.
    private const float SeamShare = 0.5f;

    /// The window on the map's <c>[0, 1]</c> units, from a pan and a zoom. With
    /// <c>pan = −area·zoom·min</c>: <c>min = −pan / (area·zoom)</c>, <c>max = (area − pan) / (area·zoom)</c>.
    public static void FromPanZoom(float2 area, float2 pan, float zoom, out float2 min, out float2 max)
    {
        // Degenerate input shows the whole map instead of dividing by zero.
        if (!(zoom > 0.0f) || !(area.X > 0.0f) || !(area.Y > 0.0f))
        {
            min = float2.Zero;
            max = float2.One;
            return;
        }
        float2 scaled = area * zoom;
        min = float2.Clamp(-pan / scaled, float2.Zero, float2.One);
        max = float2.Clamp((area - pan) / scaled, float2.Zero, float2.One);
    }

    /// Longitude (degrees, <c>±180</c>) and latitude (degrees) a cylindrical map's
    /// <c>[0, 1]</c> unit places at. <c>u</c> is eastings wrapped onto <c>[0, 1)</c>.
    public static float2 ToUv(double longitudeDeg, double latitudeDeg)
    {
        // Double modulo keeps negatives in range: −190 maps to 170, and 540 maps to 180 − 360 =
        // −180.
        double lon = (((longitudeDeg + 180.0) % 360.0) + 360.0) % 360.0 - 180.0;
        double lat = latitudeDeg < -90.0 ? -90.0 : latitudeDeg > 90.0 ? 90.0 : latitudeDeg;
        // v runs from 0 at the north pole to 1 at the south pole, matching screen rows that grow
        // downward.
        return new float2((float)((lon + 180.0) / 360.0), (float)((90.0 - lat) / 180.0));
    }

    /// Whether two windows show the same place and zoom, to within float noise.
    public static bool Same(float2 aMin, float2 aMax, float2 bMin, float2 bMax) =>
        System.Math.Abs(aMin.X - bMin.X) < 1e-4f && System.Math.Abs(aMin.Y - bMin.Y) < 1e-4f &&
        System.Math.Abs(aMax.X - bMax.X) < 1e-4f && System.Math.Abs(aMax.Y - bMax.Y) < 1e-4f;

    /// Where the cursor is on the map, as longitude and latitude in degrees, from its pixel in a
    /// cylindrical projection that fills <paramref name="size"/> at <paramref name="at"/> and shows
    /// the window from <paramref name="min"/> to <paramref name="max"/>.
    /// False when <paramref name="point"/> is outside the picture.
    public static bool TryPlace(
        float2 at, float2 size, float2 min, float2 max, float2 point,
        out double longitudeDeg, out double latitudeDeg)
    {
        longitudeDeg = 0.0;
        latitudeDeg = 0.0;
        if (!(size.X > 0.0f) || !(size.Y > 0.0f) || point.X < at.X || point.Y < at.Y ||
            point.X > at.X + size.X || point.Y > at.Y + size.Y)
        {
            return false;
        }
        // Pixels are widened to double before subtracting so large screen offsets keep precision.
        double fx = ((double)point.X - at.X) / size.X;
        double fy = ((double)point.Y - at.Y) / size.Y;
        double u = min.X + ((double)max.X - min.X) * fx;
        double v = min.Y + ((double)max.Y - min.Y) * fy;
        longitudeDeg = u * 360.0 - 180.0;
        latitudeDeg = 90.0 - v * 180.0;
        return true;
    }

    /// Whether the next point in drawing order joins this one directly. Two points are taken as
    /// one edge only when their east-west gap is no wider than half the map; a wider gap crosses
    /// the date line.
    public static bool Joins(float wasU, float u) => System.Math.Abs(u - wasU) <= SeamShare;

    /// The largest picture of height-to-width ratio <paramref name="aspect"/> that fits in
    /// <paramref name="room"/>, but no narrower than <paramref name="least"/>.
    /// <paramref name="inset"/> is the horizontal margin on each side that centres it.
    public static float2 Fit(float2 room, float aspect, float least, out float inset)
    {
        inset = 0.0f;
        if (!(aspect > 0.0f))
        {
            return new float2(least, least);
        }
        // Room is first raised to least, so a tiny window still gets a usable picture. The later
        // clamp then may overflow the height.
        float width = System.Math.Max(least, room.X);
        float height = System.Math.Max(least, room.Y);
        float shown = System.Math.Min(width, height / aspect);
        shown = System.Math.Max(least, shown);
        // Inset is never negative; a picture wider than room starts at the left edge.
        inset = System.Math.Max(0.0f, (room.X - shown) * 0.5f);
        return new float2(shown, shown * aspect);
    }

    /// Whether the point at <paramref name="uv"/> falls inside a window on the map.
    public static bool Shows(float2 uv, float2 min, float2 max) =>
        uv.X >= min.X && uv.X <= max.X && uv.Y >= min.Y && uv.Y <= max.Y;
}
