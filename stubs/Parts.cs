// Stand-in for KSA's part library, which cannot be had here: templates by id and their editor tags.
// No part of the mod.
namespace KSA;

/// <summary>A tag the part editor reads.</summary>
public enum EditorTag
{
    Hidden
}

/// <summary>A part as the editor offers it.</summary>
public sealed class PartTemplate(string id)
{
    public string Id { get; } = id;

    public List<EditorTag> EditorTags { get; } = [];

    public bool IsHidden => EditorTags.Contains(EditorTag.Hidden);
}

/// <summary>Everything the loaded mods define, by id.</summary>
public static class ModLibrary
{
    private static readonly Dictionary<string, object> _assets = new();

    public static void Add<T>(string id, T asset) where T : class => _assets[id] = asset;

    public static T? Get<T>(string id) where T : class => _assets.TryGetValue(id, out var asset) ? asset as T : null;
}
