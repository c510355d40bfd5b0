using KSA;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace KSArmory;

/// <summary>The built-in armoury families: the ones KSA shipped, kept as one more set of entries in
/// the menu. A switch file the menu writes says which of them are turned off.</summary>
public static class BuiltInFamilies
{
    private const string FileName = "builtins.json";
    private static readonly List<string> _loaded = new();
    private static HashSet<string> _offAtStart = new();
    private static HashSet<string> _wanted = new();

    /// <summary>The built-in families that are in the game, in the order they were remembered.</summary>
    public static IReadOnlyList<string> Loaded => _loaded;

    /// <summary>The built-in families the switch file left out when the game started.</summary>
    public static IReadOnlySet<string> OffAtStart => _offAtStart;

    /// <summary>The built-in families the menu has switched off.</summary>
    public static IReadOnlySet<string> Wanted => _wanted;

    /// <summary>Read the switch file and start the copy the menu edits from it. If the file cannot be
    /// read, every family is on.</summary>
    public static HashSet<string> ReadSwitches()
    {
        try
        {
            var file = FilePath();
            // A missing file reads as null, which BuiltInSwitches.Read gets in place of text; only
            // IO and access errors fall to the catch below, so a parse error still propagates.
            _offAtStart = BuiltInSwitches.Read(File.Exists(file) ? File.ReadAllText(file) : null);
        }
        catch (System.Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Log.Warn($"built-in families: {FileName} cannot be read, so every family is on - {ex.Message}");
            _offAtStart = new();
        }

        // The menu edits a separate copy, so OffAtStart keeps showing what this session started
        // with while Wanted changes and is written.
        _wanted = new(_offAtStart);
        return _offAtStart;
    }

    /// <summary>A family KSA loaded.</summary>
    public static void Remember(string family)
    {
        // Empty names and repeats are skipped, so Loaded keeps first-seen order with no
        // duplicates.
        if (family is { Length: > 0 } && !_loaded.Contains(family)) _loaded.Add(family);
    }

    /// <summary>Set one family in or out and write the file.</summary>
    public static void Want(string family, bool on)
    {
        if (on) _wanted.Remove(family);
        else _wanted.Add(family);
        Write();
    }

    /// <summary>Set every built-in family in or out and write the file.</summary>
    public static void WantAll(bool on)
    {
        // Switching all off adds only families remembered so far; off entries for families not
        // loaded are kept, and switching all on clears them too.
        if (on) _wanted.Clear();
        else _wanted.UnionWith(_loaded);
        Write();
    }

    private static void Write()
    {
        try
        {
            var file = FilePath();
            var folder = Path.GetDirectoryName(file);
            if (folder is { Length: > 0 }) Directory.CreateDirectory(folder);
            // The whole Wanted set is written each time, so the file always matches the menu after
            // a change.
            File.WriteAllText(file, BuiltInSwitches.Write(_wanted));
        }
        catch (System.Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Log.Warn($"built-in families: {FileName} cannot be written - {ex.Message}");
        }
    }

    /// <summary>Hides the parts of switched-off families from the editor.</summary>
    public static void HideDisabledParts()
    {
        var hidden = 0;
        foreach (var id in Catalogue.DisabledParts)
        {
            try
            {
                var part = ModLibrary.Get<PartTemplate>(id);
                // Parts already hidden are not tagged again and not counted, so the log counts
                // only parts newly hidden here.
                if (part is not null && !part.IsHidden)
                {
                    part.EditorTags.Add(EditorTag.Hidden);
                    hidden++;
                }
            }
            catch
            {
            }
        }

        if (hidden > 0) Log.Info($"built-in families: {hidden} part(s) of switched-off families hidden from the editor");
    }

    /// <summary>The switch file's path: a KSArmory folder one up from the log's folder.</summary>
    private static string FilePath() => Path.Combine(
        Directory.GetParent(Log.Folder)?.FullName ?? Log.Folder, "KSArmory", FileName);
}
