/*
 * Extension helpers that order lists of frame hosts, elements and multi-host assemblies by the
 * elevation of their level, then by element id. Each method catches any exception and returns the
 * list it was given. The sorted result is a new list built by ToList and is assigned only after
 * sorting finishes, so a failed sort leaves the caller's order untouched.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
    public static class SortUtilities
    {
        public static List<WallAndFrames> SortByLevelAndId(this List<WallAndFrames> selectedFrameHosts)
        {
            try
            {
                // A null list, or one with zero or one entry, is returned as it is without
                // sorting.
                if (!CollectionUtils.IsNullOrEmptyIList(selectedFrameHosts) && selectedFrameHosts.Count > 1)
                {
                    selectedFrameHosts = selectedFrameHosts.OrderBy(x => x.FrameHost.DirectFrameHost.Level().Elevation)
                        .ThenBy(y => y.FrameHost.DirectFrameHost.Id.IntegerValue).ToList();
                }
                   

            }
            catch
            {
                // ignored
            }

            return selectedFrameHosts;
        }

        public static List<WallAndFrames> SortByFrameHostMark(List<WallAndFrames> selectedFrameHosts)
        {
            try
            {
                if (!CollectionUtils.IsNullOrEmptyIList(selectedFrameHosts) && selectedFrameHosts.Count > 1)
                {
                    // Ordered by the mark string only; hosts with equal marks keep their input
                    // order because OrderBy is stable.
                    selectedFrameHosts = selectedFrameHosts.OrderBy(x => x.FrameHost.DirectFrameHost.GetMark()).ToList();
                }
            }
            catch
            {
                // ignored
            }

            return selectedFrameHosts;
        }

        public static List<T> SortByLevelAndId<T>(this List<T> elements) where T : Element
        {
            try
            {
                // Unlike the two overloads above there is no count guard: a null list makes
                // OrderBy throw, and the catch then returns null.
                elements = elements.OrderBy(x => x.GetLevel().Elevation).ThenBy(y => y.Id.IntegerValue).ToList();
            }
            catch
            {
                // ignored
            }

            return elements;
        }

        public static List<FramingHost> SortByLevelAndId(List<FramingHost> elements)
        {
            try
            {
                elements = elements.OrderBy(x => x.DirectFrameHost.GetLevel().Elevation).ThenBy(y => y.DirectFrameHost.Id.IntegerValue)
                    .ToList();
            }
            catch
            {
                // ignored
            }

            return elements;
        }

        public static List<MultiHostAssemblyInstanceInfo> SortByLevelAndId(List<MultiHostAssemblyInstanceInfo> assemblies)
        {
            try
            {
                // A missing level gives a null elevation, which the default nullable comparer
                // places before every real elevation, so such assemblies come first.
                assemblies = assemblies.OrderBy(x => x.Assembly.Level()?.Elevation).ThenBy(y => y.Assembly.Id.IntegerValue).ToList();
            }
            catch
            {
                // ignored
            }

            return assemblies;
        }
    }
}
