namespace KSArmory;

/// <summary>
/// The factory catalogue: <see cref="Arsenal"/>'s profiles, then every pack registered on top. A
/// name or part id already held keeps its first holder, so a pack can add to the catalogue but never
/// quietly replace what another pack or the arsenal defined.
/// </summary>
internal static class Catalogue
{
    private static readonly List<MunitionProfile> _munitions = [.. Arsenal.Munitions];
    private static readonly List<SensorProfile> _sensors = [.. Arsenal.Sensors];
    private static readonly List<DecoyProfile> _decoys = [];
    private static readonly List<ArmourMaterial> _materials = [];
    private static readonly List<LauncherProfile> _launchers = [.. Arsenal.Launchers];
    private static readonly List<OpticProfile> _optics = [.. Arsenal.Optics];
    private static readonly List<SearchSetProfile> _searchSets = [];
    private static readonly List<DispenserProfile> _dispensers = [];
    private static readonly List<ArmourProfile> _armour = [];

    /// <summary>Which family each part belongs to; the first family to claim a part keeps it.</summary>
    private static readonly Dictionary<string, string> _owners = new(StringComparer.Ordinal);

    private static readonly HashSet<string> _disabled = new(StringComparer.Ordinal);

    public static IReadOnlyList<MunitionProfile> Munitions => _munitions;
    public static IReadOnlyList<SensorProfile> Sensors => _sensors;
    public static IReadOnlyList<DecoyProfile> Decoys => _decoys;
    public static IReadOnlyList<ArmourMaterial> ArmourMaterials => _materials;

    /// <summary>Every part of a switched-off family.</summary>
    public static IReadOnlySet<string> DisabledParts => _disabled;

    /// <summary>Adds a pack's entries, refusing any whose name or part id is already held.</summary>
    public static PackResult Register(PackContents pack)
    {
        var refused = new List<string>();
        int added = Add(_munitions, pack.Munitions, m => m.Name, "Munition", refused)
            + Add(_sensors, pack.Sensors, s => s.Name, "Sensor", refused)
            + Add(_decoys, pack.Decoys, d => d.Name, "Decoy", refused)
            + Add(_materials, pack.ArmourMaterials, m => m.Name, "ArmourMaterial", refused)
            + Add(_launchers, pack.Launchers, l => l.PartId, "Launcher", refused)
            + Add(_optics, pack.Optics, o => o.PartId, "Optic", refused)
            + Add(_searchSets, pack.SearchSets, s => s.PartId, "SearchSet", refused)
            + Add(_dispensers, pack.Dispensers, d => d.PartId, "Dispenser", refused)
            + Add(_armour, pack.Armour, a => a.PartId, "Armour", refused);
        return new PackResult(added, refused, pack.Faults);
    }

    /// <summary>Records the family the parts belong to.</summary>
    public static void Owns(string family, IEnumerable<string> parts)
    {
        foreach (var part in parts) _owners.TryAdd(part, family);
    }

    /// <summary>
    /// Switches parts off: they join <see cref="DisabledParts"/>, and the launchers among them leave
    /// the catalogue, since the arsenal's own launchers are in it from the start.
    /// </summary>
    public static void Disable(IEnumerable<string> launcherParts, IEnumerable<string> parts)
    {
        var launchers = launcherParts.ToHashSet(StringComparer.Ordinal);
        _launchers.RemoveAll(l => launchers.Contains(l.PartId));
        _disabled.UnionWith(parts);
    }

    private static int Add<T>(List<T> held, IEnumerable<T> offered, Func<T, string> key, string kind, List<string> refused)
    {
        int added = 0;
        foreach (var entry in offered)
        {
            var name = key(entry);
            if (held.Any(h => key(h) == name))
            {
                refused.Add($"{kind} '{name}'");
                continue;
            }

            held.Add(entry);
            added++;
        }

        return added;
    }
}
