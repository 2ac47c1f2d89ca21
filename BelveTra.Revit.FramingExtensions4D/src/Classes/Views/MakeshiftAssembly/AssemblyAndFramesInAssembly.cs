/*
 * Pairs an assembly instance with the frame hosts and frames that belong to it, and can list just
 * the hosts.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly
{
    /// <summary>
    /// An assembly (null for frames not yet in one) with the frame hosts and frames it holds.
    /// </summary>
    public class AssemblyAndFramesInAssembly
    {
        public AssemblyInstance Assembly { get; }

        public List<WallAndFrames> FrameHostAndFrames { get; }

        public AssemblyAndFramesInAssembly(AssemblyInstance assembly, List<WallAndFrames> frameHostAndFrames)
        {
            Assembly = assembly;
            // A null list becomes empty, so FrameHostAndFrames is never null.
            FrameHostAndFrames = frameHostAndFrames ?? new List<WallAndFrames>();
        }

        /// <summary>
        /// Wraps the single item in a one-entry list; a null item is kept as that entry.
        /// </summary>
        public AssemblyAndFramesInAssembly(AssemblyInstance assembly, WallAndFrames frameHostAndFrames)
            : this(assembly, new List<WallAndFrames> { frameHostAndFrames })
        {
        }

        public List<FramingHost> GetFrameHosts()
        {
            // Returns a new list on each call, with one host per entry in the same order.
            return FrameHostAndFrames.Select(x => x.FrameHost).ToList();
        }
    }
}
