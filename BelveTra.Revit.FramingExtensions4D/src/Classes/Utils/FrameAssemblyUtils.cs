/*
 * Finds the assembly that holds a layer's frame beams and turns an assembly's members into the
 * hosts of the frame. GetAssemblyInstanceFromFrame walks the frames in order and returns the first
 * assembly it finds. GetFrameHostFromAssemblyMembers reads an assembly's members and passes them
 * to GetFrameHostFromMembers, which hands them to GLOBAL_STATE and casts the result.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public static class FrameAssemblyUtils
    {
        /// <summary>
        /// gets the assembly instance from the frame
        /// </summary>
        public static AssemblyInstance GetAssemblyInstanceFromFrame(this List<TotalFrame> layerFrames, Document doc)
        {
            AssemblyInstance layerAssembly = null;
            try
            {
                foreach (var lf in layerFrames)
                {
                    try
                    {
                        // Side-segment beams linked to a connected wall are excluded; when none
                        // remain, the frame's full beam list is tried instead.
                        var beams = lf.GetAllSideSegmentsBeams(doc).Where(x => !BeamCreator.IsLinkToConnectedWall(x)).ToList();
                        if (beams.Count == 0)
                        {
                            beams = lf.GetAllFrameBeams(doc, true, false);
                        } 
                        if (beams != null && beams.Count > 0)
                        {
                            // First throws when no beam qualifies. The catch moves on to the next
                            // frame, so the null check after this is never reached with null.
                            var beam = beams.First(x => x.AssemblyInstanceId != ElementId.InvalidElementId && !BeamCreator.IsLinkToConnectedWall(x));
                            if (beam != null)
                            {
                                // The as-cast gives null when the id resolves to something other
                                // than an AssemblyInstance, and the loop then moves to the next
                                // frame.
                                layerAssembly = BelveTra.ElementUtils.CollectorUtils.GetElement(doc, beam.AssemblyInstanceId) as AssemblyInstance;
                            }
                            if (layerAssembly != null)
                            {
                                return layerAssembly;
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }
            // Null when no frame yields an assembly, including for an empty list; a null list
            // throws inside the outer try and also ends here with null.
            return layerAssembly;
        }
 
        /// <summary>
        /// Returns null when the assembly is null or reading its members fails.
        /// </summary>
        internal static List<HostObject> GetFrameHostFromAssemblyMembers(this Autodesk.Revit.DB.AssemblyInstance frameAssembly)
        {
            try
            {
                if (frameAssembly != null)
                {
                    List<Element> elements = BelveTra.ElementUtils.AssemblyUtils.GetMembers(frameAssembly);
                    return GetFrameHostFromMembers(elements);
                }
            }
            catch { }
            return null;
        }

        public static List<HostObject> GetFrameHostFromMembers(List<Element> members)
        {
           // Cast throws if any returned element is not a HostObject; called from
           // GetFrameHostFromAssemblyMembers, that exception is caught and null is returned.
           return GLOBAL_STATE.GetFrameHostFromElements(members)
                .Cast<HostObject>().ToList();
        }
    }
}
