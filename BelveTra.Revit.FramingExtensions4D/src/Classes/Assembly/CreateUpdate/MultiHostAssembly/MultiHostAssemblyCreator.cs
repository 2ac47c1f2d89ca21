/*
 * Merges secondary assemblies or loose frames into a main assembly and records which frame hosts
 * it now spans. Create gathers element ids from every secondary, dissolving each secondary
 * assembly right after reading its members, then adds the ids to the main assembly and saves the
 * main host's unique id together with all secondary host ids on it through the persister.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Services;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly;
using Autodesk.Revit.DB;
using AssemblyInfoByMultihost = BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance.MultiHostAssemblyInstanceInfo;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly
{
    public class MultiHostAssemblyCreator
    {
        private readonly Document _doc;
        private readonly IValueSetter<Element, MultiHostAssemblyInfo> _multiHostInfoPersister;

        public MultiHostAssemblyCreator(Document doc)
        {
            _doc = doc;
            _multiHostInfoPersister = new MultiHostAssemblyInfoProvider();
        }

        public bool Create(AssemblyAndFramesInAssembly mainAssembly, List<AssemblyInfoByMultihost> secondaryAssembliesOrFrames)
        {
            var mainAssemblyInstance = mainAssembly?.Assembly;

            if (mainAssembly != null)
            {
                var elemnetsToInclude = new List<ElementId>();

                foreach (var secodanary in secondaryAssembliesOrFrames)
                {
                    elemnetsToInclude.AddRange(GetElementsToInclude(secodanary));

                    // Members are collected on the line above before the secondary is dissolved,
                    // since afterwards the assembly no longer groups them.
                    if (secodanary.Assembly != null)
                    {
                        AssemblyDissassembler.DisassembleAssemblies(new List<AssemblyInstance> { secodanary.Assembly }, _doc);
                    }
                }

                // Secondaries are already dissolved by this point, even when this check fails and
                // Create returns false.
                if (elemnetsToInclude.Any())
                {
                    mainAssemblyInstance.AddValidMembers(elemnetsToInclude);

                    // The main uid comes from the main assembly's first host, or is null if it has
                    // none; the list holds every host id of every secondary, in order.
                    _multiHostInfoPersister.SetValue(mainAssembly.Assembly, 
                        new MultiHostAssemblyInfo(mainAssembly.FrameHostAndFrames.FirstOrDefault()?.FrameHost.DirectFrameHost.UniqueId
                        , secondaryAssembliesOrFrames.SelectMany(x => x.FrameHostAndFrames.Select(y => y.FrameHost.DirectFrameHost.UniqueId)).ToList()));

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An assembly wins over frames: its member ids are used as they are; otherwise each host's
        /// frames are expanded as they would sit in a framing assembly. A null secondary, or one
        /// with neither, gives no ids.
        /// </summary>
        private IEnumerable<ElementId> GetElementsToInclude(AssemblyAndFramesInAssembly secondary)
        {
            if (secondary?.Assembly != null)
            {
                return secondary.Assembly.GetMemberIds();
            }
            else if (secondary?.FrameHostAndFrames?.Any() == true)
            {
                return secondary.FrameHostAndFrames
                .SelectMany(hostAndFrames => FrameAssemblyUtilities.GetAllFrameElementsAsInFramingAssembly(hostAndFrames, true))
                .Select(el => el.Id);
            }

            return Enumerable.Empty<ElementId>();
        }
    }
}
