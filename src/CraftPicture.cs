using System.Collections.Generic;
using KSA;

namespace KSArmory;

/// <summary>
/// Per-aircraft picture built from all searching sensors. Weapon sensors and search sets seen on one craft are
/// de-duplicated on the same persistent contact id and keep ONE held target, so all the copies of one contact read
/// as one track.
/// </summary>
internal sealed class CraftPicture
{
    private sealed class Picture
    {
        public bool Seen;
        public readonly List<IReadOnlyList<Track>> Sets = new();
        public readonly List<Track> Merged = new();
        public object? Best;
    }

    /// <summary>CUED-only sensors are held off cue by design - their tracks are never a searched pick. Pure.</summary>
    public static bool Searches(SensorProfile sensor) => !sensor.CuedOnly && sensor.Scope == ScopePresentation.Search;

    public void Refresh(IEnumerable<WeaponSystems.Entry> systems, IEnumerable<SearchSet> sets)
    {
        // Seen and Sets are reset every refresh, but Merged and Best are kept, so the held target
        // carries into the next pick.
        foreach (Picture picture in _byCraft.Values)
        {
            picture.Seen = false;
            picture.Sets.Clear();
        }
        foreach (WeaponSystems.Entry entry in systems)
        {
            Vehicle? craft = entry.Weapon.Platform;
            // Weapon entries are not checked for life here; a dead craft is still removed by the
            // stale sweep below.
            if (craft is null || !Searches(entry.Weapon.Sensor))
                continue;
            For(craft).Sets.Add(entry.Weapon.Radar.Tracks);
        }
        foreach (SearchSet set in sets)
        {
            Vehicle? craft = set.Craft;
            if (craft is null || !KsaWorld.IsAlive(craft))
                continue;
            For(craft).Sets.Add(set.Radar.Tracks);
        }
        _stale.Clear();
        foreach (KeyValuePair<Vehicle, Picture> pair in _byCraft)
        {
            Picture picture = pair.Value;
            // A craft that no set reached this refresh, or one that is no longer alive, is dropped
            // along with its held target.
            if (!picture.Seen || !KsaWorld.IsAlive(pair.Key))
            {
                _stale.Add(pair.Key);
                continue;
            }
            // Several sensors on this craft - merge them on the persistent contact id (one contact seen by two
            // instruments is one track), then pick the target by the shared policy.
            PictureChoice.Merge(picture.Sets, static t => t.Contact.Handle, picture.Merged);
            int best = PictureChoice.Choose(picture.Merged, static t => t.Contact.Handle, picture.Best);
            // Holds the contact handle rather than an index, so the pick survives reordering of
            // the merged list; no choice (-1) clears it.
            picture.Best = best >= 0 ? picture.Merged[best].Contact.Handle : null;
        }
        for (int i = 0; i < _stale.Count; i++)
            _byCraft.Remove(_stale[i]);
    }

    /// <summary>The merged per-craft favourite: all searching sensors of the craft share one id and one pick.</summary>
    public object? BestFor(Vehicle craft) => craft is not null && _byCraft.TryGetValue(craft, out Picture? picture) ? picture.Best : null;

    /// <summary>The deduplicated picture of one craft - one entry per contact, not one per sensor.</summary>
    public IReadOnlyList<Track> TracksFor(Vehicle craft) => craft is not null && _byCraft.TryGetValue(craft, out Picture? picture) ? picture.Merged : new List<Track>();

    public void Clear() => _byCraft.Clear();

    private Picture For(Vehicle craft)
    {
        if (!_byCraft.TryGetValue(craft, out Picture? picture))
        {
            picture = new Picture();
            _byCraft[craft] = picture;
        }
        // Adding any set marks the craft as seen, which keeps it through the stale sweep.
        picture.Seen = true;
        return picture;
    }

    /// <summary>
    /// Craft are keyed by instance, whatever equality Vehicle defines.
    /// </summary>
    private readonly Dictionary<Vehicle, Picture> _byCraft = new(ReferenceEqualityComparer.Instance);
    private readonly List<Vehicle> _stale = new();
}
