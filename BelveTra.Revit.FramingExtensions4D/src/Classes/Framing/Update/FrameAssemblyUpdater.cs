using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update
{
    /// <summary>
    /// Keeps a framing assembly in step with the frames of its hosts.
    /// </summary>
    public partial class FrameAssemblyUpdater
    {
        /// <summary>
        /// Adds to the assembly the frame elements of its hosts that are not yet in an assembly
        /// (members made by framing after the assembly was created) and stores its frame assembly
        /// info again. False when the assembly has no framed host.
        /// </summary>
        public static bool UpdateFrameAssembly(AssemblyInstance assembly)
        {
            List<FramingHost> frameHosts = assembly?.GetFrameHostFromAssemblie(FrameAssemblyType.Frame)?.Where(x => x != null).ToList();
            if (frameHosts == null || !frameHosts.Any())
                return false;

            List<Element> members = frameHosts.SelectMany(x => x.GetAllFrameElementsAsInFramingAssembly(true)).ToList();
            AssemblyUtils.AddMembers(ref assembly, members);

            FrameAssemblyInfo.PeristStatic(assembly, assembly.Get()?.AssemblyConfiguration);
            return true;
        }

        /// <summary>
        /// Names the assembly (its type) by the mark of its main element; a blank mark, or a name
        /// already taken by another assembly type, leaves the name. The main assembly is flagged
        /// as such.
        /// </summary>
        public static void UpdateAssemblyName(AssemblyInstance assembly, Element mainElement, bool isMainAssembly)
        {
            if (assembly == null)
                return;
            string mark = mainElement?.GetMark();
            if (!string.IsNullOrWhiteSpace(mark) && assembly.AssemblyTypeName != mark
                && AssemblyUtils.IsAssemblyTypeNameUnocuppied(assembly.Document, mark))
            {
                assembly.AssemblyTypeName = mark;
            }
            if (isMainAssembly)
                assembly.SetParameterValue(GLOBAL_PARAMETERS.IS_ASSEMBLY_INSTANCE_MAIN_ASSEMBLY, true);
        }

        /// <summary>
        /// Turns a new assembly about the vertical so that its front view looks along the host's
        /// normal (007's SetAssemblyTransform, the host its main element); flipFrontView turns it
        /// to look the other way. bottomToTop is not needed for a turn about the vertical.
        /// </summary>
        public static bool UpdateTransform(AssemblyInstance assembly, FramingHost host, XYZ normal, XYZ bottomToTop, bool flipFrontView)
        {
            return AssemblyUtils.SetAssemblyTransform(assembly, normal, host?.DirectFrameHost, flipFrontView);
        }

        /// <summary>UpdateAssemblyName for a framing or framed-part assembly and its hosts.</summary>
        public static void UpdateAssemblyNameFramingTools(MultiHostAssemblyInstanceInfo assemblyWithFrames, Element mainElement, bool isMainAssembly, FrameAssemblyType frameAssemblyType)
        {
            UpdateAssemblyName(assemblyWithFrames?.Assembly, mainElement, isMainAssembly);
        }
    }
}
