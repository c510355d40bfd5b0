namespace KSArmory;

// The crewed search sets on the ships in the current world, one per part that carries one.
sealed class SearchSets
{
    readonly Config _config;
    /// <summary>
    /// Keyed by reference, so each part object holds exactly one set whatever Part's own equality
    /// says.
    /// </summary>
    readonly System.Collections.Generic.Dictionary<KSA.Part, SearchSet> _sets;

    // Scratch for each pass, reused rather than allocated anew.
    readonly System.Collections.Generic.HashSet<KSA.Part> _seen;
    readonly System.Collections.Generic.List<KSA.Part> _gone;

    public SearchSets(Config config)
    {
        _config = config;
        _sets = new System.Collections.Generic.Dictionary<KSA.Part, SearchSet>(
            System.Collections.Generic.ReferenceEqualityComparer.Instance);
        _seen = new System.Collections.Generic.HashSet<KSA.Part>(System.Collections.Generic.ReferenceEqualityComparer.Instance);
        _gone = new System.Collections.Generic.List<KSA.Part>();
    }

    public System.Collections.Generic.IEnumerable<SearchSet> All => _sets.Values;
    public int Count => _sets.Count;

    /// <summary>
    /// Collects only sets whose craft is this very vehicle object. A null craft leaves the list
    /// empty.
    /// </summary>
    public void On(KSA.Vehicle craft, System.Collections.Generic.List<SearchSet> into)
    {
        into.Clear();
        if (craft == null) return;
        foreach (SearchSet set in _sets.Values)
            if ((object)set.Craft == craft!) into.Add(set);
    }

    public void Sync(System.Collections.Generic.IReadOnlyList<KSA.Vehicle> craft)
    {
        // No set in the catalogue, nothing to tend to.
        if (Catalogue.SearchSets.Count == 0) { _sets.Clear(); return; }

        _seen.Clear();
        for (int c = 0; c < craft.Count; c++)
        {
            KSA.Vehicle vehicle = craft[c];
            // A dead vehicle, or one without a platform, adds nothing to the seen set, so its sets
            // are removed below.
            if (!KsaWorld.IsAlive(vehicle) || !KsaWorld.HasPlatform(vehicle)) continue;
            try
            {
                var parts = vehicle.Parts.Parts;
                for (int i = 0; i < parts.Length; i++)
                {
                    KSA.Part part = parts[i];
                    if (part == null) continue;
                    SearchSetProfile profile = Catalogue.SearchSetForPart(part.Id);
                    if (profile == null) continue;
                    _seen.Add(part);
                    // An existing set is kept along with its radar state. Its craft is reassigned
                    // every pass, so a part now on another vehicle follows it there.
                    if (!_sets.TryGetValue(part, out SearchSet set))
                    {
                        set = new SearchSet(_config, part, profile);
                        _sets[part] = set;
                        Log.Info("crewed " + profile.DisplayName + " on " + KsaWorld.DisplayName(vehicle));
                    }
                    set.Craft = vehicle;
                }
            }
            catch
            {
                // A vehicle whose part list throws keeps the search sets it already had rather than dropping them.
                foreach (SearchSet set in _sets.Values)
                    if ((object)set.Craft == vehicle!) _seen.Add(set.Part);
            }
        }

        // Removals are gathered first because the dictionary cannot change while its keys are
        // being enumerated.
        _gone.Clear();
        foreach (KSA.Part part in _sets.Keys)
            if (!_seen.Contains(part)) _gone.Add(part);
        for (int i = 0; i < _gone.Count; i++) _sets.Remove(_gone[i]);
    }

    // A search set's card is its team and the rules of engagement that team is flown under.
    public void AdoptTeams()
    {
        foreach (SearchSet set in _sets.Values)
        {
            // The team is read afresh on each call, so a craft's change of team reaches its card
            // on the next call.
            string team = KsaWorld.TeamRoster.For(set.Craft);
            set.SensorPolicy.Iff.OwnTeam = team;
            _config.RulesFor(team).ApplyTo(set.SensorPolicy.Iff);
        }
    }

    public void SampleWorld()
    {
        foreach (SearchSet set in _sets.Values) set.SampleWorld();
    }

    public void Update(double dt, System.Collections.Generic.IReadOnlyList<IContact> airborne)
    {
        foreach (SearchSet set in _sets.Values) set.Update(dt, airborne);
    }

    public void Clear() => _sets.Clear();
}
