/*
 * Finds and removes wall sweeps and reveals, both those defined in a wall type's vertically
 * compound structure and standalone WallSweep elements hosted on the wall. HasSweepsOrReveals
 * checks the type first and searches hosted elements only when the type has none.
 * RemoveSweepsAndReveals runs only when the static switch or its argument is set. It clears the
 * wall and each wall joined to its ends, and reports whether anything was removed. Its deletes and
 * type edits change the document, which must therefore be modifiable.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;


using BelveTra.CollectionExtensions;

namespace BelveTra.ElementUtils.WallUtils
{

    public static class WallSweepUtils
    {
        /// <summary>
        /// Shared across all callers: when true, every RemoveSweepsAndReveals call removes,
        /// whatever its argument.
        /// </summary>
        public static bool CheckForWallSeepsAndReveals = false;

        /// <summary>
        /// Keeps only WallSweep elements whose host ids include this wall's id. A null wall gives
        /// an empty list.
        /// </summary>
        public static List<WallSweep> GetSweepsOrRevealsInstances(HostObject wall)
        {
            var sweepsOrRevealsInstances = new List<WallSweep>();
            if (wall != null)
            {
                var sweeps = wall.GetFilteredElementCollectorByBoundingBoxXYZ(true).OfClass(typeof(WallSweep)).ToElements();
                foreach (var sweep in sweeps.Cast<WallSweep>())
                {
                    if (sweep.GetHostIds().Contains(wall.Id))
                    {
                        sweepsOrRevealsInstances.Add(sweep);
                    }
                }
            }
            return sweepsOrRevealsInstances;
        }

        /// <summary>
        /// Sweeps or reveals defined in the type give true without searching hosted elements. A
        /// null wall gives false.
        /// </summary>
        public static bool HasSweepsOrReveals(Wall wall)
        {
            var hasSweepsOrReveals = false;
            if (wall != null)
            {
                var wallType = ElementInfoUtils.GetObjectTypeAsElement(wall, null) as HostObjAttributes;
                var cs = CompoundStructureLayerUtils.GetCompoundStructure(wallType);
                if (cs != null && cs.IsVerticallyCompound)
                {
                    hasSweepsOrReveals = cs.GetWallSweepsInfo(WallSweepType.Sweep).Any() || cs.GetWallSweepsInfo(WallSweepType.Reveal).Any();
                }

                if(!hasSweepsOrReveals)
                {
                    hasSweepsOrReveals = GetSweepsOrRevealsInstances(wall).Any();
                }
            }
            return hasSweepsOrReveals;
        }

        public static bool RemoveSweepsAndReveals(this HostObject wall, bool checkForWallSeepsAndReveals = false)
        {
            var sweepsRemoved = false;
            try
            {
                // sweepsRemoved is OR-combined over the wall and its joined walls, so true means
                // at least one of them lost something. An exception ends the work early, and the
                // value recorded so far is returned.
                if (CheckForWallSeepsAndReveals || checkForWallSeepsAndReveals)
                {
                    sweepsRemoved = RemoveInstanceAndTypeSweepsReveals(wall);
                    var joinedWalls = WallUtilities.GetJoinedWallsToEnds(wall);
                    joinedWalls.ForEachExt((HostObject joinedWall) =>
                    {
                        var sweepsRemoved1 = RemoveInstanceAndTypeSweepsReveals(joinedWall);
                        sweepsRemoved = sweepsRemoved || sweepsRemoved1;
                    });
                }
            }
            catch { }

            return sweepsRemoved;
        }

        private static bool RemoveInstanceAndTypeSweepsReveals(HostObject wall)
        {
            if (wall != null)
            {
                var typeRevealSweepsRemoved = RemoveCompoundStructureSweepsReveals(wall);
                var instanceSweepsOrReveals = RemoveSweepsOrRevealsInstances(wall);

                return typeRevealSweepsRemoved || instanceSweepsOrReveals;
            }
            return false;
        }

        /// <summary>
        /// Returns true whenever the first query finds hosted sweeps. After regeneration the wall
        /// is queried again, and anything still hosted is deleted in a second pass.
        /// </summary>
        private static bool RemoveSweepsOrRevealsInstances(HostObject wall)
        {
            var sweepsOrRevealsInstanceRemoved = false;
            if (wall != null)
            {
                var sweepsOrRevealsInstances = GetSweepsOrRevealsInstances(wall);
                if (sweepsOrRevealsInstances.Any())
                {
                    sweepsOrRevealsInstanceRemoved = true;
                    DocumentUtils.DeleteElements(sweepsOrRevealsInstances, wall.Document);
                    wall.Document.Regenerate();
                    sweepsOrRevealsInstances = GetSweepsOrRevealsInstances(wall);
                    if (sweepsOrRevealsInstances.Any())
                    {
                        DocumentUtils.DeleteElements(sweepsOrRevealsInstances, wall.Document);
                    }
                }
            }
            return sweepsOrRevealsInstanceRemoved;
        }

        /// <summary>
        /// The flag is read before clearing, and the structure is written back only when it had
        /// sweeps or reveals, so types without them are not rewritten. Writing the structure
        /// changes the wall type, so every wall of that type loses them, not only this one.
        /// </summary>
        private static bool RemoveCompoundStructureSweepsReveals(HostObject wall)
        {
            var typeSweepsRevealsRemoved = false;
            if (wall != null)
            {
                var wallType = ElementInfoUtils.GetObjectTypeAsElement(wall, null) as HostObjAttributes;
                var cs = CompoundStructureLayerUtils.GetCompoundStructure(wallType);
                if (cs != null && cs.IsVerticallyCompound)
                {
                    typeSweepsRevealsRemoved = cs.GetWallSweepsInfo(WallSweepType.Sweep).Any() || cs.GetWallSweepsInfo(WallSweepType.Reveal).Any();
                    cs.ClearWallSweeps(WallSweepType.Sweep);
                    cs.ClearWallSweeps(WallSweepType.Reveal);
                    if (typeSweepsRevealsRemoved)
                    {
                        wallType.SetCompoundStructure(cs);
                    }
                }
            }
            return typeSweepsRevealsRemoved;
        }
    }
}
