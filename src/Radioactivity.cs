using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Brutal.Numerics;
using KSA;

namespace KSArmory;

/// <summary>
/// A burst's radiation after its first frame: the prompt pulse that follows the flash, the falling
/// stem's dust, the drifting cloud's edge and, for a burst above the air, the trapped belt it fills.
/// Each source is stepped here and summed by DoseRateAt; the first three die out and their sources are
/// dropped, while the belts are this class's own data, written into the body's magnetosphere as
/// reference shells so that KSA's own dose model reads them.
/// </summary>
internal static class Radioactivity
{
	// The oldest source gives way once this many are live.
	private const int MaxSources = 32;

	// Below this a source has nothing left to contribute.
	private const double NegligibleSvPerSecond = 1e-10;

	// Ten microsieverts an hour: a belt share below this is dropped.
	private const double NegligibleBeltMilliSvPerHour = 0.01;
	// How often the belts' written form is decayed and rebuilt.
	private const double BeltRewriteSeconds = 60;
	private static double _sinceBeltWrite;
	private static double _sinceLog;
	private static bool _cacheUnreachable;
	private const double FissionBeltProtonFraction = 0;

	private static readonly List<Source> _sources = [];
	private static readonly List<Belt> _belts = [];
	// Each written belt list, split into the shells that were there before and the one this class
	// wrote. The snapshot is an immutable array published by volatile write, so a reader never sees a
	// half-built pair.
	private static volatile (List<RadiationBeltReference>, List<RadiationBeltReference>, List<RadiationBeltReference>)[] _split = [];

	// Record a burst. Above the air, or in air too thin to hold a cloud, its fission share also fills a belt.
	public static void Begin(
		Celestial body, double3 burstEcl, double3 burstCcf, double3 groundCcf, double3 up, double3 downwind,
		double chargeKg, double coupling, bool hasAir, bool thin)
	{
		var kt = MushroomCloud.KilotonsFor(chargeKg);
		// Also rejects NaN, which fails every comparison.
		if (!(kt > 0))
		{
			return;
		}
		var atmosphere = KsaWorld.BodyAirOf(body);
		var plume = BurstRadiation.Plume.For(kt, coupling, hasAir);
		// At the cap the oldest source, at index 0 since sources are appended, is dropped to make
		// room for the new one.
		if (_sources.Count >= MaxSources)
		{
			// RemoveAt(0) shifts the whole list, which at 32 entries costs little.
			_sources.RemoveAt(0);
		}
		_sources.Add(new Source
		{
			Body = body, Air = atmosphere, BurstCce = burstEcl - body.GetPositionEcl(),
			GroundCcf = groundCcf, Up = up, Downwind = downwind, Kt = kt,
			Plume = plume, Cloud = hasAir && !thin,
		});
		var density = atmosphere.DensityAt(Vec.Len(burstCcf) - atmosphere.RadiusMetres);
		Log.Info($"radiation: {kt:G3} kt, {plume.FissionKt:G3} kt of it fission; prompt dose " +
			string.Join(", ", new[] { 1000.0, 3000, 10000, 100000 }
				.Select(r => $"{BurstRadiation.PromptDoseSv(kt, r, density * r):G2} Sv at {r / 1000:F0} km")) +
			(plume.Lays
				? $"; fallout {plume.Local:P0} local, {(plume.UnitRate(0, 0) * BurstRadiation.SecondsPerHour):G3} Sv/h " +
					$"at ground zero at H+1, the plume's mean fall {plume.MeanFallSeconds / 60:F0} min"
				: "; no local fallout"));
		// Only bursts with no cloud to hold the debris put their fission yield into a belt.
		if (thin || !hasAir)
		{
			// The source above is recorded first, so a failure inside FillBelt leaves the burst's
			// other radiation in place.
			FillBelt(body, burstCcf, plume.FissionKt);
		}
	}

	// The dose rate of all live sources at an ECL position, guarded per source; a non-finite sum reads as zero.
	public static double DoseRateAt(double3 positionEcl)
	{
		var dose = 0.0;
		foreach (var source in _sources)
		{
			try
			{
				dose += RateFrom(source, positionEcl);
			}
			catch
			{
				// One source with a body reference gone odd must not silence the rest.
			}
		}
		return double.IsFinite(dose) ? dose : 0;
	}

	// One source's rate here: the prompt pulse from the burst point, the fallout laid on the ground
	// below the position behind the air between them, and the drifting cloud's edge from the point
	// the wind carried it to.
	private static double RateFrom(Source source, double3 positionEcl)
	{
		var offset = positionEcl - source.Body.GetPositionEcl();
		var dose = 0.0;
		// The prompt term runs only for ten prompt times after the burst and is skipped after
		// that.
		if (source.Age < 10 * BurstRadiation.PromptSeconds(source.Kt))
		{
			var prompt = BurstRadiation.PromptDoseSv(source.Kt, Vec.Len(offset - source.BurstCce),
				BurstRadiation.Column(source.Air, source.BurstCce, offset, 16));
			dose += BurstRadiation.PromptRate(prompt, source.Kt, source.Age);
		}
		// Ground and wind vectors are in the body-fixed frame, so the offset is turned into it
		// with the body's current rotation.
		var offsetCcf = offset.Transform(source.Body.GetCce2Ccf());
		var groundRange = Vec.Len(source.GroundCcf);
		var direction = Vec.Unit(offsetCcf);
		if (source.Plume.Lays)
		{
			var downwindOffset = Vec.Dot(direction, source.Downwind);
			// The part of the direction that is neither up nor downwind; multiplied by the ground
			// radius it gives the crosswind distance.
			var transverse = direction - source.Up * Vec.Dot(direction, source.Up) - source.Downwind * downwindOffset;
			// The height above the ground point's radius, never below it.
			var over = Math.Max(Vec.Len(offsetCcf) - groundRange, 0);
			var height = groundRange - source.Air.RadiusMetres;
			// The air between the ground and that height; none where the body has no air.
			var shield = source.Air.HasAir
				? source.Air.ColumnAbove(height) - source.Air.ColumnAbove(height + over)
				: 0;
			dose += source.Plume.GroundRate(
				downwindOffset * groundRange, Vec.Len(transverse) * groundRange, source.Age) * BurstRadiation.GammaThrough(shield);
		}
		if (source.Cloud)
		{
			var (downwind, height, radius) = source.Plume.Cloud(source.Kt, source.Age);
			// The cloud edge is carried downwind and lifted to the height of its centre above the
			// ground point's radius.
			var edge = Vec.Unit(source.GroundCcf + source.Downwind * downwind) * (groundRange + height);
			var beyond = Vec.Len(offsetCcf - edge);
			dose += BurstRadiation.CloudRate(source.Plume.AloftKt(source.Age), source.Age, beyond, radius,
				BurstRadiation.Column(source.Air, edge, offsetCcf, 8));
		}
		return dose;
	}

	// Step the sources and the belts, and once a simulated minute rewrite the belts' reference shells.
	public static void Update(double dtSim)
	{
		// A negative or non-finite step counts as zero, so ages never run backwards or turn NaN.
		var dt = double.IsFinite(dtSim) ? Math.Max(dtSim, 0) : 0;
		// Walk backwards so RemoveAt does not skip the source that moves into the freed slot.
		for (var i = _sources.Count - 1; i >= 0; i--)
		{
			_sources[i].Age += dt;
			if (Spent(_sources[i]))
			{
				_sources.RemoveAt(i);
			}
		}
		// Time with no belt to age is not kept, or a belt filled later would take it as its age.
		_sinceBeltWrite = _belts.Count > 0 ? _sinceBeltWrite + dt : 0;
		if (_belts.Count > 0 && _sinceBeltWrite >= BeltRewriteSeconds)
		{
			foreach (var belt in _belts)
			{
				foreach (var share in belt.Shares)
				{
					// Shares age in whole rewrite steps. The time is added only here, so a share's
					// Now lags by up to one rewrite interval.
					share.Age += _sinceBeltWrite;
				}
			}
			// Reset only after the ages are advanced, or that interval's decay would be lost.
			_sinceBeltWrite = 0;
			WriteBelts();
		}
		_sinceLog += dt;
		if (_sources.Count > 0 && _sinceLog >= 10)
		{
			_sinceLog = 0;
			var craft = KsaWorld.ControlledVehicle;
			if (craft != null && !craft.IsDisposed)
			{
				var here = DoseRateAt(craft.GetPositionEcl());
				Log.Debug(() =>
					$"radiation: {here * BurstRadiation.SecondsPerHour * 1000:G3} mSv/h from {_sources.Count} burst(s) at {craft.Id}");
			}
		}
	}

	// Finished: past the prompt window and the first minute, with its fallout and cloud both below
	// a negligible rate.
	private static bool Spent(Source source) => source.Age >= 10 * BurstRadiation.PromptSeconds(source.Kt)
		&& source.Age >= BeltRewriteSeconds && source.Plume.UnitRate(0, 0) * BurstRadiation.Decay(source.Age) < NegligibleSvPerSecond
		&& (!source.Cloud || BurstRadiation.CloudRate(source.Plume.AloftKt(source.Age), source.Age, 0,
				source.Plume.Cloud(source.Kt, source.Age).Radius, 0) < NegligibleSvPerSecond);

	// Finds the split of a belt list this class has written into: the shells that were there before,
	// and its own.
	public static bool TrySplitBelts(
		List<RadiationBeltReference> belts,
		[NotNullWhen(true)] out List<RadiationBeltReference>? natural, [NotNullWhen(true)] out List<RadiationBeltReference>? ours)
	{
		foreach (var pair in _split)
		{
			var (field, fieldNatural, fieldOurs) = pair;
			if (ReferenceEquals(field, belts))
			{
				natural = fieldNatural;
				ours = fieldOurs;
				return true;
			}
		}
		natural = null;
		ours = null;
		return false;
	}

	private static void FillBelt(Celestial body, double3 burstCcf, double fissionKt)
	{
		try
		{
			var field = body.BodyTemplate?.MagnetosphereReference;
			if (field == null || field.Belts == null || field.Belts.Count == 0)
			{
				return; // A body with no belts: the deposit still happened; there is just nothing to fill.
			}
			var l = KSA.Radiation.ComputeL(field.ToMag(burstCcf), body.MeanRadius, out _);
			var peak = BurstRadiation.BeltPeakMilliSvPerHour(fissionKt, l);
			// A NaN L would also give a NaN peak. Both must be checked before a share is stored,
			// since one NaN would spoil the belt's weighted mean.
			if (!double.IsFinite(l) || !(peak > NegligibleBeltMilliSvPerHour))
			{
				return;
			}
			// Bursts under the same magnetosphere share one Belt, and so one written shell.
			var belt = _belts.Find(b => ReferenceEquals(b.Field, field));
			if (belt == null)
			{
				belt = new Belt { Field = field };
				_belts.Add(belt);
			}
			belt.Shares.Add(new BeltShare
			{
				L = l, Width = BurstRadiation.BeltWidth(l), PeakMilliSvPerHour = peak,
				LifeSeconds = BurstRadiation.BeltLifeSeconds(l),
			});
			WriteBelts();
			Log.Info($"radiation: the burst fills a belt round {body.Id} at L {l:F2}, {peak:G3} mSv/h at its peak, " +
				$"holding for {BurstRadiation.BeltLifeSeconds(l) / 86400:F0} days");
		}
		catch (Exception caught)
		{
			// The deposit before this already stands; a belt that cannot be filled is a smaller failure
			// than a burst that logged as not happening at all.
			Log.Warn("radiation: could not fill a belt (" + caught.Message + ")");
		}
	}

	// One reference shell per belt, its L and half-width the flux-weighted mean and spread of what its
	// shares still hold; spent shares and empty belts are dropped.
	private static void WriteBelts()
	{
		for (var i = _belts.Count - 1; i >= 0; i--)
		{
			var belt = _belts[i];
			belt.Shares.RemoveAll(s => s.Now < NegligibleBeltMilliSvPerHour);
			if (belt.Written is { } old)
			{
				// Remove the previous shell before the shares are checked, so a belt whose shares
				// all decayed leaves nothing of this class in the magnetosphere.
				belt.Field.Belts.Remove(old);
			}
			belt.Written = null;
			if (belt.Shares.Count == 0)
			{
				_belts.RemoveAt(i);
				continue;
			}
			var weight = belt.Shares.Sum(s => s.Now);
			// Flux-weighted mean L. Weight is positive here: every share left after the RemoveAll
			// is at least the negligible rate, and at least one remains.
			var l = belt.Shares.Sum(s => s.Now * s.L) / weight;
			// One flux-weighted sum of each share's own width squared plus its offset from the mean
			// squared, then the one square root.
			var width = Math.Sqrt(belt.Shares.Sum(s => s.Now * (s.Width * s.Width + (s.L - l) * (s.L - l))) / weight);
			belt.Written = new RadiationBeltReference(l, width, weight, FissionBeltProtonFraction);
			belt.Field.Belts.Add(belt.Written);
		}
		// The belts' pairs, rebuilt now: this class's own shell is told from the others by reference.
		_split = _belts.Where(b => b.Written is not null)
			.Select(b => (b.Field.Belts, b.Field.Belts.Where(r => !ReferenceEquals(r, b.Written)).ToList(), new List<RadiationBeltReference> { b.Written! }))
			.ToArray();
		// The shells just changed, so cached orbit averages built against the old ones must be
		// dropped or they go on reading them.
		ForgetOrbitAverage();
	}

	// Drops the magnetosphere KSA's orbit dose averages hold, so that their next read rebuilds against
	// the rewritten belts.
	private static void ForgetOrbitAverage()
	{
		// After one failure reflection is not tried again, which keeps the warning from repeating
		// every rewrite.
		if (_cacheUnreachable)
		{
			return; // KSA changed its own fields: the gauge and crew read the belts as they were until the orbit changes.
		}
		try
		{
			var cache = typeof(KSA.Program).GetField("_orbitDoseAverageCache", BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null);
			var magnetosphere = cache?.GetType().GetField("_magnetosphere", BindingFlags.Instance | BindingFlags.NonPublic);
			var vehicleCache = typeof(Vehicle).GetField("_orbitDoseAverageCache", BindingFlags.Instance | BindingFlags.NonPublic);
			if (cache == null || magnetosphere == null || vehicleCache == null)
			{
				// Throwing here sends a partial lookup to the same one-time fallback as any other
				// failure.
				throw new MissingFieldException("an OrbitDoseAverageCache._magnetosphere");
			}
			// Clearing _magnetosphere is taken to make the cache rebuild on its next read, as the
			// comment on this method states.
			magnetosphere.SetValue(cache, null);
			var burnCache = typeof(KSA.Program).GetField("_burnOrbitDoseAverageCache", BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null);
			if (burnCache != null)
			{
				magnetosphere.SetValue(burnCache, null);
			}
			foreach (var vehicle in KsaWorld.Vehicles)
			{
				var own = vehicleCache.GetValue(vehicle);
				if (own != null)
				{
					magnetosphere.SetValue(own, null);
				}
			}
		}
		catch (Exception caught)
		{
			_cacheUnreachable = true;
			Log.Warn("radiation: KSA's orbit dose averages cannot be refreshed, so the gauge and crew at warp see a filled or emptied belt only once the orbit changes (" + caught.Message + ")");
		}
	}

	// Removes the live dose sources and this class's belt shells from KSA's magnetospheres.
	public static void Clear()
	{
		_sources.Clear();
		foreach (var belt in _belts)
		{
			if (belt.Written is { } shell)
			{
				belt.Field.Belts.Remove(shell);
			}
		}
		// The snapshot is emptied before the belts are cleared, so TrySplitBelts never returns a
		// pair for a shell that was already removed.
		_split = [];
		if (_belts.Count > 0)
		{
			ForgetOrbitAverage();
		}
		_belts.Clear();
		_sinceBeltWrite = 0;
	}

	private sealed class Source
	{
		public required Celestial Body;
		public required BodyAir Air;
		public required double3 BurstCce;
		public required double3 GroundCcf;
		public required double3 Up;
		public required double3 Downwind;
		public required double Kt;
		public required BurstRadiation.Plume Plume;
		public required bool Cloud;
		public double Age;
	}

	private sealed class BeltShare
	{
		public required double L;
		public required double Width;
		public required double PeakMilliSvPerHour;
		public required double LifeSeconds;
		public double Age;

		/// <summary>
		/// Exponential decay with LifeSeconds as the e-folding time: after one life a share holds
		/// about 37% of its peak.
		/// </summary>
		public double Now => PeakMilliSvPerHour * Math.Exp(-Age / LifeSeconds);
	}

	private sealed class Belt
	{
		public required MagnetosphereReference Field;
		public RadiationBeltReference? Written;
		public readonly List<BeltShare> Shares = [];
	}
}
