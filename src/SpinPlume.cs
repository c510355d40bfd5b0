/*
 * Keeps one particle jet for each spin nozzle of each fired round. It takes emitter handles from
 * EmitterPool the first time a nozzle burns and gives them back once the nozzle stops. Update
 * handles one effect source per call: it places each burning nozzle's jet and queues every other
 * entry of that source for release through a shared scratch list. Sweep drops entries of sources
 * the roster no longer knows, and ReleaseAll returns every handle at once.
 */
using System.Collections.Generic;
using System.Linq;
using KSA;
using KSA.Rendering.Particles;
using Brutal.Numerics;

namespace KSArmory
{
    // One jet per spin motor, riding the fired round. A round's motors stop with its thrust, and the jet is
    // released with them.
    internal sealed class SpinPlume
    {
        private const string PlumeId = "KSArmorySpinPlume";
        /// <summary>
        /// Added to the round's velocity along the nozzle's exhaust axis; that axis is normalised
        /// first, so this alone sets the jet's extra speed.
        /// </summary>
        private const double JetSpeed = 25.0;

        /// <summary>
        /// One burning nozzle's emitters, with the source that started them and the body they were
        /// taken on; Release gives the handles back to that same body.
        /// </summary>
        private sealed class Live
        {
            public required IEffectSource Owner;
            public required Celestial Body;
            public required List<ParticleEmitter<ParticleUpdateData, ParticleRenderData>.Handle> Handles;
        }

        /// <summary>
        /// Keyed by round and nozzle index; an entry exists only while that nozzle's jet holds
        /// emitters.
        /// </summary>
        private readonly Dictionary<(IProjectile Round, int Index), Live> _burning = new();
        /// <summary>
        /// Scratch list of keys to release, filled and cleared within one call; keys may repeat,
        /// because Release ignores keys that are already gone.
        /// </summary>
        private readonly List<(IProjectile Round, int Index)> _finished = new();
        /// <summary>
        /// Static, so it is shared by every instance and by both failure paths in Acquire; at most
        /// one warning is ever logged.
        /// </summary>
        private static bool _warned;

        public void Update(IEffectSource system)
        {
            var spin = system.Profile.ReleaseSpin;

            if (spin != null && system.PlumesEnabled && system.EffectBody != null)
            {
                foreach (var round in system.Rounds)
                {
                    // The attack's motors burn while it flies; what is left of the round drifts on without them.
                    var burning = round.State == ProjectileState.Alive && spin.Burning(round.Age);

                    // Each nozzle has its own key, so a round with three nozzles holds three
                    // entries; nozzles of a round that is not burning are queued even if they
                    // never started.
                    for (var nozzle = 0; nozzle < spin.Nozzles.Length; nozzle++)
                    {
                        if (burning) Follow(round, nozzle, spin.Nozzles[nozzle], system);
                        else _finished.Add((round, nozzle));
                    }
                }
            }

            // Stops when the round is gone, or the system's spin or plumes are switched off.
            foreach (var (key, live) in _burning)
                if (ReferenceEquals(live.Owner, system)
                    && (system.Profile.ReleaseSpin == null || !system.PlumesEnabled
                        || !system.Rounds.Contains(key.Round)))
                    _finished.Add(key);

            // Release runs only after the loops, since removing from _burning while enumerating it
            // would throw.
            foreach (var key in _finished) Release(key);
            _finished.Clear();
        }

        /// <summary>
        /// Update only checks entries of the source it is given, so this catches entries whose
        /// owning source the roster no longer knows.
        /// </summary>
        public void Sweep(WeaponSystems roster)
        {
            foreach (var (key, live) in _burning)
                if (!roster.Knows(live.Owner)) _finished.Add(key);
            foreach (var key in _finished) Release(key);
            _finished.Clear();
        }

        public void ReleaseAll()
        {
            // Gives back every entry's handles without the finishing checks, then empties the map.
            foreach (var live in _burning.Values) EmitterPool.Give(live.Body, live.Handles);
            _burning.Clear();
        }

        // Places the motor's mouth in the body frame the emitters draw in, with the jet along its exhaust on
        // top of the round's own velocity.
        private void Follow(IProjectile round, int index, SpinNozzle nozzle, IEffectSource system)
        {
            // If either lookup fails, nothing is acquired and an existing jet keeps its last
            // placement until a later call succeeds or the nozzle finishes.
            if (!system.TryRoundEffectEcl(round, out var position)) return;
            if (!system.TryRoundAttitudeEcl(round, out var attitude)) return;

            if (!_burning.TryGetValue((round, index), out var live))
            {
                var taken = Acquire(system.EffectBody);
                // With no free emitters the nozzle stays unregistered, so the next Update tries
                // again.
                if (taken == null) return;
                taken.Owner = system;
                live = taken;
                _burning[(round, index)] = live;
            }

            // The body-frame mouth offset and exhaust axis are rotated by the round's attitude
            // into the same frame as its position.
            var mouth = position + attitude * nozzle.MouthBody;
            var exhaust = round.VelocityLocal + Vec.Unit(attitude * nozzle.ExhaustBody) * JetSpeed;
            var toStage = live.Body.GetCce2Ccf();
            // The position is taken relative to the entry's body and then rotated into its frame;
            // the velocity is only rotated, since a direction needs no origin shift.
            var local = (mouth - live.Body.GetPositionEcl()).Transform(toStage);
            var jet = exhaust.Transform(toStage);

            if (!Vec.IsFinite(local)) return;
            // A non-finite position skips the placement entirely, while a non-finite jet falls
            // back to zero velocity so the emitter still moves.
            EmitterPool.Point(live.Handles, EmitterPool.At(live.Body, local, Vec.IsFinite(jet) ? jet : double3.Zero));
        }

        private static Live? Acquire(Celestial? body)
        {
            try
            {
                if (body == null) return null;

                // A null result means the pool has none free for this id on this body.
                var handles = EmitterPool.Take(PlumeId, body);
                if (handles == null)
                {
                    if (!_warned)
                    {
                        _warned = true;
                        Log.Warn($"no free emitters for '{PlumeId}'; spin motors will burn without a jet");
                    }
                    return null;
                }
                // Follow fills in Owner right after this returns.
                return new Live { Owner = null!, Body = body, Handles = handles };
            }
            catch (System.Exception e)
            {
                if (!_warned)
                {
                    _warned = true;
                    Log.Warn("spin plume failed to start: " + e.Message);
                }
                return null;
            }
        }

        private void Release((IProjectile Round, int Index) key)
        {
            // Unknown keys are ignored, so releasing the same key twice does nothing.
            if (!_burning.Remove(key, out var live)) return;
            EmitterPool.Give(live.Body, live.Handles);
        }
    }
}
