using System;
using System.Reflection;
using HarmonyLib;
using KSA;

namespace KSArmory
{
    // KSA has no per-save event that Armory could use to handle saves. So KSA's save code is hooked
    // instead: UncompressedSave.Load() and Make(string) get postfixes that record the save in use.
    //
    // When hooking fails, settings follow the save list's selection. The postfixes swallow every
    // exception so they can never unwind KSA's own save code.
    internal static class SaveHook
    {
        private const string HarmonyId = "com.sydabex.ksarmory.save";

        private static Harmony _harmony;
        private static bool _saved;

        // True when both methods were found and patched. False: settings follow the save list's selection.
        public static bool Installed { get; private set; }

        // Id of the save last loaded or made in this session. null: unknown.
        public static string OpenSaveId { get; private set; }

        // Reads and clears the save-made flag stamped by Make(string).
        public static bool ConsumeSaved()
        {
            if (!_saved)
            {
                return false;
            }

            // Cleared on read, so one Make(string) is reported to one caller only; two makes
            // before a read still give a single true.
            _saved = false;
            return true;
        }

        // Patches Load and Make; does nothing when already installed. Never throws.
        public static void Install()
        {
            if (Installed)
            {
                return;
            }

            try
            {
                MethodInfo load = AccessTools.Method(typeof(UncompressedSave), nameof(UncompressedSave.Load), Type.EmptyTypes);
                // The parameter types pick the exact overload, so a Make with another signature is
                // not matched.
                MethodInfo make = AccessTools.Method(typeof(UncompressedSave), nameof(UncompressedSave.Make), [typeof(string)]);
                // Both methods must be found before anything is patched; patching only one would
                // leave OpenSaveId set by one path and never by the other.
                if (load == null || make == null)
                {
                    Log.Warn("saves are not seen: KSA has no UncompressedSave.Load() or Make(string) to hook -- settings follow the save list's selection");
                    return;
                }

                _harmony = new Harmony(HarmonyId);
                _harmony.Patch(load, postfix: new HarmonyMethod(typeof(SaveHook).GetMethod(nameof(AfterLoad), BindingFlags.Static | BindingFlags.NonPublic)));
                _harmony.Patch(make, postfix: new HarmonyMethod(typeof(SaveHook).GetMethod(nameof(AfterMake), BindingFlags.Static | BindingFlags.NonPublic)));
                // Set only after both Patch calls return; if the second throws, Installed stays
                // false although Load may already be patched.
                Installed = true;
                Log.Info("saves are seen, via UncompressedSave.Load and Make");
            }
            catch (Exception ex)
            {
                Log.Warn($"could not hook saving; settings follow the save list's selection ({ex.Message})");
            }
        }

        // Unpatches everything added under Armory's harmony id and clears the recorded state. Never throws.
        public static void Remove()
        {
            try
            {
                // UnpatchAll is given the id, so only patches made under Armory's own Harmony id
                // are removed and other add-ons' patches on the same methods stay.
                _harmony?.UnpatchAll(HarmonyId);
            }
            catch (Exception ex)
            {
                Log.Warn($"could not remove the save hook: {ex.Message}");
            }

            // State is cleared even when unpatching threw, so a later Install() starts over
            // instead of returning early on a stale Installed flag.
            _harmony = null;
            Installed = false;
            OpenSaveId = null;
            _saved = false;
        }

        // Postfixes must never throw into KSA's save code: everything here is wrapped.
        // Harmony fills __instance and __result by name.

        // Records the id of the save just loaded.
        private static void AfterLoad(UncompressedSave __instance)
        {
            try
            {
                OpenSaveId = __instance.Id;
            }
            catch
            {
            }
        }

        // Records the id of the save just made and flags that a save was made.
        private static void AfterMake(GameSave __result)
        {
            try
            {
                // Make(string) can return null; then the previous OpenSaveId and flag are kept
                // unchanged.
                if (__result == null)
                {
                    return;
                }

                OpenSaveId = __result.Id;
                _saved = true;
            }
            catch
            {
            }
        }

        // Never called: it refers to Load() and Make(string) directly, so a change to either
        // signature breaks the build instead of the hook failing only at run time.
        private static void PinTheSignature(UncompressedSave save)
        {
            save.Load();
            UncompressedSave.Make(string.Empty);
        }
    }
}
