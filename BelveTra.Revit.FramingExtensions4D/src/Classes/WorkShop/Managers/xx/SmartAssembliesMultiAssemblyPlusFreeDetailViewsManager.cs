using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.CustomViews;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx
{
    /// <summary>
    /// Makes the workshop drawing of an assembly type by its configuration: the views and
    /// schedules of the main assembly (views the configuration no longer makes are deleted, the
    /// others set by their item, missing ones made), then those of the other instances of the type
    /// that own views. Dimensions are made through the given callback (none without one); the
    /// sheet is left to the caller.
    /// </summary>
    public class SmartAssembliesMultiAssemblyPlusFreeDetailViewsManager
    {
        private readonly UIDocument _uiDoc;
        private readonly MainAssemblyAndSecondariesWithMainConfig _assemblies;
        private readonly DefaultWorkShopmanager _configuration;
        private readonly Action<DefaultWorkShopmanager, List<Element>, Element, List<View>, AssemblyInstance, bool, bool> _createDimensions;

        public SmartAssembliesMultiAssemblyPlusFreeDetailViewsManager(UIDocument uiDoc, MainAssemblyAndSecondariesWithMainConfig assemblies,
            DefaultWorkShopmanager configuration, Action<DefaultWorkShopmanager, List<Element>, Element, List<View>, AssemblyInstance, bool, bool> createDimensions)
        {
            _uiDoc = uiDoc;
            _assemblies = assemblies;
            _configuration = configuration;
            _createDimensions = createDimensions;
        }

        public SmartAssembliesMultiAssemblyPlusFreeDetailViewsManager(UIDocument uiDoc, AssemblyInstance mainAssembly,
            DefaultWorkShopmanager configuration, Action<DefaultWorkShopmanager, List<Element>, Element, List<View>, AssemblyInstance, bool, bool> createDimensions)
            : this(uiDoc, new MainAssemblyAndSecondariesWithMainConfig(mainAssembly, FramingAssemblyManagerUtils.GetAllAssemblyInstancesOfSameType(mainAssembly)), configuration, createDimensions)
        {
        }

        public void Update()
        {
            UpdateViews(_assemblies.MainAssemblie);
            UpdateSecondaryOnly(_assemblies.AllAssembliesOfMainType.Where(x => x.Id != _assemblies.MainAssemblie.Id).ToList());
        }

        /// <summary>
        /// Only the other instances that own assembly views of their own are updated.
        /// </summary>
        public void UpdateSecondaryOnly(List<AssemblyInstance> secondaryAssemblies)
        {
            foreach (var assembly in secondaryAssemblies.Where(x => x.GetAllAssemblyViews().Any()))
            {
                UpdateViews(assembly);
            }
        }

        private void UpdateViews(AssemblyInstance assembly)
        {
            var doc = _uiDoc.Document;
            var config = _configuration.AssemblyViewsConfig;
            var assemblyAndFrames = MultiHostAssemblyInstanceInfo.GetFromMembers(assembly);
            var fltFrames = UpdateAssembly.GetLayerTypeToFramesBinding(assemblyAndFrames.FrameHostAndFrames, true);
            var members = assembly.GetMemberIds().Select(doc.GetElement).Where(x => x != null).ToList();
            var views = assembly.GetAllAssemblyViews();

            // Schedules, dimensions and tags are made again below, so none is doubled.
            UpdateAssembly.DeleteSchedules(views);
            UpdateAssembly.DeleteDimensionsAndTags(views, doc, config);
            UpdateAssembly.DeleteNotNeededViewsUpdateExistingByConfig(ref views, config, fltFrames, doc, WorkshopViewType.AssemblyView, assembly);
            // Without framed hosts (a smart assembly) every configured view is made.
            UpdateAssembly.CreateMissingViews(assembly, members, config, fltFrames, views, doc, fltFrames.Any());

            views = assembly.GetAllAssemblyViews();
            UpdateAssembly.ApplyScheduleTemplate(assembly, views, config);
            UpdateAssembly.ApplyVisibilityForViews(assemblyAndFrames, config, doc, views);
            _createDimensions?.Invoke(_configuration, members, assembly.GetMainElementOfAssembly(), views, assembly, false, false);
        }
    }
}
