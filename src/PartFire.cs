using System;
using System.Collections.Generic;

namespace KSArmory;

/// <summary>
/// Burning parts: who is burning, and at what rate.  Once alight, a part burns at a rate drawn
/// between <see cref="SlowestPerSecond"/> and <see cref="FastestPerSecond"/> of the part per
/// second until <see cref="PutOut"/> or <see cref="Clear"/>.
/// </summary>
internal sealed class PartFire
{
	/// <summary>Keyed by the part's reference.</summary>
	private readonly Dictionary<object, double> _burning =
		new Dictionary<object, double>(ReferenceEqualityComparer.Instance);

	public static PartFire World { get; } = new PartFire();

	/// <summary>
	/// How much of the part burns each second, at the slowest and the fastest heat.
	/// </summary>
	public const double SlowestPerSecond = 0.01;
	public const double FastestPerSecond = 0.05;

	/// <summary>
	/// The chance a secondary blast lights what it reaches.
	/// </summary>
	public const double FlashoverChance = 0.2;

	public int Count => _burning.Count;
	public IEnumerable<object> Burning => _burning.Keys;
	public bool IsBurning(object part) => _burning.ContainsKey(part);

	/// <summary>
	/// The chance at least one of <paramref name="hits"/> blast outcomes ignites a part, each
	/// trying a <paramref name="perHit"/> independent chance: the complement of all of them
	/// missing.
	/// </summary>
	public static double IgnitionChance(int hits, double perHit)
	{
		// The negated test also sends NaN to zero, and perHit is capped at 1 so the base never
		// goes negative; for example 3 hits at 0.2 give 1 - 0.8^3 = 0.488.
		return hits <= 0 || !(perHit > 0)
			? 0d
			: 1d - Math.Pow(1d - Math.Min(perHit, 1d), hits);
	}

	/// <summary>
	/// Tries to light <paramref name="part"/> -- never a part already alight.
	/// </summary>
	public bool TryIgnite(object part, double chance, Random dice)
	{
		ArgumentNullException.ThrowIfNull(part);
		ArgumentNullException.ThrowIfNull(dice);
		// A part already alight keeps its first rate, and no dice are thrown for it.
		if (_burning.ContainsKey(part)) return false;
		// A chance of 1 or more always lights, since NextDouble stays under 1.
		if (!(chance > 0) || dice.NextDouble() >= chance) return false;
		// The rate falls in [0.01, 0.05); a second draw is taken, separate from the ignition roll.
		_burning[part] = SlowestPerSecond + dice.NextDouble() * (FastestPerSecond - SlowestPerSecond);
		return true;
	}

	/// <summary>
	/// How much of the part the fire takes over <paramref name="seconds"/>.  Nothing for a part
	/// not alight, or for no time.
	/// </summary>
	public double Cost(object part, double seconds)
	{
		// The negated test also treats NaN seconds as no time.
		if (!(seconds > 0) || !_burning.TryGetValue(part, out double rate))
			return 0;
		return rate * seconds;
	}

	/// <summary>
	/// Takes the part's fire out.
	/// </summary>
	public void PutOut(object part) => _burning.Remove(part);

	public void Clear() => _burning.Clear();
}
