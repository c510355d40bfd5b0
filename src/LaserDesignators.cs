/*
 * Keeps laser spots in two buffers: Add fills the current frame's list, and BeginFrame moves that
 * list into LastStep before clearing it.
 */
using System.Collections.Generic;

namespace KSArmory;

internal static class LaserDesignators
{
    public static IReadOnlyList<LaserSpot> Active
    {
        get { return _spots; }
    }

    public static IReadOnlyList<LaserSpot> LastStep
    {
        get { return _lastStep; }
    }

    public static void BeginFrame()
    {
        // Active stays empty after this until Add is called again.
        _lastStep.Clear();
        _lastStep.AddRange(_spots);
        _spots.Clear();
    }

    public static void Add(LaserSpot spot)
    {
        _spots.Add(spot);
    }

    private static readonly List<LaserSpot> _spots = new();
    private static readonly List<LaserSpot> _lastStep = new();
}
