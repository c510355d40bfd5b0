using Brutal.Numerics;

namespace KSArmory;

internal static class LeakStream
{
    public readonly record struct Point(double3 Position, double Radius, double AlongMetres, double OutSeconds);

    public const int Points = 32;
    public const double FollowSeconds = 2d;
    /// <summary>
    /// The plume length is this many exit diameters, so an exit radius of 0.5 gives 30 m.
    /// </summary>
    public const double WholeForDiameters = 30d;

    // Plume (exit) radius for a tank hole radius.
    public static double ExitRadius(double holeRadius) => holeRadius * Math.Sqrt(0.61);

    // Plume length for an exit radius.
    public static double WholeForMetres(double exitRadius) => 2d * WholeForDiameters * exitRadius;
}
