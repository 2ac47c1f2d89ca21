/*
 * Aligns an assembly's free detail views with the matching views of a template assembly, after the
 * default updater has sized and placed them. The template assembly is found through the sheet
 * configuration, its main framing host through the multi-host info, and its views through the same
 * updater. The updater must therefore already point at the current assembly. Each current view is
 * paired with a template view, and only detail section A, detail section B and plan detail views
 * are shifted. The two reference points are the bounding-box midpoints of the two direct frame
 * hosts, and any exception is swallowed.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using Autodesk.Revit.DB;
using System.Collections.Generic;
namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Services
{
    public class AlignFreeDetailsViewsByTemplateAssembly
    {
        /// <summary>
        /// Holds the assembly being updated, read through ElementForPersistance, and supplies the
        /// per-host view lookup that is reused for the template assembly.
        /// </summary>
        private readonly DetailViewMakeshiftAssemblyUpdater _defaultUpdater;

        public AlignFreeDetailsViewsByTemplateAssembly(DetailViewMakeshiftAssemblyUpdater defaultUpdater)
        {
            _defaultUpdater = defaultUpdater;
        }

        public void UpdateViewSectionBoxSizePositionAndRotation(List<View> allViewsOfHost, DefaultWorkShopmanager conf, AssemblyViewConfig assemblyConfig, FramingHost framingHost)
        {
            try
            {
                // The inner update runs first, so the shift applied below is measured from the
                // view origin as the updater leaves it.
                _defaultUpdater.UpdateViewSectionBoxSizePositionAndRotationInner(allViewsOfHost, conf, assemblyConfig, framingHost);

                // Anything other than an assembly instance ends the method after the plain update,
                // with no template alignment.
                var currentAssembly = _defaultUpdater.ElementForPersistance as AssemblyInstance;

                if (currentAssembly == null) return;

                var currentDocument = currentAssembly.Document;

                var templateAssembly = AlignViewsByTemplateAssembly.GetTemplateAssembly(conf, currentDocument);

                if (templateAssembly == null) return;

                var info = MultiHostAssemblyInstanceInfo.GetFromAssembly(templateAssembly, FrameAssemblyType.Frame);

                var templateFramingHost = info?.GetMainFramingHost();

                var allviewsOfTemplateHost = _defaultUpdater.GetAllViewsOfHost(templateAssembly, true);

                if (allviewsOfTemplateHost != null)
                {
                    foreach (var currAssemblyFreeView in allViewsOfHost)
                    {
                        try
                        {
                            // A failure for one view is caught at the end of this block, so the
                            // remaining views are still processed.
                            var templateFoundFreeView = allviewsOfTemplateHost.GetEqualView(currAssemblyFreeView);

                            if (templateFoundFreeView != null)
                            {
                                // The view type that decides whether to align is read from the
                                // template view, not from the current view.
                                var assemblyViewType = AssemblyViewConfigItem.GetViewType(templateFoundFreeView);

                                if ((AssemblyViewTypeUtiltes.IsDetailSectionA(assemblyViewType) || AssemblyViewTypeUtiltes.IsDetailSectionB(assemblyViewType)
                                    || AssemblyViewTypeUtiltes.IsPlanDetail(assemblyViewType)))
                                {
                                    // Unlike the static Align callers that use assembly location
                                    // points, the reference here is the midpoint of each host's
                                    // bounding box.
                                    var framingHostCenterPoint = BoundingBoxUtils.GetBoundingBoxMidPoint(framingHost.DirectFrameHost);
                                    var framingHostCenterPointTemplate = BoundingBoxUtils.GetBoundingBoxMidPoint(templateFramingHost.DirectFrameHost);

                                    if (framingHostCenterPoint != null && framingHostCenterPointTemplate != null)
                                    {
                                        AlignViewsByTemplateAssembly.Align(currAssemblyFreeView, templateFoundFreeView, framingHostCenterPoint, framingHostCenterPointTemplate, currentDocument);
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }
    }
}
