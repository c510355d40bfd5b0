using System;
using System.Collections.Generic;
using System.Linq;
using Brutal.Numerics;
using KSA;
using KSA.Rendering.Particles;

namespace KSArmory;

internal static class PartFires
{
	private const string FlameId = "KSArmoryPartFire";

	private static readonly float3 SmokeColour = new(0.12f, 0.11f, 0.10f);

	/// <summary>
	/// This caps how many parts hold emitter bundles at once. A part that already holds one keeps
	/// it even at the cap.
	/// </summary>
	public const int MaxLit = 12;

	/// <summary>
	/// Pressure at or below this counts as no air. A fire never starts there, and a part already
	/// burning is put out.
	/// </summary>
	private const double NoAirPascals = 100.0;

	private const double OutOfTheHole = 4.0;

	/// <summary>
	/// Only the first warning is ever logged. Clear does not reset this.
	/// </summary>
	private static bool _warned;

	// =====================================================================================
	// Independent: burn in the air, smoke or not, with no motor at all

	// The same answer the ignition gives for starting a fire at all - propellant on board, in
	// air.
	public static bool CanBurn(Part part)
	{
		// These conditions match the put-out test in Update, so a fire that may start is not put
		// out on the next frame.
		if (!(KsaWorld.TryTankOf(part, out var tank)
			&& KsaWorld.TryTankMassKg(tank, out var mass)
			&& mass > 0.0))
			return false;

		return KsaWorld.TryCraftOf(part, out var craft) && AirAt(craft) > NoAirPascals;
	}

	// Pins a part for drawing the flame, from the ray that found it.
	public static void Pin(Part part, Vehicle v, double3 separation, double3 towardPart)
	{
		var length = Vec.Len(towardPart);
		// The negated form also rejects NaN, which "length <= 0" would let through.
		if (!(length > 0.0))
			return;

		try
		{
			var direction = towardPart / length;
			var m2e = v.GetMatrixAsmb2Ego(separation);
			var ray = new Ray { Origin = double3.Zero, Direction = direction };

			if (!part.FullPart.RayCastEgo(ref m2e, ray, out var distance, out _, out var point, out _, out _, out _,
				out var entered, out _))
				return;
			if (entered is null || distance < 0.0)
				return;

			// The anchor is kept in the frame of the sub-part the ray entered, so the flame moves
			// with it. Outward points from the hit back toward the ray origin.
			Brutal.Numerics.double4x4.Invert(entered.MatrixAsmb2Ego(ref m2e), out var toEntered);
			var origin = ray.Origin.Transform(toEntered);
			if (!Vec.IsFinite(point) || !Vec.IsFinite(origin))
				return;

			_anchors[part] = new Anchor(entered, point, Vec.Unit(origin - point));
		}
		catch
		{
			// No anchor is fine - everything downstream has a fallback point.
		}
	}

	public static void Update(double dt, Config config, bool draw)
	{
		// The fires the world already knew about.
		_scratch.Clear();
		foreach (var entry in PartFire.World.Burning)
			if (entry is Part p)
				_scratch.Add(p);

		foreach (var part in _scratch)
		{
			if (!KsaWorld.TryCraftOf(part, out var craft)
				|| AirAt(craft) <= NoAirPascals
				|| !KsaWorld.TryTankOf(part, out var tank)
				|| !KsaWorld.TryTankMassKg(tank, out var mass)
				|| !(mass > 0.0))
			{
				PutOut(part);
				continue;
			}

			// The structure is gone - from any cause the world records, of any kind.
			if (PartHealth.World.Of(part) <= 0.0)
			{
				PutOut(part);
				continue;
			}

			var cost = PartFire.World.Cost(part, dt);
			// When Hit reports a break, the part is batched per craft and broken after the loop
			// rather than during it.
			if (cost > 0.0 && PartHealth.World.Hit(part, cost, config.DamageScale))
			{
				// The part the fire broke fails off its craft, so its fire goes out.
				if (!_broken.TryGetValue(craft, out var bundle))
					_broken[craft] = bundle = [];
				bundle.Add(part);
				PutOut(part);
				continue;
			}

			if (!draw)
				continue;

			Draw(part, craft, config);
		}

		if (_broken.Count > 0)
			Break();
	}

	public static void Clear()
	{
		// The keys are copied first because Release removes them from _lit.
		foreach (var part in _lit.Keys.ToList())
			Release(part);

		_smoking.Clear();
		_anchors.Clear();
		_broken.Clear();
		PartFire.World.Clear();
	}

	private static void Break()
	{
		// The vehicle solvers are waited for before any craft is destroyed or loses parts.
		KsaWorld.WaitForVehicleSolvers();

		foreach (var (craft, bundle) in _broken)
		{
			if (!KsaWorld.IsAlive(craft))
				continue;

			// When losing the whole bundle is fatal for the craft's part count, the craft is
			// destroyed instead of shedding parts.
			if (KsaWorld.LosingThatManyPartsIsFatal(bundle.Count, KsaWorld.PartCount(craft)))
			{
				Log.Info($"fire destroyed {KsaWorld.DisplayName(craft)}");
				KsaWorld.Destroy(craft, 50f);
				continue;
			}

			Log.Info($"fire burnt {bundle.Count} part(s) off {KsaWorld.DisplayName(craft)}");
			KsaWorld.TryQueuePartFailure(craft, bundle);
		}

		// Emptying the batch means each bundle is acted on only once.
		_broken.Clear();
	}

	private static void PutOut(Part part)
	{
		PartFire.World.PutOut(part);
		Release(part);
		_smoking.Remove(part);
		_anchors.Remove(part);
	}

	private static void Draw(Part part, Vehicle craft, Config config)
	{
		if (craft.Parent is not Celestial body)
			return;

		if (!TryFlameEcl(part, craft, out var flame_ecl, out var outward))
			return;

		// A size that reads as a jet issuing from the part rather than its whole volume.
		if (!KsaWorld.TryPartBox(part, out _, out var box))
			return;

		var ccf = body.GetCce2Ccf();
		var flame_ccf = (flame_ecl - body.GetPositionEcl()).Transform(ccf);
		if (!Vec.IsFinite(flame_ccf))
			return;

		// The size is 0.15 of the smallest box side, clamped. A 2 m side gives 0.3, a 0.4 m side
		// gives 0.08, and a 10 m side gives 0.5.
		var size = Math.Clamp(0.15 * Math.Min(box.X, Math.Min(box.Y, box.Z)), 0.08, 0.5);
		// This is velocity relative to the ground under the flame, plus 4 along outward so
		// particles stream off the part, in body-fixed axes.
		var craft_velocity = (KsaWorld.VelocityEcl(craft) - KsaWorld.GroundVelocityAt(body, flame_ecl)
			+ outward * 4.0).Transform(ccf);
		if (!Vec.IsFinite(craft_velocity))
			craft_velocity = double3.Zero;

		if (Detonation.ParticlesEnabled)
		{
			// Only so many fires are drawn at once.
			if (_lit.ContainsKey(part) || _lit.Count < MaxLit)
			{
				// If Acquire returns null, nothing is drawn this frame and the next frame tries
				// again.
				if (!_lit.TryGetValue(part, out var lit))
					if (Acquire(body) is { } fresh)
						_lit[part] = lit = fresh;

				if (lit is not null)
				{
					// One origin for the whole bundle.
					var origin = EmitterPool.At(body, flame_ccf, craft_velocity);
					for (var i = 0; i < lit.Handles.Count; i++)
					{
						if (lit.Handles[i].TryGet() is not { } emitter)
							continue;

						// The first emitter uses the base size and the others are three times
						// larger, each 2.5 times taller than wide. A size of 0.2 gives 0.2 by 0.5,
						// then 0.6 by 1.5.
						var scale = i == 0 ? 1.0 : 3.0;
						emitter.Origin = origin;
						emitter.ParticleInfo.Size = new float2((float)(size * scale), (float)(size * scale * 2.5));
					}
				}
			}
		}

		// Purely cosmetic, and independent of the flame bundle.
		if (!config.MotorSmoke || !PlumeSmoke.Available)
			return;

		if (!_smoking.TryGetValue(part, out var column))
			_smoking[part] = column = new PlumeSmoke.Strand();

		// Wind is the ground's motion relative to the craft, the reverse of the flame's drift.
		var wind = (KsaWorld.GroundVelocityAt(body, flame_ecl) - KsaWorld.VelocityEcl(craft))
			.Transform(ccf);

		// The smoke begins where the flame does.
		PlumeSmoke.Lay(column, body, flame_ccf, wind, (float)(size * 2.0), (float)(size * 12.0),
			0.6f, SmokeColour);
	}

	// Where, and along what, a fire burns: the pinned point, when a ray has found one, else
	// the centre of the part with no direction.
	private static bool TryFlameEcl(Part part, Vehicle craft, out double3 ecl, out double3 outward)
	{
		outward = double3.Zero;

		if (_anchors.TryGetValue(part, out var anchor)
			&& KsaWorld.TryDrawnPartPointEcl(anchor.SubPart, anchor.Local, out ecl)
			&& KsaWorld.TryDrawnPartPointEcl(anchor.SubPart, anchor.Local + anchor.Outward, out var near))
		{
			outward = Vec.Unit(near - ecl);
			return true;
		}

		ecl = default;
		// When no anchor resolves, the part centre is used and outward stays zero.
		return KsaWorld.TryPartEgo(craft, part, out var centre) && KsaWorld.TryEgoToEcl(centre, out ecl);
	}

	private static double AirAt(Vehicle craft)
		=> craft.Parent is Celestial body ? KsaWorld.AtmosphericPressureAt(body, KsaWorld.PositionEcl(craft)) : 0.0;

	private static Lit? Acquire(Celestial body)
	{
		try
		{
			// A burning part is a patch of material, so a little bundle of emitters is needed
			// to read as fire rather than one hot spot.
			if (EmitterPool.Take(FlameId, body) is not { } handles)
			{
				Warn($"no free emitters for '{FlameId}'; fires will burn unseen");
				return null;
			}

			return new Lit { Body = body, Handles = handles };
		}
		catch (Exception ex)
		{
			Warn($"a fire could not be drawn: {ex.Message}");
			return null;
		}
	}

	private static void Release(Part part)
	{
		if (_lit.Remove(part, out var lit))
			EmitterPool.Give(lit.Body, lit.Handles);
	}

	private static void Warn(string message)
	{
		if (_warned)
			return;
		_warned = true;
		Log.Warn(message);
	}

	private readonly record struct Anchor(Part SubPart, double3 Local, double3 Outward);

	private sealed class Lit
	{
		public required Celestial Body;
		public required List<ParticleEmitter<ParticleUpdateData, ParticleRenderData>.Handle> Handles;
	}

	private static readonly Dictionary<Part, Anchor> _anchors = new(ReferenceEqualityComparer.Instance);

	private static readonly Dictionary<Part, Lit> _lit = new(ReferenceEqualityComparer.Instance);
	private static readonly Dictionary<Part, PlumeSmoke.Strand> _smoking = new(ReferenceEqualityComparer.Instance);
	private static readonly Dictionary<Vehicle, List<Part>> _broken = new(ReferenceEqualityComparer.Instance);
	private static readonly List<Part> _scratch = [];
}
