/*
 * Pairs a Revit assembly instance with a FramingHost built from the first frame host found among
 * that assembly's members, one pair per assembly.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.FrameHost
{
    public class FrameHostAssemblie
    {
        public FramingHost FrameHost { get; set; }

        public AssemblyInstance Assembly { get; set; }

        public FrameHostAssemblie()
        {
        }

        public static FrameHostAssemblie FromAssemblie(AssemblyInstance assamblie)
        {
            // Only the first frame host from the members is wrapped; any further hosts in the same
            // assembly are ignored here.
            var frameHostAssemblie = new FrameHostAssemblie()
            {
                Assembly = assamblie,
                FrameHost = new FramingHost(assamblie.GetFrameHostFromAssemblyMembers().FirstOrDefault()),
            };

            return frameHostAssemblie;
        }

        public static List<FrameHostAssemblie> FromAssemblies(List<AssemblyInstance> assamblies)
        {
            // Keeps input order and yields one pair per assembly.
            return assamblies.Select(FromAssemblie).ToList();
        }

    }
}
