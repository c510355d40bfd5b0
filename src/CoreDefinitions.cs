namespace KSArmory;

using System.Collections.Generic;
using System.Linq;

/// <summary>The outcome of reading and registering one shipped pack file.</summary>
public readonly record struct CoreFileResult(string FileName, string Family, bool Disabled,
    PackResult Result);

/// <summary>Reads the shipped definition files and registers them as the factory catalogue.</summary>
public static class CoreDefinitions
{
    /// <summary>
    /// Reads the given shipped files and registers their parts as core, returning one
    /// result each. A pack whose family is disabled is still registered, but only with
    /// its library data; its launcher, optic, search-set, dispenser and armour profiles
    /// are withheld and its parts are marked disabled in the catalogue.
    /// </summary>
    public static IReadOnlyList<CoreFileResult> Register(
        IEnumerable<(string FileName, string Text)> files,
        IReadOnlySet<string>? disabled = null)
    {
        var results = new List<CoreFileResult>();
        foreach (var (name, pack) in PackFiles.Read(files, "KSArmory"))
        {
            var contents = pack;
            // A pack without a family is never disabled, and a null set disables nothing.
            bool isDisabled = contents.Family is string fam && disabled is not null && disabled.Contains(fam);
            if (isDisabled)
            {
                contents = LibraryOnly(contents);
            }
            else
            {
                // Ownership is recorded before Register, while the pack still carries its parts.
                if (contents.Family is string owner) Catalogue.Owns(owner, PartsOf(contents));
            }

            // Both branches register, so a disabled family's library data still reaches the
            // catalogue.
            results.Add(new CoreFileResult(name, contents.Family, isDisabled, Catalogue.Register(contents)));
        }
        return results;
    }

    /// <summary>
    /// Duplicates are kept: a part named in two profile lists is yielded twice.
    /// </summary>
    static IEnumerable<string> PartsOf(PackContents read)
        => read.Launchers.Select(l => l.PartId)
            .Concat(read.Optics.Select(o => o.PartId))
            .Concat(read.SearchSets.Select(s => s.PartId))
            .Concat(read.Dispensers.Select(d => d.PartId))
            .Concat(read.Armour.Select(a => a.PartId));

    /// <summary>
    /// A pack keeps its library data but forfeits its behaviour: its parts are marked
    /// disabled in the catalogue, and its launcher, optic, search-set, dispenser and
    /// armour profiles are dropped before they reach it.
    /// </summary>
    static PackContents LibraryOnly(PackContents read)
    {
        // This must run on the pack as read, since the copy built below carries no profiles and
        // PartsOf would yield nothing from it.
        Catalogue.Disable(read.Launchers.Select(l => l.PartId), PartsOf(read));

        // Only the members named here carry over, so a member later added to PackContents is
        // dropped here unless it is listed.
        return new PackContents
        {
            Source = read.Source, Family = read.Family, Munitions = read.Munitions,
            Sensors = read.Sensors, Decoys = read.Decoys, ArmourMaterials = read.ArmourMaterials,
            Faults = read.Faults,
        };
    }
}
