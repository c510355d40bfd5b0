using System.Globalization;
using System.Xml.Linq;

namespace KSArmory;

/// <summary>
/// Reads one pack file: a <c>&lt;Pack Family="…"&gt;</c> root holding one element per entry, named
/// after its profile without "Profile". Attributes are the profile's own member names and array
/// members are child elements, so a pack reads like the arsenal's own initialisers. Values are read
/// invariantly, so a pack means the same on every machine.
/// </summary>
internal static class PackReader
{
    /// <summary>The profile each entry element reads into.</summary>
    private static readonly Dictionary<string, Type> Kinds = new(StringComparer.Ordinal)
    {
        ["Munition"] = typeof(MunitionProfile),
        ["Sensor"] = typeof(SensorProfile),
        ["Decoy"] = typeof(DecoyProfile),
        ["ArmourMaterial"] = typeof(ArmourMaterial),
        ["Launcher"] = typeof(LauncherProfile),
        ["Optic"] = typeof(OpticProfile),
        ["SearchSet"] = typeof(SearchSetProfile),
        ["Dispenser"] = typeof(DispenserProfile),
        ["Armour"] = typeof(ArmourProfile),
    };

    /// <summary>
    /// Reads <paramref name="text"/>. An entry that cannot be read whole, or whose reference names
    /// nothing in the pack or in the given list, is left out with a fault; a null list is not
    /// checked, so a first pass can read a pack before the others are known.
    /// </summary>
    public static PackContents Read(string text, string source,
        IReadOnlyList<MunitionProfile>? munitions, IReadOnlyList<SensorProfile>? sensors,
        IReadOnlyList<DecoyProfile>? decoys, IReadOnlyList<ArmourMaterial>? materials)
    {
        var faults = new List<string>();
        XElement root;
        try
        {
            root = XDocument.Parse(text).Root!;
        }
        catch (XmlException ex)
        {
            return new PackContents { Source = source, Faults = [$"{source}: not a pack ({ex.Message})"] };
        }

        if (root.Name.LocalName != "Pack")
        {
            return new PackContents { Source = source, Faults = [$"{source}: <{root.Name.LocalName}> is not a pack"] };
        }

        string? family = null;
        foreach (var attribute in root.Attributes())
        {
            if (attribute.Name.LocalName == "Family") family = attribute.Value;
            else faults.Add($"{source}: the pack has an unknown attribute '{attribute.Name.LocalName}'");
        }

        var read = Kinds.Keys.ToDictionary(kind => kind, _ => new List<object>());
        foreach (var element in root.Elements())
        {
            var kind = element.Name.LocalName;
            var entry = $"{kind} '{(string?)element.Attribute("Name") ?? (string?)element.Attribute("PartId")}'";
            if (!Kinds.TryGetValue(kind, out var type))
            {
                faults.Add($"{source}: {entry}: unknown element");
                continue;
            }

            var problems = new List<string>();
            var profile = Entry(type, element, problems);
            if (problems.Count == 0) read[kind].Add(profile);
            else faults.AddRange(problems.Select(problem => $"{source}: {entry}: {problem}"));
        }

        var packMunitions = read["Munition"].Cast<MunitionProfile>().ToList();
        var packSensors = read["Sensor"].Cast<SensorProfile>().ToList();
        var packDecoys = read["Decoy"].Cast<DecoyProfile>().ToList();
        var packMaterials = read["ArmourMaterial"].Cast<ArmourMaterial>().ToList();

        string? Munition(string name) => Missing("munition", name, packMunitions, munitions, m => m.Name);
        string? Sensor(string name) => Missing("sensor", name, packSensors, sensors, s => s.Name);

        return new PackContents
        {
            Source = source,
            Family = family,
            Munitions = packMunitions,
            Sensors = packSensors,
            Decoys = packDecoys,
            ArmourMaterials = packMaterials,
            Launchers = Resolved(read["Launcher"], "Launcher", (LauncherProfile l) => l.PartId,
                l => Munition(l.Munition) ?? Sensor(l.Sensor), source, faults),
            Optics = Resolved(read["Optic"], "Optic", (OpticProfile o) => o.PartId, o => Sensor(o.Sensor), source, faults),
            SearchSets = Resolved(read["SearchSet"], "SearchSet", (SearchSetProfile s) => s.PartId,
                s => Sensor(s.Sensor), source, faults),
            Dispensers = Resolved(read["Dispenser"], "Dispenser", (DispenserProfile d) => d.PartId,
                d => Missing("decoy", d.Decoy, packDecoys, decoys, x => x.Name), source, faults),
            Armour = Resolved(read["Armour"], "Armour", (ArmourProfile a) => a.PartId,
                a => Missing("material", a.Material, packMaterials, materials, x => x.Name), source, faults),
            Faults = faults,
        };
    }

    /// <summary>The entries whose references all resolve; each other one becomes a fault.</summary>
    private static List<T> Resolved<T>(List<object> read, string kind, Func<T, string> id,
        Func<T, string?> problem, string source, List<string> faults)
    {
        var kept = new List<T>();
        foreach (var entry in read.Cast<T>())
        {
            if (problem(entry) is { } why) faults.Add($"{source}: {kind} '{id(entry)}': {why}");
            else kept.Add(entry);
        }

        return kept;
    }

    /// <summary>Why a reference does not resolve, or null where it does or where there is no list to
    /// check it against.</summary>
    private static string? Missing<T>(string what, string name, List<T> inPack, IReadOnlyList<T>? given, Func<T, string> key)
    {
        if (given is null || inPack.Any(e => key(e) == name) || given.Any(e => key(e) == name)) return null;
        return $"its {what} '{name}' is in neither the pack nor the catalogue";
    }

    /// <summary>One entry, its members set from the element's attributes and child elements.</summary>
    private static object Entry(Type type, XElement element, List<string> problems)
    {
        // The required members are checked below, once every attribute has had its chance to set them.
        var entry = Activator.CreateInstance(type)!;
        var set = new HashSet<string>(StringComparer.Ordinal);
        foreach (var attribute in element.Attributes())
        {
            var name = attribute.Name.LocalName;
            var member = Member(type, name);
            if (member is null)
            {
                problems.Add($"unknown attribute '{name}'");
            }
            else if (!TryValue(TypeOf(member), attribute.Value, out var value))
            {
                problems.Add($"'{attribute.Value}' is no {TypeOf(member).Name} for {name}");
            }
            else
            {
                Set(member, entry, value);
                set.Add(name);
            }
        }

        // Each array member is written as one child element per item, named after the member.
        foreach (var items in element.Elements().GroupBy(e => e.Name.LocalName))
        {
            var member = Member(type, items.Key);
            if (member is null || !TypeOf(member).IsArray)
            {
                problems.Add($"unknown element '{items.Key}'");
                continue;
            }

            var itemType = TypeOf(member).GetElementType()!;
            var array = Array.CreateInstance(itemType, items.Count());
            var index = 0;
            foreach (var item in items)
            {
                if (TryItem(itemType, item, out var value)) array.SetValue(value, index++);
                else problems.Add($"unreadable {items.Key} '{item}'");
            }

            if (index == array.Length)
            {
                Set(member, entry, array);
                set.Add(items.Key);
            }
        }

        foreach (var member in type.GetMembers(BindingFlags.Public | BindingFlags.Instance))
        {
            if (member.IsDefined(typeof(RequiredMemberAttribute)) && !set.Contains(member.Name))
                problems.Add($"missing {member.Name}");
        }

        return entry;
    }

    /// <summary>A settable public field or property of that name, or null.</summary>
    private static MemberInfo? Member(Type type, string name) =>
        type.GetMember(name, BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(m => m is FieldInfo { IsInitOnly: false } or PropertyInfo { CanWrite: true });

    private static Type TypeOf(MemberInfo member) =>
        member is FieldInfo field ? field.FieldType : ((PropertyInfo)member).PropertyType;

    private static void Set(MemberInfo member, object entry, object? value)
    {
        if (member is FieldInfo field) field.SetValue(entry, value);
        else ((PropertyInfo)member).SetValue(entry, value);
    }

    /// <summary>An array item: a plain value from the element's text, or a record such as a
    /// <see cref="Tube"/> from attributes named after its constructor's parameters.</summary>
    private static bool TryItem(Type type, XElement item, out object? value)
    {
        if (TryValue(type, item.Value.Trim(), out value)) return true;

        var constructor = type.GetConstructors().MaxBy(c => c.GetParameters().Length);
        var parameters = constructor?.GetParameters() ?? [];
        if (constructor is null || parameters.Length == 0 || item.Attributes().Count() != parameters.Length) return false;

        var arguments = new object?[parameters.Length];
        for (var i = 0; i < parameters.Length; i++)
        {
            if (item.Attribute(parameters[i].Name!) is not { } attribute
                || !TryValue(parameters[i].ParameterType, attribute.Value, out arguments[i]))
                return false;
        }

        value = constructor.Invoke(arguments);
        return true;
    }

    /// <summary>A value of a member's type read invariantly from text: numbers, bools, enum names
    /// and a <see cref="double3"/> as "x,y,z".</summary>
    private static bool TryValue(Type type, string text, out object? value)
    {
        const NumberStyles Number = NumberStyles.Float;
        var invariant = CultureInfo.InvariantCulture;
        value = null;
        if (type == typeof(string))
        {
            value = text;
        }
        else if (type == typeof(float) && float.TryParse(text, Number, invariant, out var single))
        {
            value = single;
        }
        else if (type == typeof(double) && double.TryParse(text, Number, invariant, out var number))
        {
            value = number;
        }
        else if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, invariant, out var whole))
        {
            value = whole;
        }
        else if (type == typeof(bool) && bool.TryParse(text, out var flag))
        {
            value = flag;
        }
        else if (type.IsEnum && Enum.GetNames(type).Contains(text, StringComparer.Ordinal))
        {
            value = Enum.Parse(type, text);
        }
        else if (type == typeof(double3))
        {
            var parts = text.Split(',');
            if (parts.Length == 3
                && double.TryParse(parts[0], Number, invariant, out var x)
                && double.TryParse(parts[1], Number, invariant, out var y)
                && double.TryParse(parts[2], Number, invariant, out var z))
                value = new double3(x, y, z);
        }

        return value is not null;
    }
}
