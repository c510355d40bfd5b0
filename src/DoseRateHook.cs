using System;
using System.Collections.Generic;

using Brutal.Numerics;

using HarmonyLib;

using KSA;

namespace KSArmory
{
    /// <summary>
    /// Adds a burst's dose to KSA's own dose rate, so its radiation gauge and its
    /// crew's health see it. KSA computes that from a body and a position, so
    /// there's nothing to subclass; this is the one place left to postfix.
    /// </summary>
    internal static class DoseRateHook
    {
        private const string HarmonyId = "com.sydabex.ksarmory.doserate";

        private static Harmony _harmony;

        /// <summary>
        /// Whether <see cref="Radiation.ComputeBeltDoseRate"/> is being called from
        /// our own postfix, so the prefix leaves its list alone.
        /// </summary>
        [ThreadStatic]
        private static bool _ownBelts;

        /// <summary>Whether the hook went in. Without it a burst is sensed but never dosed.</summary>
        public static bool Installed { get; private set; }

        public static void Install()
        {
            // Calling Install twice would register the postfix a second time and double the burst
            // dose.
            if (Installed) return;

            try
            {
                var target = AccessTools.Method(typeof(Radiation), "ComputeDoseRates",
                    new[] { typeof(IParentBody), typeof(double3), typeof(double3), typeof(double) });
                // Returns with Installed still false, so the belt split is never attempted.
                if (target == null)
                {
                    Log.Warn("radiation: KSA has no Radiation.ComputeDoseRates to hook; its gauge and crew will not feel bursts");
                    return;
                }

                var post = typeof(DoseRateHook).GetMethod("AfterDoseRates",
                    System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);

                _harmony = new Harmony(HarmonyId);
                _harmony.Patch(target, postfix: new HarmonyMethod(post));
                Installed = true;

                Log.Info("radiation: bursts reach KSA's dose gauge and crew, via Radiation.ComputeDoseRates");
                // The belt split is tried only after the dose postfix is in. If the split fails,
                // Installed stays true, because bursts are still dosed.
                InstallBeltSplit(_harmony);
            }
            catch (Exception ex)
            {
                Log.Warn($"radiation: could not hook KSA's dose rate; its gauge and crew will not feel bursts ({ex.Message})");
            }
        }

        /// <summary>
        /// Gives a burst's belt its own scale on top of KSA's. Left alone, a burst's
        /// belt would be scaled by <c>ComputeBeltDoseRate</c>'s doseFactor like the
        /// body's own belts; the prefix takes it out of the list and the postfix
        /// adds its dose back with a factor of one.
        /// </summary>
        private static void InstallBeltSplit(Harmony harmony)
        {
            try
            {
                var target = AccessTools.Method(typeof(Radiation), "ComputeBeltDoseRate",
                    new[] { typeof(List<RadiationBeltReference>), typeof(double), typeof(double), typeof(double), typeof(double) });
                if (target == null)
                {
                    Log.Warn("radiation: KSA has no Radiation.ComputeBeltDoseRate to hook; a burst's belt above the natural ones takes their storm scaling");
                    return;
                }

                var prefix = typeof(DoseRateHook).GetMethod("BeforeBelts",
                    System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
                var post = typeof(DoseRateHook).GetMethod("AfterBelts",
                    System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);

                // Positional arguments: prefix first, then postfix.
                harmony.Patch(target, new HarmonyMethod(prefix), new HarmonyMethod(post));

                Log.Info("radiation: storms scale a body's own outer belt, not a burst's, via Radiation.ComputeBeltDoseRate");
            }
            catch (Exception ex)
            {
                Log.Warn($"radiation: could not split a burst's belts from the natural ones ({ex.Message})");
            }
        }

        public static void Remove()
        {
            // Both patches were made under this id, so this one call removes the dose postfix and
            // the belt split together.
            try { _harmony?.UnpatchAll(HarmonyId); }
            catch (Exception ex) { Log.Warn($"could not remove the dose-rate hook: {ex.Message}"); }

            // Reset even if unpatching threw, so a later Install starts over instead of returning
            // early.
            _harmony = null;
            Installed = false;
        }

        /// <summary>
        /// Adds what a burst gives at this position to KSA's cosmic dose rate. It
        /// depends on the position alone, not on the body.
        /// </summary>
        private static void AfterDoseRates(double3 positionEcl, ref DoseRates __result)
        {
            try
            {
                double cosmic = Radioactivity.DoseRateAt(positionEcl);
                // Written as !(x > 0) so NaN, zero and negative rates are all skipped and never
                // reach the result.
                if (!(cosmic > 0d)) return;

                // Only Cosmic changes; the other dose rates KSA returned are carried over.
                __result = __result with { Cosmic = __result.Cosmic + new SievertsPerSecond(cosmic) };
            }
            catch
            {
                // Adding another body's fallout must never blank the figures we
                // already computed, so a failure here leaves KSA's answer alone.
            }
        }

        private static DoseRates PinTheSignature(IParentBody parent)
            => Radiation.ComputeDoseRates(parent, double3.Zero, double3.Zero, double.NaN);

        /// <summary>
        /// Hands <c>ComputeBeltDoseRate</c> the body's own belts and keeps the
        /// burst's belts for the postfix. The flag keeps the second pass from
        /// splitting its own list.
        /// </summary>
        private static void BeforeBelts(ref List<RadiationBeltReference> belts, ref List<RadiationBeltReference> __state)
        {
            // Cleared before the try, so a throw in the split leaves it null and the postfix adds
            // nothing.
            __state = null;
            try
            {
                // When the list cannot be split, belts stays as given and KSA scales the whole
                // list as usual.
                if (_ownBelts || !Radioactivity.TrySplitBelts(belts, out var natural, out var burst)) return;
                belts = natural;
                __state = burst;
            }
            catch
            {
                // Falling back to the full list keeps the belt earning KSA's storm
                // scaling, which is what it had before this patch.
            }
        }

        private static void AfterBelts(ref BeltDoseRate __result, double l, double sinLatitude,
            double mirrorAltitude, List<RadiationBeltReference> __state)
        {
            // A null state means no split happened and KSA's result already covers every belt.
            if (__state == null) return;

            // The flag makes the prefix pass this nested call's list through unsplit, so the burst
            // belts are not split off a second time. It is thread-static, so a call on another
            // thread is not affected.
            _ownBelts = true;
            try
            {
                // A factor of one leaves the burst belts out of the doseFactor scaling, and their
                // dose is added to what KSA computed for the natural belts alone.
                __result += Radiation.ComputeBeltDoseRate(__state, l, sinLatitude, mirrorAltitude, 1d);
            }
            catch
            {
                // The belt then gets the storm scaling KSA applied, which is what it had before.
            }
            finally { _ownBelts = false; }
        }
    }
}
