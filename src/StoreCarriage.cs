/*
 * Shows or hides carriage sub-parts by scaling them, so a mount looks empty or loaded. In the
 * editor, Update walks the edited parts and every unattached tree and stops there; in flight, it
 * walks each live vehicle's parts. The weapons rail shows its carriage only while its store
 * connector is empty. Launcher and optic parts show theirs only while they have a tree parent.
 */
using System;
using Brutal.Numerics;
using KSA;

namespace KSArmory
{
    // Whether the store rail shows the weapon it carries.
    internal static class StoreCarriage
    {
        public const string WeaponsRailId = "KSArmory_Prefab_WeaponsRail";

        // Sub-part marker of the rail's empty carriage.
        private const string RailCarriageMarker = "WeaponsRail_Carriage";

        // Where the weapon parts join the store.
        private const string StationConnector = "_wrConnectorStore";

        /// <summary>
        /// Marked sub-parts are either full size or shrunk to a thousandth, and they stay in place.
        /// </summary>
        private static readonly double3 Shown = new(1.0, 1.0, 1.0);
        private static readonly double3 Hidden = new(0.001, 0.001, 0.001);

        /// <summary>
        /// Only the first exception Update catches is logged; later ones are swallowed silently.
        /// </summary>
        private static bool _warned;

        public static void Update()
        {
            try
            {
                var editor = Program.Editor;
                if (editor != null)
                {
                    Visit(editor.EditingSpace.AllParts, inEditor: true);
                    foreach (var tree in editor.UnattachedPartTrees) Visit(tree.Parts, inEditor: true);
                    // Returns here so that parts in the editor are never also handled as flight
                    // vehicles.
                    return;
                }

                if (!KsaWorld.InFlightScene) return;
                foreach (var vehicle in KsaWorld.Vehicles)
                    if (KsaWorld.IsAlive(vehicle)) Visit(vehicle.Parts.Parts, inEditor: false);
            }
            catch (Exception e)
            {
                if (_warned) return;
                _warned = true;
                Log.Warn($"store carriage: {e.GetType().Name}: {e.Message}");
            }
        }

        private static void Visit(ReadOnlySpan<Part> parts, bool inEditor)
        {
            for (var i = 0; i < parts.Length; i++)
            {
                var part = parts[i];
                var id = part?.Template?.Id;
                if (id == null) continue;

                if (id == WeaponsRailId)
                {
                    // Loaded when any connector with the store id has a connection; for example, a
                    // weapon attached to the rail hides the carriage.
                    var loaded = false;
                    foreach (var connector in part!.Connectors)
                        if (connector.Id == StationConnector && connector.Connection != null) loaded = true;

                    // Logs only when Show reports a change, so a steady state writes nothing.
                    if (Show(part, RailCarriageMarker, shown: !loaded, inEditor))
                        Log.Info($"weapon mount {(loaded ? "hidden under the store on it" : "shown, empty")}"
                            + (inEditor ? " (editor)" : ""));
                    continue;
                }

                // A part holds one kind, so at most one of these names it.
                var marker = Catalogue.LauncherForPart(id)?.CarriageMarker
                             ?? Catalogue.OpticForPart(id)?.CarriageMarker;
                // A missing or empty marker leaves the part alone; a part with no tree parent has
                // its carriage hidden.
                if (marker is { Length: > 0 }) Show(part!, marker, shown: part!.TreeParent != null, inEditor);
            }
        }

        // Purely cosmetic. Returns whether anything changed.
        private static bool Show(Part part, string marker, bool shown, bool inEditor)
        {
            var scale = shown ? Shown : Hidden;
            var changed = false;

            foreach (var subPart in part.SubParts)
            {
                var subId = subPart.Id;
                // Matching is by ordinal substring, so every sub-part whose id contains the marker
                // is scaled.
                if (subId == null || !subId.Contains(marker, StringComparison.Ordinal)) continue;
                // A sub-part already at the target scale counts as no change, which keeps the
                // return value false and the log quiet.
                if (subPart.Scale.Equals(scale)) continue;

                subPart.Scale = scale;
                changed = true;
            }

            // Bounds are recomputed only in the editor, and only after a real change.
            if (changed && inEditor) part.UpdateBounds();
            return changed;
        }
    }
}
