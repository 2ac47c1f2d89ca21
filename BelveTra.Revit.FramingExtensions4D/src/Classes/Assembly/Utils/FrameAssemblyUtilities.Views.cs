/*
 * Creates the views, sheets and schedules of assemblies from a workshop view configuration.
 * CreateAllAssemblyViewsGetDetailSectionA walks every assembly id and every configured item and
 * asks IsCreateView whether the item applies. It then creates the matching Revit assembly view,
 * applies the item's settings with SetViewByConfig and collects the view, with some kinds also
 * returned in their own out lists. IsCreateView ties creation to the layer map from
 * UpdateAssembly.GetLayerTypeToFramesBinding, so a layer-bound item gets a view only when its
 * layer type is in the map. The two CreateSingleSchedule methods build single-category schedules
 * whose category is taken from the item's schedule view template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.ElementExtentions;
using BelveTra.Geometry;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Parts;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using BelveTra.Utilities;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Revit.SortAndCope.Utilities;
using BelveTra.Revit.FramingExtensions4D.Forms.AssemblyErrorReport;
using BelveTra.Revit.FramingExtensions4D.Resources.ML;
using BelveTra.Revit.FramingExtensions4D.Classes.Settings;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.CustomViews;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils
{
    // Piece of FrameAssemblyUtilities split off (unchanged behaviour): the assembly views, sheet and
    // schedules made by a workshop configuration. The element and layer helpers build without it.
    public static partial class FrameAssemblyUtilities
    {
        /// <summary>
        /// Returns only the combined list; the four typed lists are discarded.
        /// </summary>
        public static List<View> CreateAllAssemblyViewsGetDetailSectionA(Document doc, List<ElementId> assemblyIds, AssemblyViewConfig assemblyConfig)
        {
            // Views are made for every configured item whether or not a matching layer frame
            // exists, because no layer frames are passed.
            return CreateAllAssemblyViewsGetDetailSectionA(doc, assemblyIds, assemblyConfig, out _, out _, out _, out _, null, false);
        }


        /// <summary>
        /// The out lists are always given new lists at the start, even when nothing is created.
        /// Errors are swallowed for each assembly, so the result holds whatever was made before a
        /// failure. With createViewsOnlyIfLayerFramesExists set, a layer-bound item is created only
        /// if its layer type is a key of the layer map. A null layerFrames gives an empty map, so
        /// only items whose layer type is NotSet are created.
        /// </summary>
        public static List<View> CreateAllAssemblyViewsGetDetailSectionA(Document doc, List<ElementId> assemblyIds, AssemblyViewConfig assemblyConfig,
            out List<ViewSection> viewSectionA, out List<ViewSection> elevationFront, out List<ViewSchedule> partListView,
            out List<ViewSchedule> materialTakeoffView, WallAndFrames layerFrames, bool createViewsOnlyIfLayerFramesExists = true)
        {
            List<View> allViews = new List<View>();
            viewSectionA = new List<ViewSection>();
            partListView = new List<ViewSchedule>();
            materialTakeoffView = new List<ViewSchedule>();
            elevationFront = new List<ViewSection>();
            // This is built before the try, so a failure here is not caught by this method.
            Dictionary<FrameLayerType, List<TotalFrame>> fltFrames =
                UpdateAssembly.GetLayerTypeToFramesBinding(layerFrames, true);

            // The outer try only guards the loop as a whole; failures for a single assembly are
            // caught inside.
            try
            {
                // A null config leaves every list empty. fltFrames is never null here, because the
                // binding always returns a dictionary.
                if (!(assemblyConfig is null) && !(fltFrames is null))
                {
                    // Example: a config with one DetailSectionA item and one ElevationFront item,
                    // run for two assemblies, yields four views in allViews, two in viewSectionA
                    // and two in elevationFront, in the order of assemblyIds and then of the
                    // configured items.
                    foreach (ElementId assID in assemblyIds)
                    {
                        try
                        {
                            // Each assembly has its own try, so one failing assembly does not stop
                            // views for the rest.
                            AssemblyData assBase = new AssemblyData(CollectorUtils.GetElement(doc, assID) as AssemblyInstance);


                            //Create specyfic 
                            foreach (var itemConfig in assemblyConfig.AssemblyViewConfigItems)
                            {
                                // Null entries in the configuration are skipped.
                                if (itemConfig != null)
                                {
                                    //Sprawdź czy zapisana w konfiguracji ma zostać stworzona
                                    if (itemConfig.IsCreateViewOrCreateFreeView(WorkshopViewType.AssemblyView))
                                    {
                                        //Sprawdź czy na podstawie ilości zbrojeń ma zostac stworzony widok
                                        if (IsCreateView(itemConfig, fltFrames, WorkshopViewType.AssemblyView, createViewsOnlyIfLayerFramesExists))
                                        {
                                            // Detail sections A, B and the plan detail are handled
                                            // before the switch. The flag keeps the switch from
                                            // making a second view for the same item.
                                            bool allreadyCreatedDetailSection = false;
                                            // The detail checks run on the item's view type before
                                            // the switch, so a type that passes one of them is
                                            // never handled by the switch.
                                            if (itemConfig.AssemblieViewType.IsDetailSectionA())
                                            {
                                                allreadyCreatedDetailSection = true;
                                                ViewSection detail = AssemblyViewUtils.CreateDetailSection(doc, assID, AssemblyDetailViewOrientation.DetailSectionA);
                                                itemConfig.SetViewByConfig(detail, assemblyConfig, assBase);
                                                // Only section A views go to viewSectionA. Section B
                                                // and plan details appear only in allViews.
                                                viewSectionA.Add(detail);
                                                allViews.Add(detail);
                                            }
                                            else if (itemConfig.AssemblieViewType.IsDetailSectionB())
                                            {
                                                allreadyCreatedDetailSection = true;
                                                ViewSection detail = AssemblyViewUtils.CreateDetailSection(doc, assID, AssemblyDetailViewOrientation.DetailSectionB);
                                                itemConfig.SetViewByConfig(detail, assemblyConfig, assBase);
                                                allViews.Add(detail);
                                            }
                                            else if (itemConfig.AssemblieViewType.IsPlanDetail())
                                            {
                                                allreadyCreatedDetailSection = true;
                                                ViewSection detail = AssemblyViewUtils.CreateDetailSection(doc, assID, AssemblyDetailViewOrientation.HorizontalDetail);
                                                itemConfig.SetViewByConfig(detail, assemblyConfig, assBase);
                                                allViews.Add(detail);
                                            }

                                            if (!allreadyCreatedDetailSection)
                                            {
                                                // Each case creates one view for the assembly,
                                                // applies the item's settings together with the
                                                // assembly data, and then collects the view.
                                                switch (itemConfig.AssemblieViewType)
                                                {
                                                    case RevitAssemblyViewType.TreeDOrtho:
                                                        View3D assminstance = AssemblyViewUtils.Create3DOrthographic(doc, assID);
                                                        itemConfig.SetViewByConfig(assminstance, assemblyConfig, assBase);
                                                        allViews.Add(assminstance);
                                                        break;
                                                    case RevitAssemblyViewType.SchedulePartList:
                                                        // Part lists go to partListView, which also receives
                                                        // the single-category schedules.
                                                        ViewSchedule psv = AssemblyViewUtils.CreatePartList(doc, assID);
                                                        itemConfig.SetViewByConfig(psv, assemblyConfig, assBase);
                                                        partListView.Add(psv);
                                                        allViews.Add(psv);
                                                        break;
                                                    case RevitAssemblyViewType.SingleCategorySchedule:
                                                        // The helper adds to partListView and allViews
                                                        // itself and swallows its own errors, so a failed
                                                        // schedule does not end the loop for this assembly.
                                                        CreateSingleSchedule(doc, partListView, allViews, assID, itemConfig, assemblyConfig);
                                                        break;
                                                    case RevitAssemblyViewType.ScheduleMaterialakeoff:
                                                        // Material takeoffs are listed in
                                                        // materialTakeoffView as well as in allViews.
                                                        ViewSchedule smt = AssemblyViewUtils.CreateMaterialTakeoff(doc, assID);
                                                        itemConfig.SetViewByConfig(smt, assemblyConfig, assBase);
                                                        materialTakeoffView.Add(smt);
                                                        allViews.Add(smt);
                                                        break;
                                                    case RevitAssemblyViewType.Sheet:
                                                        // The cast gives null for an item that is not a
                                                        // sheet config item. The sheet is then created with
                                                        // a null title block id, and SetSheetNumberStatic
                                                        // receives null.
                                                        AssemblyViewSheetConfigItem asci = itemConfig as AssemblyViewSheetConfigItem;

                                                        ElementId titleBlockId = null;
                                                        // This repeats the check made above, so for sheets
                                                        // it is always true at this point.
                                                        if (itemConfig.IsCreateViewOrCreateFreeView(WorkshopViewType.AssemblyView))
                                                        {
                                                            if (asci != null)
                                                            {
                                                                // A null id here means the configured title block
                                                                // was not found, which the warning below relies on.
                                                                titleBlockId = asci.GetTitleBlockId(doc);
                                                            }
                                                            ViewSheet sheet = AssemblyViewUtils.CreateSheet(doc, assID, titleBlockId);
                                                            itemConfig.SetViewByConfig(sheet, assemblyConfig, assBase);
                                                            // The sheet number is set after the config is
                                                            // applied, so the configured number is not
                                                            // overwritten by the view settings.
                                                            AssemblyViewSheetConfigItem.SetSheetNumberStatic(sheet, CollectorUtils.GetElement(doc, assID) as AssemblyInstance, asci);
                                                            allViews.Add(sheet);

                                                            if (asci != null)
                                                            {
                                                                // A named title block that is not found in the
                                                                // project is reported as a warning, and the sheet is
                                                                // still created with the default title block.
                                                                if (!string.IsNullOrWhiteSpace(asci.TitleBlockName) && titleBlockId == null)
                                                                {
                                                                    AssemblyErrorLoger.Log(ReportItemType.TitleBlockNotFoundInCurentProject, sheet, string.Format(
                                                                        SmartAssembliesML.GetString(SmartAssemblies.warnTitleBlockNotFoundInCurentProject), asci.TitleBlockFullName));
                                                                }
                                                            }
                                                        }
                                                        break;
                                                    // An Invalid view type creates nothing and raises no
                                                    // error.
                                                    case RevitAssemblyViewType.Invalid:
                                                        break;
                                                    // The elevation cases differ only in the orientation
                                                    // passed to CreateDetailSection.
                                                    case RevitAssemblyViewType.ElevationTop:
                                                        {
                                                            ViewSection detail = AssemblyViewUtils.CreateDetailSection(doc, assID, AssemblyDetailViewOrientation.ElevationTop);
                                                            itemConfig.SetViewByConfig(detail, assemblyConfig, assBase);
                                                            allViews.Add(detail);
                                                        }
                                                        break;
                                                    case RevitAssemblyViewType.ElevationBottom:
                                                        {
                                                            ViewSection detail = AssemblyViewUtils.CreateDetailSection(doc, assID, AssemblyDetailViewOrientation.ElevationBottom);
                                                            itemConfig.SetViewByConfig(detail, assemblyConfig, assBase);
                                                            allViews.Add(detail);
                                                        }
                                                        break;
                                                    case RevitAssemblyViewType.ElevationRight:
                                                        {
                                                            ViewSection detail = AssemblyViewUtils.CreateDetailSection(doc, assID, AssemblyDetailViewOrientation.ElevationRight);
                                                            itemConfig.SetViewByConfig(detail, assemblyConfig, assBase);
                                                            allViews.Add(detail);
                                                        }
                                                        break;
                                                    case RevitAssemblyViewType.ElevationLeft:
                                                        {
                                                            ViewSection detail = AssemblyViewUtils.CreateDetailSection(doc, assID, AssemblyDetailViewOrientation.ElevationLeft);
                                                            itemConfig.SetViewByConfig(detail, assemblyConfig, assBase);
                                                            allViews.Add(detail);
                                                        }
                                                        break;
                                                    case RevitAssemblyViewType.ElevationFront:
                                                        {
                                                            ViewSection detail = AssemblyViewUtils.CreateDetailSection(doc, assID, AssemblyDetailViewOrientation.ElevationFront);
                                                            itemConfig.SetViewByConfig(detail, assemblyConfig, assBase);
                                                            // Only front elevations go to elevationFront. The
                                                            // other elevations appear only in allViews.
                                                            elevationFront.Add(detail);
                                                            allViews.Add(detail);
                                                        }
                                                        break;
                                                    case RevitAssemblyViewType.ElevationBack:
                                                        {
                                                            ViewSection detail = AssemblyViewUtils.CreateDetailSection(doc, assID, AssemblyDetailViewOrientation.ElevationBack);
                                                            itemConfig.SetViewByConfig(detail, assemblyConfig, assBase);
                                                            allViews.Add(detail);
                                                        }
                                                        break;
                                                    // Any view type not listed here makes no view and
                                                    // raises no error.
                                                    default:
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch
            {
            }
            // Partial results are returned even after a caught failure.
            return allViews;
        }

        /// <summary>
        /// Decides whether an item should make a view. With the layer requirement, an enabled item
        /// is created when its layer type is NotSet or is a key of fltFrames, so a layer that holds
        /// only null sheathing placeholders also counts. Example: an enabled item bound to a layer
        /// type missing from the map gives false, while the same item with
        /// createViewsOnlyIfLayerFramesExists false gives true.
        /// </summary>
        public static bool IsCreateView(IViewConfigItem itemConfig, Dictionary<FrameLayerType, List<TotalFrame>> fltFrames,
            WorkshopViewType workshopViewType, bool createViewsOnlyIfLayerFramesExists = true)
        {
            try
            {
                // Without the layer requirement, only the config flag decides.
                if (!createViewsOnlyIfLayerFramesExists)
                {
                    return itemConfig.IsCreateViewOrCreateFreeView(workshopViewType);
                }

                // A null map or null item, a disabled item, or an exception inside the try all
                // fall through to the closing return, which asks the config flag alone.
                if (fltFrames != null && itemConfig != null)
                {
                    if (itemConfig.IsCreateViewOrCreateFreeView(workshopViewType))
                    {
                        //Jeżeli warstwwa typu FramingLayerType.NotSet lub warstatwa z dictionary to stwórz widok.
                        if (itemConfig.LayerType == FrameLayerType.NotSet || fltFrames.ContainsKey(itemConfig.LayerType))
                        {
                            return true;
                        }
                        else
                        {
                            // A layer type with no entry in the map suppresses the view even
                            // though the flag allows it.
                            return false;
                        }
                    }
                }
            }
            catch
            {
            }

            //Domyślne zachowanie zwraca co zaznaczone dla danego typu widoku.
            return itemConfig.IsCreateViewOrCreateFreeView(workshopViewType);
        }

        /// <summary>
        /// Creates a single-category schedule for the assembly and adds it to both lists on
        /// success. Any failure is swallowed, and then nothing is added.
        /// </summary>
        private static void CreateSingleSchedule(Document doc, List<ViewSchedule> partListView, List<View> allViews,
            ElementId assID, AssemblyViewConfigItem itemConfig, AssemblyViewConfig assemblyConfig)
        {

            try
            {
                // The schedule's category comes from its view template. A template without a
                // category creates no schedule.
                ViewSchedule schViw = itemConfig.ViewTemplate.GetViewTemplate(doc, null, itemConfig) as ViewSchedule;
                if (schViw != null && schViw.Definition.CategoryId != ElementId.InvalidElementId)
                {
                    ViewSchedule smt = AssemblyViewUtils.CreateSingleCategorySchedule(doc, assID, schViw.Definition.CategoryId);
                    // No AssemblyData is passed here, unlike the other views.
                    itemConfig.SetViewByConfig(smt, assemblyConfig);
                    partListView.Add(smt);
                    allViews.Add(smt);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Performs the same template lookup as the private overload, but returns the schedule
        /// without applying the item's settings or adding it to any list.
        /// </summary>
        public static ViewSchedule CreateSingleSchedule(Document doc, ElementId assID, AssemblyViewConfigItem itemConfig)
        {

            try
            {
                // A template that is not a ViewSchedule gives null from the cast, so no schedule
                // is created.
                ViewSchedule schViw = itemConfig.ViewTemplate.GetViewTemplate(doc, null, itemConfig) as ViewSchedule;
                if (schViw != null && schViw.Definition.CategoryId != ElementId.InvalidElementId)
                {
                    return AssemblyViewUtils.CreateSingleCategorySchedule(doc, assID, schViw.Definition.CategoryId);
                }
            }
            catch
            {

            }

            // Null means no template, no category, or a failure while creating the schedule.
            return null;
        }
    }
}
