namespace KSArmory;

/// <summary>
/// Vector helpers over <see cref="double3"/>, kept in one place so every model measures, normalises
/// and compares vectors the same way.
/// </summary>
internal static class Vec
{
    public static readonly double3 Zero = new(0.0, 0.0, 0.0);

    public static double Len(double3 v) => Math.Sqrt(Len2(v));

    public static double Len2(double3 v) => v.X * v.X + v.Y * v.Y + v.Z * v.Z;

    public static double Dot(double3 a, double3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

    public static double3 Cross(double3 a, double3 b) =>
        new(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

    /// <summary>
    /// The unit vector along <paramref name="v"/>. A zero or non-finite vector gives
    /// <see cref="Zero"/>, which callers read as "no direction".
    /// </summary>
    public static double3 Unit(double3 v)
    {
        double length = Len(v);
        return length > 0.0 && double.IsFinite(length) ? v / length : Zero;
    }

    public static bool IsFinite(double3 v) => double.IsFinite(v.X) && double.IsFinite(v.Y) && double.IsFinite(v.Z);

    /// <summary>The angle between two vectors, in radians; the cosine is clamped so rounding cannot
    /// push it out of the arc-cosine's domain.</summary>
    public static double AngleBetween(double3 a, double3 b) =>
        Math.Acos(Math.Clamp(Dot(Unit(a), Unit(b)), -1.0, 1.0));
}
