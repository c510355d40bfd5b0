using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace KSArmory;

/// <summary>
/// Several radars' pictures folded into one, best contact per target: lower priority first,
/// shorter range breaking ties, and the earlier picture keeping a tie.  Order comes back the way
/// ThreatModel.SortByPriority leaves it.
/// </summary>
internal static class PictureChoice
{
	/// <summary>
	/// Merges the lists in order: a handle an earlier list already answered keeps that list's
	/// contact unless a later one is strictly better -- so the first list wins every tie outright
	/// -- and the merged order is ThreatModel's.
	/// </summary>
	public static void Merge<T>(IReadOnlyList<IReadOnlyList<T>> sets, Func<T, object> handleOf, List<T> into)
		where T : TrackState
	{
		into.Clear();
		// Keyed by the handle's reference.
		var slots = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
		for(int k = 0; k < sets.Count; k++)
		{
			var set = sets[k];
			for(int i = 0; i < set.Count; i++)
			{
				var state = set[i];
				object handle = handleOf(state);
				if(!slots.TryGetValue(handle, out int at))
				{
					// The slot records where the target sits in into, and stays right because into
					// is only appended to or replaced in place until the sort.
					slots[handle] = into.Count;
					into.Add(state);
					continue;
				}
				var held = into[at];
				// Only a strictly better contact replaces the one already held.
				if(state.Priority < held.Priority || (state.Priority == held.Priority && state.Range < held.Range))
					into[at] = state;
			}
		}
		// Sorting runs only after all lists are folded, since sorting earlier would invalidate the
		// slot indices.
		ThreatModel.SortByPriority(into);
	}

	/// <summary>
	/// Which live target the gunner is serving: the best non-friendly contact and the gunner's
	/// held contact, if still present, handed to <see cref="WatchChoice.Choose"/>.
	/// </summary>
	public static int Choose<T>(IReadOnlyList<T> picture, Func<T, object> handleOf, object? held)
		where T : TrackState
	{
		// Both stay -1 when nothing qualifies; WatchChoice.Choose receives -1 in that case.
		int best = -1, kept = -1;
		for(int i = 0; i < picture.Count; i++)
		{
			var state = picture[i];
			// A friendly contact is neither chosen nor kept, even when it is the held handle.
			if(state.Allegiance == Allegiance.Friendly) continue;
			if(best < 0 || Better(state, picture[best])) best = i;
			// Compared by reference, matching the handles merged above.
			if(held != null && handleOf(state) == held) kept = i;
		}
		return WatchChoice.Choose(picture, best, kept);
	}

	/// <summary>Threat before not-a-threat, then priority and range.</summary>
	private static bool Better(TrackState a, TrackState b)
	{
		// A threat always beats a non-threat, whatever its priority or range.
		if(a.IsThreat != b.IsThreat) return a.IsThreat;
		return a.Priority == b.Priority ? a.Range < b.Range : a.Priority < b.Priority;
	}
}
