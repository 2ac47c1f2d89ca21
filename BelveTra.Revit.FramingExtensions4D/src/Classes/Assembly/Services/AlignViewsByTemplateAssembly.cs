/*
 * Moves assembly views so that their distance from a reference point, measured along the view
 * direction, matches that of the corresponding view in a template assembly. The template assembly
 * is reached through the first sheet configuration item whose template sheet exists, and then
 * through that sheet's assembly. The instance Align pairs section and elevation views by unique
 * comparison and uses the two assemblies' location points. The static Align does the plane
 * arithmetic and moves the view's viewer element.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartAssemblies;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Utilities;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartAssemblies;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Services
{
    public class AlignViewsByTemplateAssembly
    {
        /// <summary>
        /// Views are taken in the order section B, section A, elevation plan. A view without a
        /// template match gets a null template and is left alone by the static Align. Because the
        /// try wraps the whole loop, one exception stops all remaining views.
        /// </summary>
        public void Align(List<View> assViews, DefaultWorkShopmanager dConfig, AssemblyInstance currentAssembly)
        {
            var doc = currentAssembly.Document;

            try
            {
                var assViewsOfA_B_Ele = new AssemblyInstanceViews(assViews);
                var allViews = assViewsOfA_B_Ele.ViewSectionB.Concat(assViewsOfA_B_Ele.ViewSectionA).Concat(assViewsOfA_B_Ele.ElevationPlan);

                var templ = GetTemplateAssembly(dConfig, doc);

                if (templ != null)
                {
                    var centerPointTemplate = LocationUtils.GetLocationPointPoint(templ);
                    var centerPointCurrent = LocationUtils.GetLocationPointPoint(currentAssembly);
                    var templateViews = CollectorUtils.GetAllAssemblyViews(templ);

                    foreach (var view in allViews)
                    {
                        var viewTemplate = templateViews.
                     Find(x => UniqueComparer.IsEqual(x, view));

                        AlignViewsByTemplateAssembly.Align(view, viewTemplate, centerPointCurrent, centerPointTemplate, doc);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Compares how far the view plane lies from a plane through the center point, in both the
        /// template and the current assembly, and moves the first viewer of the view along its view
        /// direction to make the two match. Nothing happens when templateView is null, when side
        /// and distance already agree, or when the view has no viewers.
        /// </summary>
        public static void Align(View view, View templateView, XYZ currentCenterPoint, XYZ templateCenterPoint, Document doc)
        {
            if (templateView != null)
            {
                var templatePlane = PlaneUtils.NewPlane(templateView.ViewDirection, templateCenterPoint);
                var templateViewPlane = PlaneUtils.NewPlane(templateView.ViewDirection, templateView.Origin);
                var templateDistFromVoiewToProjectionPlane = PlaneUtils.GetDistanceBetweenPlanes(templatePlane, templateViewPlane);

                var currentPlane = PlaneUtils.NewPlane(view.ViewDirection, currentCenterPoint);
                var currentViewPlane = PlaneUtils.NewPlane(view.ViewDirection, view.Origin);
                var currentDistFromVoiewToProjectionPlane = PlaneUtils.GetDistanceBetweenPlanes(currentPlane, currentViewPlane);

                // These flags record whether the view plane lies on the side of the reference
                // plane that the view direction points to.
                var viewsDirectionsSameTemplate = VectorUtils.IsVectorsEqual(templateView.ViewDirection, PlaneUtils.GetVectorBetweenPlanes(templatePlane, templateViewPlane));
                var viewsDirectionsSameCurrent = VectorUtils.IsVectorsEqualOrZero(view.ViewDirection, PlaneUtils.GetVectorBetweenPlanes(currentPlane, currentViewPlane));

                // A move is needed when the sides differ, or when the distances differ beyond the
                // tolerance of IsDoublesEqual.
                if (viewsDirectionsSameTemplate != viewsDirectionsSameCurrent || !DoubleUtilities.IsDoublesEqual(templateDistFromVoiewToProjectionPlane, currentDistFromVoiewToProjectionPlane))
                {
                    double moveDist = 0;
                    var directionToMove = view.ViewDirection;

                    // Example with both views on the view-direction side, template distance 2 and
                    // current distance 5: moveDist is 2 - 5 = -3, so the viewer moves 3 units
                    // against the view direction.
                    if (viewsDirectionsSameCurrent)
                    {
                        if (viewsDirectionsSameTemplate)
                        {
                            moveDist = templateDistFromVoiewToProjectionPlane - currentDistFromVoiewToProjectionPlane;
                        }
                        else
                        {
                            moveDist = -(templateDistFromVoiewToProjectionPlane + currentDistFromVoiewToProjectionPlane);
                        }
                    }
                    else
                    {
                        // When the current view lies on the other side, the move uses the negated
                        // direction. With the template on the view-direction side, distances 2 and
                        // 5 give moveDist -7 and a displacement of 7 along the view direction,
                        // crossing the reference plane.
                        directionToMove = view.ViewDirection.Negate();

                        if (viewsDirectionsSameTemplate)
                        {
                            moveDist = -(templateDistFromVoiewToProjectionPlane + currentDistFromVoiewToProjectionPlane);
                        }
                        else
                        {
                            moveDist = templateDistFromVoiewToProjectionPlane - currentDistFromVoiewToProjectionPlane;
                        }
                    }

                    // Only the first viewer returned for the view is moved.
                    var viewers = ViewSectionHidingUtils.GetAllViewersFromView(view);

                    if (viewers.Count > 0)
                    {
                        ElementTransformUtils.MoveElement(doc, viewers[0].Id, directionToMove * moveDist);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the sheet template of the first sheet configuration item that has a view
        /// template and yields a sheet in doc, or null if none does.
        /// </summary>
        public static ViewSheet GetAnyTemplateSheet(DefaultWorkShopmanager dConfig, Document doc)
        {
            ViewSheet templateSheet = null;

            // The Where filter makes the typed foreach cast succeed for every item.
            foreach (AssemblyViewSheetConfigItem sheetAssemblyconfig in dConfig.AssemblyViewsConfig.AssemblyViewConfigItems.Where(x => x is AssemblyViewSheetConfigItem))
            {
                if (sheetAssemblyconfig.ViewTemplate != null)
                {
                    templateSheet = sheetAssemblyconfig.GetSheetTemplate(doc);

                    if (templateSheet != null)
                        break;
                }
            }

            return templateSheet;
        }

        /// <summary>
        /// Null when no template sheet is found; otherwise the assembly that GetAssemblyFromElement
        /// reports for the sheet.
        /// </summary>
        public static AssemblyInstance GetTemplateAssembly(DefaultWorkShopmanager dConfig, Document doc)
        {
            AssemblyInstance templ = null;

            var templateSheet = GetAnyTemplateSheet(dConfig, doc);

            if (templateSheet != null)
            {
                templ = templateSheet.GetAssemblyFromElement();
            }

            return templ;
        }
    }
}
