/*
 * Extends AssemblyAndFramesInAssembly with the stored multi-host info of an assembly, which names
 * its main frame host by unique id. The factories build the host-and-frames list either from the
 * assembly's members or by frame assembly type.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance
{
    public class MultiHostAssemblyInstanceInfo : AssemblyAndFramesInAssembly
    {
        private readonly MultiHostAssemblyInfo _multiHostInfo;

        /// <summary>
        /// Loads the stored info from the assembly itself through MultiHostAssemblyInfoProvider.
        /// </summary>
        public MultiHostAssemblyInstanceInfo(AssemblyInstance assembly, List<WallAndFrames> frameHostAndFrames)
            : this(assembly, frameHostAndFrames, new MultiHostAssemblyInfoProvider().Provide(assembly))
        {
        }

        public MultiHostAssemblyInstanceInfo(AssemblyInstance assembly, List<WallAndFrames> frameHostAndFrames, MultiHostAssemblyInfo multiHostInfo)
            : base(assembly, frameHostAndFrames)
        {
            _multiHostInfo = multiHostInfo;
        }

        public FramingHost GetMainFramingHost()
        {
            // If the stored info is null the lookup throws and the first host is returned instead;
            // if the info exists but no host matches its id, the result is null.
            try
            {
                return GetFrameHosts().FirstOrDefault(x => x.DirectFrameHost?.UniqueId == _multiHostInfo.MainFrameHostUid);
            }
            catch { }

            return GetFrameHosts().FirstOrDefault();
        }

        public static MultiHostAssemblyInstanceInfo GetFromMembers(AssemblyInstance assemblie)
        {
            var framesHosts = assemblie.GetFrameHostFromAssemblyMembers();

            return new MultiHostAssemblyInstanceInfo(assemblie, framesHosts.Select(WallAndFrames.Get).ToList());
        }

        /// <summary>
        /// Unlike GetFromMembers, hosts come from the assembly filtered by the given frame assembly
        /// type.
        /// </summary>
        public static MultiHostAssemblyInstanceInfo GetFromAssembly(AssemblyInstance assemblie, FrameAssemblyType frameAssemblyType)
        {
            var frameHosts = assemblie.GetFrameHostFromAssemblie(frameAssemblyType);

            return new MultiHostAssemblyInstanceInfo(assemblie, frameHosts.Select(WallAndFrames.Get).ToList());
        }
    }
}
