using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace KSArmory;

/// <summary>
/// Damage taken per part, kept by the part's reference and accounted as a fraction of that
/// part's own strength.  Entries live only as long as their parts do.
/// </summary>
internal sealed class PartHealth
{
    // Shortfall under a whole share that still counts as broken.
    private const double Rounding = 1E-9;

    /// <summary>
    /// A weak table, so an entry goes away once its part is collected and no part is kept alive by
    /// it.
    /// </summary>
    private readonly ConditionalWeakTable<object, StrongBox<double>> _taken = new();

    public static PartHealth World { get; } = new();

    public double Of(object part)
    {
        ArgumentNullException.ThrowIfNull(part);
        // A part never hit is whole.
        if(!_taken.TryGetValue(part, out StrongBox<double>? t)) return 1;
        // A part pushed to within rounding of its breaking point is exactly broken.
        return t.Value >= 1 - Rounding ? 0 : Math.Clamp(1 - t.Value, 0, 1);
    }

    /// <summary>
    /// Accounts a share of a part's own strength taken, capped at a whole share and scaled by
    /// <paramref name="scale"/>.
    /// </summary>
    /// <returns>Whether the part is now broken.</returns>
    public bool Hit(object part, double share, double scale)
    {
        ArgumentNullException.ThrowIfNull(part);
        // A share over 1 counts as 1 before scaling; a negative, NaN or infinite amount is dropped
        // below, so damage never goes down.
        double add = Math.Min(share, 1) * scale;
        // The entry is created even when nothing is added, so a zero hit still reports the current
        // state.
        StrongBox<double> t = _taken.GetValue(part, static _ => new StrongBox<double>(0));
        if(double.IsFinite(add) && add > 0) t.Value += add;
        return t.Value >= 1 - Rounding;
    }

    /// <summary>Every part that has taken damage, with its remaining integrity.</summary>
    public IEnumerable<(object Part, double Integrity)> Damaged()
    {
        // Entries still at zero, made by zero hits, are left out.
        foreach(var pair in _taken)
            if(pair.Value.Value > 0) yield return (pair.Key, Of(pair.Key));
    }
}
