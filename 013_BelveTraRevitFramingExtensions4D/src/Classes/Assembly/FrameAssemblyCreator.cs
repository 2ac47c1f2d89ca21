using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly
{
    /// <summary>
    /// Creates framing assemblies from framed hosts: the host with its frame elements, named by
    /// the host's mark. Of the assemblies of one name the first is the main one, the others are
    /// its copies. The parameter provider and tagging manager are kept for the assembly views
    /// (smart dimensions and tags).
    /// </summary>
    public class FrameAssemblyCreator
    {
        protected readonly UIApplication _uiApp;
        protected readonly ISmartDimensionsAvailableParameterFilters _documentParametersProvider;
        protected readonly ISmartTags _taggingManager;

        public FrameAssemblyCreator(UIApplication uiApp, ISmartDimensionsAvailableParameterFilters documentParametersProvider, ISmartTags taggingManager = null)
        {
            _uiApp = uiApp;
            _documentParametersProvider = documentParametersProvider;
            _taggingManager = taggingManager;
        }

        /// <summary>
        /// One assembly per host that is not yet in an assembly (the caller holds the transaction).
        /// Cancelled when nothing is given, Failed when no assembly could be made.
        /// </summary>
        public Result CreateAssemblyMock(List<WallAndFrames> wallsAndFrames)
        {
            if (wallsAndFrames == null || !wallsAndFrames.Any())
                return Result.Cancelled;

            var created = new List<AssemblyInstance>();
            foreach (WallAndFrames wallAndFrames in wallsAndFrames)
            {
                Element host = wallAndFrames.FrameHost.DirectFrameHost;
                if (host.AssemblyInstanceId != ElementId.InvalidElementId)
                    continue;

                var memberIds = new List<ElementId> { host.Id };
                memberIds.AddRange(FrameAssemblyUtilities.GetAllFrameElementsAsInFramingAssembly(wallAndFrames, true).Select(x => x.Id));
                AssemblyInstance assembly = AssemblyInstance.Create(host.Document, memberIds.Distinct().ToList(), host.Category.Id);
                if (assembly == null)
                    continue;

                new FrameAssemblyInfo { FrameAssemblyType = FrameAssemblyType.Frame }.Perist(assembly);
                string mark = host.GetMark();
                if (!string.IsNullOrWhiteSpace(mark))
                {
                    // A name already taken by a different assembly is refused; the generated name stays.
                    try { assembly.AssemblyTypeName = mark; } catch { }
                }
                created.Add(assembly);
            }

            foreach (var sameName in created.GroupBy(x => x.AssemblyTypeName))
            {
                foreach (AssemblyInstance assembly in sameName)
                    assembly.SetParameterValue(GLOBAL_PARAMETERS.IS_ASSEMBLY_INSTANCE_MAIN_ASSEMBLY, assembly.Id == sameName.First().Id);
            }

            return created.Any() ? Result.Succeeded : Result.Failed;
        }
    }
}
