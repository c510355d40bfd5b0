// Stand-in for KSA's saves, which cannot be had here: the two calls the mod hooks. No part of the mod.
using System.Runtime.CompilerServices;

namespace KSA;

/// <summary>A save as made.</summary>
public sealed class GameSave(string id)
{
    public string Id { get; } = id;
}

/// <summary>A save on disk, read whole.</summary>
public sealed class UncompressedSave(string id)
{
    public string Id { get; } = id;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static GameSave Make(string name) => new(name);
}
