namespace KSArmory;

/// <summary>The switch file's text: a JSON array of the built-in families switched off.</summary>
internal static class BuiltInSwitches
{
    /// <summary>
    /// The families the text switches off; no text switches none off. Text that is not a JSON
    /// array of names throws, so a damaged file is not read as "everything on".
    /// </summary>
    public static HashSet<string> Read(string? json) =>
        json is null ? [] : new HashSet<string>(JsonSerializer.Deserialize<string[]>(json) ?? []);

    /// <summary>The text that <see cref="Read"/> gives the set back from, in ordinal order so the
    /// file does not churn.</summary>
    public static string Write(IEnumerable<string> off) =>
        JsonSerializer.Serialize(off.Order(StringComparer.Ordinal).ToArray());
}
