// The host's part, played on the stand-in: lays a small world, loads the mod from its mods folder as
// StarMap does, and acts as the game. The mod's own log lines show what it did.
using System.Reflection;
using Brutal.Numerics;
using KSA;
using StarMap.API;

// One body with air and a natural belt at L 1.5, and one controlled vehicle in that belt.
var earth = new Celestial("Earth", 6_371_000, 3.986e14)
{
    BodyTemplate = new BodyTemplate
    {
        Atmosphere = new AtmosphereReference(101_325, 287.05,
            [0, 11_000, 20_000, 32_000, 47_000, 51_000, 71_000, 86_000],
            [288.15, 216.65, 216.65, 228.65, 270.65, 270.65, 214.65, 186.87]),
        MagnetosphereReference = new MagnetosphereReference(),
    },
};
earth.BodyTemplate.MagnetosphereReference.Belts.Add(new RadiationBeltReference(1.5, 0.3, 10, 1));
var craft = new Vehicle("Kitten 1") { PositionEcl = new double3(1.5 * earth.MeanRadius, 0, 0) };
Universe.Vehicles.Add(craft);
Universe.ControlledVehicle = craft;

// The part templates of the shipped dispensers.
string[] parts = ["ksa_cm_dispenser_flare", "ksa_cm_dispenser_chaff"];
foreach (var part in parts) ModLibrary.Add(part, new PartTemplate(part));

// The player switched the countermeasures off in the mod's menu last time.
var switches = Path.Combine(AppContext.BaseDirectory, "KSArmory", "builtins.json");
Directory.CreateDirectory(Path.GetDirectoryName(switches)!);
File.WriteAllText(switches, """["Countermeasures"]""");

// The loader: the IStarMapMod class in the assembly named after the mod.
var assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "mods", "KSArmory", "KSArmory.dll"));
var modType = assembly.GetTypes().Single(t => typeof(IStarMapMod).IsAssignableFrom(t) && !t.IsAbstract);
var mod = (IStarMapMod)Activator.CreateInstance(modType)!;
mod.OnImmediatLoad();
mod.OnFullyLoaded();

// The game: a save made and loaded, the gauge read, the editor's parts listed.
var made = UncompressedSave.Make("Example");
new UncompressedSave(made.Id).Load();
Console.WriteLine($"game: made and loaded save '{made.Id}'");
var dose = Radiation.ComputeDoseRates(earth, craft.GetPositionEcl(), double3.Zero, 0);
Console.WriteLine($"game: dose rate at {craft.Id}: cosmic {dose.Cosmic.Value:G3} Sv/s, belt {dose.Belt.Value:G3} Sv/s");
foreach (var part in parts)
    Console.WriteLine($"game: part {part} is {(ModLibrary.Get<PartTemplate>(part)!.IsHidden ? "hidden" : "shown")} in the editor");
mod.Unload();
