using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Views.Dimensions;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update
{
    /// <summary>
    /// Piece of FrameAssemblyUpdater: the update of one assembly (AssemblyUpdater makes one per
    /// assembly): its members brought in step with the frames of its hosts, its name and its stored
    /// data. The steps are overridable (PartAssemblyUpdater).
    /// </summary>
    public partial class FrameAssemblyUpdater
    {
        protected readonly UIApplication _uiApp;
        protected readonly FrameAssemblyConfigurationSystem _assemblyConfigurationSystem;
        protected readonly ISmartDimensionsAvailableParameterFilters _documentParametersProvider;
        protected ISmartTags _taggingManager;
        protected MultiHostAssemblyInstanceInfo AssemblyWithFrames;
        protected AssemblyInstance AssemblyInstance;
        protected List<FamilyInstance> AllFrameBeams;

        public FrameAssemblyUpdater(MultiHostAssemblyInstanceInfo assemblyWithFrames, UIApplication uiApp, FrameAssemblyConfigurationSystem assemblyConfigurationSystem, ISmartDimensionsAvailableParameterFilters documentParametersProvider, ISmartTags taggingManager = null)
        {
            AssemblyWithFrames = assemblyWithFrames;
            AssemblyInstance = assemblyWithFrames.Assembly;
            _uiApp = uiApp;
            _assemblyConfigurationSystem = assemblyConfigurationSystem;
            _documentParametersProvider = documentParametersProvider;
            _taggingManager = taggingManager;
            AllFrameBeams = assemblyWithFrames.FrameHostAndFrames
                .SelectMany(x => x.Frames.SelectMany(frame => frame.GetAllFrameBeams(AssemblyInstance.Document, true)))
                .ToList();
        }

        /// <summary>
        /// The workshop configuration is resolved first (the assembly's own, else the default or
        /// the user's pick); without one the stored data and the views are left as they are.
        /// </summary>
        public void Update()
        {
            var conf = _assemblyConfigurationSystem?.GetAssemblyConfigFramingTools(AssemblyInstance) as DefaultWorkShopmanager;
            var members = UpdateMembers(out _);
            UpdateParts();
            UpdateAssemblyName();
            if (conf != null)
            {
                SetAssemblyExtendedData(conf);
                UpdateViewsDimensionsAndTags(conf, members);
            }
            if (IsInsertGravityPointRequired(conf))
                SetMarkParametersForGravityPoint(AssemblyInstance);
        }

        /// <summary>No configuration setting asks for a gravity point.</summary>
        protected virtual bool IsInsertGravityPointRequired(DefaultWorkShopmanager conf)
        {
            return false;
        }

        protected virtual void SetMarkParametersForGravityPoint(AssemblyInstance assembly)
        {
        }

        /// <summary>
        /// The tags and dimensions of the assembly's views made again for its members by the given
        /// tagging manager and parameter provider; as an update, the previous smart tags go first.
        /// </summary>
        protected virtual void UpdateViewsDimensionsAndTags(DefaultWorkShopmanager conf, List<Element> members)
        {
            ViewDimensionsUpdater.CreateViewDimensionsAndTagging(AllFrameBeams, members, conf, _documentParametersProvider, AssemblyInstance.GetAllAssemblyViews(),
                AssemblyInstance.Document, AssemblyWithFrames.FrameHostAndFrames, _uiApp, _taggingManager, null, true);
        }

        protected virtual void SetAssemblyExtendedData(DefaultWorkShopmanager conf)
        {
            new FrameAssemblyInfo(conf.GetConfigurationData()) { FrameAssemblyType = FrameAssemblyType.Frame }.Perist(AssemblyInstance);
        }

        protected virtual void UpdateAssemblyName()
        {
            UpdateAssemblyNameFramingTools(AssemblyWithFrames, AssemblyWithFrames.GetMainFramingHost()?.DirectFrameHost, false, FrameAssemblyType.Frame);
        }

        /// <summary>
        /// The parts of the framed layers come with the members (GetAllFrameElementsAsInFramingAssembly).
        /// </summary>
        protected virtual void UpdateParts()
        {
        }

        /// <summary>
        /// The correct members are the hosts with their frame elements; members that are no longer
        /// among them leave the assembly, the missing ones join it. An assembly in which no framed
        /// host is found is left as it is. Returns the correct members.
        /// </summary>
        protected virtual List<Element> UpdateMembers(out List<Element> assemblyMembers)
        {
            var correctMembers = new List<Element>();
            assemblyMembers = AssemblyInstance.GetMembers();
            if (!AssemblyWithFrames.FrameHostAndFrames.Any())
                return correctMembers;
            foreach (var hostAndFrames in AssemblyWithFrames.FrameHostAndFrames)
            {
                correctMembers.Add(hostAndFrames.FrameHost.DirectFrameHost);
                correctMembers.AddRange(FrameAssemblyUtilities.GetAllFrameElementsAsInFramingAssembly(hostAndFrames, false));
            }
            // Elements of another assembly stay there.
            correctMembers = correctMembers.Where(x => x.AssemblyInstanceId == ElementId.InvalidElementId || x.AssemblyInstanceId == AssemblyInstance.Id)
                .GroupBy(x => x.Id).Select(x => x.First()).ToList();

            GetChanges(correctMembers, assemblyMembers, out var toRemove, out var toAdd);
            AssemblyUtils.AddMembers(ref AssemblyInstance, toAdd);
            AssemblyUtils.RemoveMembers(ref AssemblyInstance, toRemove);
            return correctMembers;
        }

        protected static void GetChanges(List<Element> correctMembers, List<Element> assemblyMembers, out List<Element> toRemove, out List<Element> toAdd)
        {
            toRemove = assemblyMembers.Where(x => correctMembers.All(y => y.Id != x.Id)).ToList();
            toAdd = correctMembers.Where(x => assemblyMembers.All(y => y.Id != x.Id)).ToList();
        }
    }
}
