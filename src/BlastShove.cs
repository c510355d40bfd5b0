using System;
using Brutal.Numerics;

namespace KSArmory;

/// <summary>
/// The shove a burst puts on a part, from its projected area and the wind impulse.
/// </summary>
internal static class BlastShove
{
    /// <summary>
    /// A flat plate's drag coefficient.
    /// </summary>
    public const double DragCoefficient = 1.2;

    /// <summary>
    /// Bounds <paramref name="naive"/> by <paramref name="limit"/>.
    ///
    /// <c>limit·n/(limit+n)</c> is 0 at 0, <paramref name="limit"/> at infinity, the
    /// identity near 0, monotonic between, and NaN-safe.
    /// </summary>
    public static double Saturate(double naive, double limit)
    {
        // Negative, zero and NaN inputs all fail this test and give no load.
        if (!(naive > 0d)) return 0d;
        // A zero, negative or NaN limit leaves the value uncapped.
        if (!(limit > 0d)) return naive;

        // With naive equal to limit the result is half the limit; at three times the limit it is
        // 0.75·limit.
        double ratio = naive / limit;
        return limit * ratio / (1d + ratio);
    }

    /// <summary>
    /// Projected area along <paramref name="direction"/> of a box with the given
    /// half-extents: the sum of the three swept face-pairs.
    /// </summary>
    public static double ProjectedArea(double3 halfExtents, double3 direction)
    {
        double3 u = Vec.Unit(direction);
        // For a 1 m cube (half-extents 0.5) seen along X: 4·0.5·0.5 = 1 m².
        return 4.0 * (
            Math.Abs(u.X) * halfExtents.Y * halfExtents.Z +
            Math.Abs(u.Y) * halfExtents.X * halfExtents.Z +
            Math.Abs(u.Z) * halfExtents.X * halfExtents.Y);
    }

    /// <summary>
    /// The shove on one part, <c>Cd × area × windImpulse</c> along
    /// <paramref name="direction"/>. Returns the force and its torque about
    /// <paramref name="centreOfMass"/>.
    /// </summary>
    public static (double3 force, double3 torque) OnPart(
        double3 partCentre, double3 direction, double areaM2, double windImpulse,
        double3 centreOfMass)
    {
        // NaN area or impulse also lands here.
        if (!(areaM2 > 0d) || !(windImpulse > 0d)) return (Vec.Zero, Vec.Zero);

        double3 force = Vec.Unit(direction) * (DragCoefficient * areaM2 * windImpulse);
        return (force, Vec.Cross(partCentre - centreOfMass, force));
    }
}
