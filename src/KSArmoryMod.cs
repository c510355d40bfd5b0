namespace KSArmory;

/// <summary>
/// The mod's entry for the StarMap loader, which finds it by reflection in the assembly named
/// after the mod. It only sets the real parts going, in the order they depend on one another: the
/// switches before the packs they filter, the packs before the parts they hide, and the hooks last,
/// once there is a catalogue for them to serve.
/// </summary>
public sealed class KSArmoryMod : IStarMapMod
{
    /// <summary>The mod stays loaded for the whole game.</summary>
    public bool ImmediateUnload => false;

    /// <summary>Nothing to do yet: the parts and the other mods are not loaded.</summary>
    public void OnImmediatLoad()
    {
    }

    /// <summary>Every mod and part template is loaded: register the shipped packs and hook KSA.</summary>
    public void OnFullyLoaded()
    {
        JitWarmup.Start();
        var off = BuiltInFamilies.ReadSwitches();

        // The shipped packs sit in Packs/ beside this assembly, wherever the loader found it.
        var folder = Path.Combine(Path.GetDirectoryName(typeof(KSArmoryMod).Assembly.Location) ?? "", "Packs");
        var files = Directory.Exists(folder)
            ? Directory.GetFiles(folder, "*.xml").Select(path => (Path.GetFileName(path), File.ReadAllText(path))).ToList()
            : [];
        foreach (var file in CoreDefinitions.Register(files, off))
        {
            BuiltInFamilies.Remember(file.Family);
            Log.Info($"pack {file.FileName}: family {file.Family ?? "none"}" +
                (file.Disabled ? ", switched off (library data only)" : "") +
                $", {file.Result.Added} entr{(file.Result.Added == 1 ? "y" : "ies")} registered" +
                (file.Result.Refused.Count > 0 ? $", refused {string.Join(", ", file.Result.Refused)}" : "") +
                (file.Result.Faults.Count > 0 ? $", faults: {string.Join("; ", file.Result.Faults)}" : ""));
        }

        BuiltInFamilies.HideDisabledParts();
        SaveHook.Install();
        DoseRateHook.Install();
    }

    /// <summary>Takes the hooks out and the bursts' radiation with them, leaving KSA as it was.</summary>
    public void Unload()
    {
        SaveHook.Remove();
        DoseRateHook.Remove();
        Radioactivity.Clear();
        Log.Info("unloaded");
    }
}
