/*
 * Builds the callback that a workshop drawing calls for each assembly. The callback keeps the
 * configurations and document it was built with. Each time it runs, it computes the main element's
 * position vectors once. It then matches each section view to a configuration and has a new
 * AssemblyDimensionManager dimension that view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.PositionVectorsCalculators;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig;
using BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem.Config;

namespace BelveTra.Revit.SmartAssemblies.TMP
{
    public partial class AssemblyDimensionManager
    {
        /// <summary>
        /// What 013's workshop drawing calls to dimension an assembly's views
        /// (SmartAssembliesAssemblyManager.GenerateCreateDimensionsCallBack): each section view
        /// whose view configuration names one of the dimensioning configurations (by GUID) is
        /// dimensioned by it; the other views are left as they are.
        /// </summary>
        public static Action<DefaultWorkShopmanager, List<Element>, Element, List<View>, AssemblyInstance, bool, bool> GenerateCreateDimensionsCallBack(List<SmartAssembliesSettingsVM> configurations, Transaction tr, Document doc)
        {
            return (workshop, members, mainElement, views, assembly, topview, isSectionB) =>
            {
                // With no main element, no calculator is built. Every view is then skipped further
                // down.
                var calculator = mainElement == null ? null : new PositionVectorsCalculatorProviderFactory().Provide().Provide(mainElement);
                // The identity transform keeps the position vectors in the main element's own
                // model coordinates.
                var pv = calculator?.Calculate(mainElement, Transform.Identity);
                foreach (var view in views.OfType<ViewSection>())
                {
                    // A missing workshop or views configuration gives a null item instead of an
                    // exception.
                    var item = workshop?.AssemblyViewsConfig?.GetViewParameters(view);
                    // If two configurations share a GUID, the first one in the list is used.
                    var settings = configurations?.FirstOrDefault(x => x.GUID == item?.DimensioningTemplate?.DimensioningGUID?.GUID);
                    if (settings == null || mainElement == null)
                    {
                        continue;
                    }

                    // A new manager is built for each view, so no parsed geometry or settings
                    // carry over from one view to the next.
                    new AssemblyDimensionManager(new MainConfig(settings), SmartDimensionsAvailableParametersProvider.Create(doc))
                        .CreateDetailSectionDimension(view, members, mainElement, pv, item, topview, isSectionB);
                }
            };
        }
    }
}
