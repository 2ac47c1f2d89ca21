using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.Extentions.GravityPoint;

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

            return FlagMainAssemblies(created);
        }

        /// <summary>
        /// One assembly per host the steps below accept (the caller holds the transaction): its
        /// members and additional elements, its stored data by the workshop configuration (the
        /// default one, or the user's pick), its name by the host's mark and its views. Cancelled
        /// when nothing is given, Failed when no assembly could be made.
        /// </summary>
        public Result CreateAssembly(List<WallAndFrames> wallsAndFrames)
        {
            if (wallsAndFrames == null || !wallsAndFrames.Any())
                return Result.Cancelled;

            Document doc = wallsAndFrames[0].FrameHost.Document;
            var conf = new FrameAssemblyConfigurationSystem(doc).GetAssemblyConfigFramingTools(wallsAndFrames) as DefaultWorkShopmanager;
            var created = new List<AssemblyInstance>();
            foreach (WallAndFrames wallAndFrames in wallsAndFrames)
            {
                if (!IsValidForAssemblyCreation(wallAndFrames))
                    continue;

                Element host = wallAndFrames.FrameHost.DirectFrameHost;
                List<Element> members = GetMembersForCreateAssembly(wallAndFrames);
                members.AddRange(GetAdditionalElementsForAssembly(wallAndFrames.FrameHost));
                CreateAddParts(wallAndFrames, members);
                AssemblyInstance assembly = AssemblyInstance.Create(doc, members.Select(x => x.Id).Distinct().ToList(), host.Category.Id);
                if (assembly == null)
                    continue;

                PostAssemblyCreationCreateAddParts(wallAndFrames, assembly, conf?.AssemblyViewsConfig);
                if (conf != null)
                    SetAssemblyExtendedData(assembly, conf);
                FrameAssemblyUpdater.UpdateAssemblyName(assembly, host, false);
                if (IsCalculateAssemblyMassAndGravityPointRequired())
                    assembly.GetMembers().ForEach(x => GravityPointManager.CalculateAndSetElementMass(x, _uiApp, "Element Mass"));
                if (IsInsertGravityPointRequired(conf))
                    SetMarkParametersForGravityPoint(assembly);
                if (conf != null)
                    FrameAssemblyUtilities.CreateAllAssemblyViewsGetDetailSectionA(doc, new List<ElementId> { assembly.Id }, conf.AssemblyViewsConfig,
                        out _, out _, out _, out _, wallAndFrames, CreateViewsOnlyIfLayerFramesExists(wallAndFrames));
                created.Add(assembly);
            }

            return FlagMainAssemblies(created);
        }

        /// <summary>
        /// The first assembly made of each type name is its main one, the others its copies;
        /// Failed when none was made.
        /// </summary>
        private static Result FlagMainAssemblies(List<AssemblyInstance> created)
        {
            foreach (var sameName in created.GroupBy(x => x.AssemblyTypeName))
            {
                foreach (AssemblyInstance assembly in sameName)
                    assembly.SetParameterValue(GLOBAL_PARAMETERS.IS_ASSEMBLY_INSTANCE_MAIN_ASSEMBLY, assembly.Id == sameName.First().Id);
            }

            return created.Any() ? Result.Succeeded : Result.Failed;
        }

        /// <summary>A host not yet in an assembly.</summary>
        protected virtual bool IsValidForAssemblyCreation(WallAndFrames frameHost)
        {
            return frameHost?.FrameHost.DirectFrameHost.AssemblyInstanceId == ElementId.InvalidElementId;
        }

        /// <summary>The frame elements of the host (with the parts of its framed layers).</summary>
        protected virtual List<Element> GetMembersForCreateAssembly(WallAndFrames frameHost)
        {
            return FrameAssemblyUtilities.GetAllFrameElementsAsInFramingAssembly(frameHost, true);
        }

        /// <summary>The host itself.</summary>
        protected virtual List<Element> GetAdditionalElementsForAssembly(FramingHost frameHost)
        {
            return new List<Element> { frameHost.DirectFrameHost };
        }

        /// <summary>The parts come with the members (GetAllFrameElementsAsInFramingAssembly).</summary>
        protected virtual void CreateAddParts(WallAndFrames layerFrames, List<Element> subComponents)
        {
        }

        /// <summary>The parts come with the members (GetAllFrameElementsAsInFramingAssembly).</summary>
        protected virtual void PostAssemblyCreationCreateAddParts(WallAndFrames frameHost, AssemblyInstance assembly, AssemblyViewConfig assemblyConfig)
        {
        }

        protected virtual void SetAssemblyExtendedData(AssemblyInstance instance, DefaultWorkShopmanager conf)
        {
            new FrameAssemblyInfo(conf.GetConfigurationData()) { FrameAssemblyType = FrameAssemblyType.Frame }.Perist(instance);
        }

        /// <summary>Views of the configuration are made only for the layers that have frames.</summary>
        protected virtual bool CreateViewsOnlyIfLayerFramesExists(WallAndFrames frameHost)
        {
            return true;
        }

        /// <summary>No configuration setting asks for the mass.</summary>
        protected virtual bool IsCalculateAssemblyMassAndGravityPointRequired()
        {
            return false;
        }

        /// <summary>No configuration setting asks for a gravity point.</summary>
        protected virtual bool IsInsertGravityPointRequired(DefaultWorkShopmanager conf)
        {
            return false;
        }

        protected virtual void SetMarkParametersForGravityPoint(AssemblyInstance assembly)
        {
        }
    }
}
