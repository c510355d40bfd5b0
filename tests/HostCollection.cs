namespace KSArmory.Tests;

/// <summary>
/// The tests that patch KSA with Harmony or touch the mod's process-wide state (the catalogue, the
/// switch file, the bursts): one collection, run alone, so none sees another's patches.
/// </summary>
[CollectionDefinition("Host", DisableParallelization = true)]
public sealed class HostCollection;
