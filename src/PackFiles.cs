namespace KSArmory;

/// <summary>KSA-free seam for installing a batch of loose pack XML files.</summary>
public static class PackFiles
{
    /// <summary>
    /// Parses loose pack files into catalogues without registering them.
    /// Bodies XML is excluded. Each pack is resolved against the current catalogue
    /// plus a first-pass parse of every other pack in the batch.
    /// </summary>
    /// <param name="files">Pack file text paired with its display path, in any order.</param>
    /// <param name="source">Origin label, for example a mod name.</param>
    /// <returns>Each file's display path with parsed catalogues, in ordinal path order.</returns>
    public static IReadOnlyList<(string File, PackContents Contents)> Read(
        IEnumerable<(string File, string Text)> files, string source)
    {
        // Ordinal path order makes the result order, and the order the other packs' entries are
        // appended, the same on every machine whatever order the files arrive in.
        List<(string File, string Text)> packs = files
            .Where(f => !BodyReader.IsBodies(f.Text))
            .OrderBy(f => f.File, StringComparer.Ordinal)
            .ToList();

        // First pass resolves each pack with no catalogue and no other packs, so its entries exist
        // for cross-reference before any pack is parsed for real.
        List<PackContents> contents = packs
            .Select(f => PackReader.Read(f.Text, source, [], [], null, null))
            .ToList();

        List<(string File, PackContents Contents)> packsContents = [];
        for (int i = 0; i < packs.Count; i++)
        {
            // Fresh copies per pack, so entries added from the other packs never leak into the
            // built-in catalogue or into the next pack's lists.
            List<MunitionProfile> munitions = Catalogue.Munitions.ToList();
            List<SensorProfile> sensors = Catalogue.Sensors.ToList();
            List<DecoyProfile> decoys = Catalogue.Decoys.ToList();
            List<ArmourMaterial> materials = Catalogue.ArmourMaterials.ToList();
            for (int j = 0; j < contents.Count; j++)
            {
                // A pack is never resolved against its own first-pass entries; its second parse
                // supplies those itself.
                if (j == i)
                {
                    continue;
                }

                munitions.AddRange(contents[j].Munitions);
                sensors.AddRange(contents[j].Sensors);
                decoys.AddRange(contents[j].Decoys);
                materials.AddRange(contents[j].ArmourMaterials);
            }

            packsContents.Add((packs[i].File,
                PackReader.Read(packs[i].Text, source, munitions, sensors, decoys, materials)));
        }

        return packsContents;
    }

    /// <summary>
    /// Parses loose pack files and hands each file's catalogues to the register.
    /// </summary>
    /// <param name="files">Pack file text paired with its display path, in any order.</param>
    /// <param name="source">Origin label, for example a mod name.</param>
    /// <returns>Each file's display path with its register outcome.</returns>
    public static IReadOnlyList<(string File, PackResult Result)> Register(
        IEnumerable<(string File, string Text)> files, string source)
    {
        List<(string File, PackResult Result)> load = [];
        // Register runs pack by pack in ordinal path order; each file gets its own outcome.
        load.AddRange(Read(files, source).Select(
            f => (f.File, Catalogue.Register(f.Contents))));

        return load.AsReadOnly();
    }
}
