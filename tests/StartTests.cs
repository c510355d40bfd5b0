using System.Reflection;
using KSA;
using StarMap.API;

namespace KSArmory.Tests;

[Collection("Host")]
public sealed class StartTests
{
    [Fact]
    public void TheLoadedModHooksKsaAndRegistersTheShippedPackUntilUnloaded()
    {
        // No switch file: every family is on.
        var switches = Path.Combine(AppContext.BaseDirectory, "KSArmory", "builtins.json");
        if (File.Exists(switches)) File.Delete(switches);
        // As the loader does: the IStarMapMod class of the assembly named after the mod.
        var assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "KSArmory.dll"));
        var mod = (IStarMapMod)Activator.CreateInstance(
            assembly.GetTypes().Single(t => typeof(IStarMapMod).IsAssignableFrom(t)))!;

        Assert.False(mod.ImmediateUnload);
        mod.OnImmediatLoad();
        mod.OnFullyLoaded();
        try
        {
            Assert.True(SaveHook.Installed);
            Assert.True(DoseRateHook.Installed);
            Assert.Contains(Catalogue.Decoys, d => d.Name == "ksa_cm_flare");
            // Its dispensers are held too: the same pack again is refused them.
            var pack = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Packs", "Countermeasures.xml"));
            var again = CoreDefinitions.Register([("Countermeasures.xml", pack)]).Single();
            Assert.Contains("Dispenser 'ksa_cm_dispenser_flare'", again.Result.Refused);
        }
        finally
        {
            mod.Unload();
        }

        Assert.False(SaveHook.Installed);
        Assert.False(DoseRateHook.Installed);
        UncompressedSave.Make("after the unload");
        Assert.Null(SaveHook.OpenSaveId);
    }
}
