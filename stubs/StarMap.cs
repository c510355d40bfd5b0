// Stand-in for StarMap.API, the mod loader's interface, which cannot be had here. No part of the mod.
namespace StarMap.API;

/// <summary>What the loader looks for in a mod's assembly and calls as the game loads and unloads.</summary>
public interface IStarMapMod
{
    /// <summary>Whether the loader should unload the mod right after its immediate load.</summary>
    bool ImmediateUnload { get; }

    /// <summary>Called as soon as the mod's assembly is loaded.</summary>
    void OnImmediatLoad();

    /// <summary>Called once every mod and part template is loaded.</summary>
    void OnFullyLoaded();

    /// <summary>Called when the mod is unloaded.</summary>
    void Unload();
}
