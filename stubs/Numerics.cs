// Stand-in for the Brutal engine's Brutal.Numerics, which cannot be had here: only the members the
// mod calls, doing plain vector arithmetic. No part of the mod.
namespace Brutal.Numerics;

/// <summary>A vector of three doubles.</summary>
public struct double3 : IEquatable<double3>
{
    public double X, Y, Z;

    public double3(double x, double y, double z) { X = x; Y = y; Z = z; }

    public static double3 Zero => default;

    public static double3 operator +(double3 a, double3 b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static double3 operator -(double3 a, double3 b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static double3 operator *(double3 a, double s) => new(a.X * s, a.Y * s, a.Z * s);
    public static double3 operator /(double3 a, double s) => new(a.X / s, a.Y / s, a.Z / s);

    public bool Equals(double3 other) => X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z);
    public override bool Equals(object? obj) => obj is double3 other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(X, Y, Z);
}

/// <summary>A vector of two floats.</summary>
public struct float2
{
    public float X, Y;

    public float2(float x, float y) { X = x; Y = y; }

    public static float2 Zero => default;
    public static float2 One => new(1f, 1f);

    public static float2 Clamp(float2 v, float2 min, float2 max) =>
        new(Math.Clamp(v.X, min.X, max.X), Math.Clamp(v.Y, min.Y, max.Y));

    public static float2 operator -(float2 a, float2 b) => new(a.X - b.X, a.Y - b.Y);
    public static float2 operator -(float2 a) => new(-a.X, -a.Y);
    public static float2 operator *(float2 a, float s) => new(a.X * s, a.Y * s);
    public static float2 operator /(float2 a, float2 b) => new(a.X / b.X, a.Y / b.Y);
}

/// <summary>A rotation as a unit quaternion of doubles.</summary>
public struct doubleQuat
{
    public double X, Y, Z, W;

    public doubleQuat(double x, double y, double z, double w) { X = x; Y = y; Z = z; W = w; }

    public static doubleQuat Identity => new(0, 0, 0, 1);

    /// <summary>Rotates a vector: v + 2w(q×v) + 2q×(q×v).</summary>
    public static double3 operator *(doubleQuat q, double3 v)
    {
        var u = new double3(q.X, q.Y, q.Z);
        var t = Cross(u, v) * 2;
        return v + t * q.W + Cross(u, t);
    }

    private static double3 Cross(double3 a, double3 b) =>
        new(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
}

/// <summary>Extensions on <see cref="double3"/>.</summary>
public static class Double3Ex
{
    /// <summary>The vector turned by a rotation.</summary>
    public static double3 Transform(this double3 v, doubleQuat rotation) => rotation * v;
}

/// <summary>The engine's random source.</summary>
public sealed class Random
{
    private readonly System.Random _inner = new();

    public double NextDouble() => _inner.NextDouble();
}
