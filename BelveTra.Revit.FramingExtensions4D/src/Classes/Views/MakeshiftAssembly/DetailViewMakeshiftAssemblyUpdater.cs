/*
 * Creates and refreshes the detail views that stand in for assembly views of framing hosts such as
 * walls, floors and roofs, without creating real Revit assemblies. UpdateVirtualAssemblies drives
 * the refresh for each host in a fixed order: it purges orphaned views, clears schedules,
 * dimensions and tags, drops or updates existing views by configuration, and creates the missing
 * ones. It then fits each crop box's rotation, size and position, rotates the views, applies
 * visibility, dimensions and tags them, and places grid annotations. CreateSmartViews builds
 * section, callout and 3D views from a smart-view configuration. The static helpers reorient Revit
 * crop boxes by moving or rotating the crop box element, and some of them commit and restart a
 * caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Ac.ProgressBar;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.GlobalConstants;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.CustomViews;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement.Rotate;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Services;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.ApplicationServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Views.Annotations;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Views.SmartViews;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly
{

    public class DetailViewMakeshiftAssemblyUpdater : DetailViewMakeshiftAssemblyControllerBase
    {
        /// <summary>
        /// Supplies the assembly view configuration that drives which views exist and how they are
        /// sized, named and rotated.
        /// </summary>
        private readonly DefaultWorkShopmanager _configuration;
        private readonly ISmartTags _taggingManager;
        /// <summary>
        /// Caller-owned transaction; it is handed on to dimensioning and tagging, and stays null
        /// when the first constructor is used.
        /// </summary>
        private readonly Transaction _tr ;
        private readonly UIApplication _uiApp;

        /// <summary>
        /// Forwarded unchanged to DimensionAndTagViews so that the tagging step knows the run came
        /// from an update.
        /// </summary>
        private readonly bool _calledFromUpdate;
        private readonly ISmartDimensionsAvailableParameterFilters _documentParametersProvider;
        /// <summary>
        /// Chooses the strategy in UpdateViewSectionBoxSizePositionAndRotation: true delegates to
        /// AlignFreeDetailsViewsByTemplateAssembly, false uses the inner rotate, size and position
        /// sequence.
        /// </summary>
        private readonly bool _tryToAlignFreeViewsByTemplate = false;

        /// <summary>
        /// Lighter constructor: it leaves the tagging manager, transaction and UIApplication null
        /// and keeps template alignment off.
        /// </summary>
        public DetailViewMakeshiftAssemblyUpdater(UIDocument uiDoc, DefaultWorkShopmanager configuration, ISmartDimensionsAvailableParameterFilters documentParametersProvider) : base(uiDoc)
        {
            _documentParametersProvider = documentParametersProvider;
            _configuration = configuration;
        }

        /// <summary>
        /// Full constructor used for updates; it turns template alignment on and keeps everything
        /// DimensionAndTagViews needs.
        /// </summary>
        public DetailViewMakeshiftAssemblyUpdater(UIApplication uiApp, DefaultWorkShopmanager configuration,
            ISmartTags taggingManager, Transaction tr, ISmartDimensionsAvailableParameterFilters documentParametersProvider, bool calledFromUpdate = false) : base(uiApp.ActiveUIDocument)
        {
            _configuration = configuration;
            _taggingManager = taggingManager;
            _tr = tr;
            _uiApp = uiApp;
            _calledFromUpdate = calledFromUpdate;
            _documentParametersProvider = documentParametersProvider;
            _tryToAlignFreeViewsByTemplate = true;
        }

        /// <summary>
        /// Refreshes the views of each host in frameHosts and returns Cancelled when the user stops
        /// the progress bar. Any exception is caught and the method then returns Succeeded, leaving
        /// hosts after the failing one unprocessed.
        /// </summary>
        public Result UpdateVirtualAssemblies( List<WallAndFrames> frameHosts)
        {
            // Records whether a caller already shows a progress bar, so this method only opens and
            // hides its own, and otherwise writes to the comment line instead of the title and
            // status.
            var progressBarIsShown = Progress.IsShown;
            try
            {
                if (!progressBarIsShown)
                {
                    Progress.Show(FramingLocalizationUtils.GetString("messageUpatingViews", ""), true);
                    Progress.ShowCancelButton();
                }

                var step = 0;
                // Views whose host element is gone are removed once, before the loop, so they are
                // not matched against configuration items below.
                new DetailViewMakeshiftAssemblyPurger(UiDoc.Document).PurgeViewsWithNoHost(GroupedMakeshiftViews, true, true);

                var assemblyConfig = _configuration.AssemblyViewsConfig;
                foreach (WallAndFrames selectionInfo in frameHosts)
                {
                    // Cancellation is polled between each expensive stage so a stop request takes
                    // effect before the next batch of view edits.
                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                        return Result.Cancelled;


                    if (!progressBarIsShown)
                    {
                        // With three hosts the status reads step 1 of 3, 2 of 3 and 3 of 3; step
                        // is pre-incremented so counting starts at 1.
                        Progress.SetStatus(string.Format(FramingLocalizationUtils.GetString("messageUpdatingMultipleSectionViews", ""),
                            ++step, frameHosts.Count));
                        Progress.SetTitle(
                            FramingLocalizationUtils.GetString("messageUpatingViews", "") + ". " +
                            string.Format(FramingLocalizationUtils.GetString("globalMessagElementMark", ""),
                                ParameterUtilsAc.GetMark(selectionInfo.FrameHost.DirectFrameHost)));
                    }
                    else
                    {
                        Progress.SetComment(string.Format(FramingLocalizationUtils.GetString("messageUpdatingMultipleSectionViews", ""),
                            ++step, frameHosts.Count));
                    }
                    
                    var framingHost = selectionInfo.FrameHost;

                    List<View> allViewsOfHost = GetAllViewsOfHost(framingHost.DirectFrameHost, false);
                    // Frames grouped by layer type decide, through the configuration, which view
                    // items are needed for this host.
                    Dictionary<FrameLayerType, List<TotalFrame>> layerTypeToFramesBinding = UpdateAssembly.GetLayerTypeToFramesBinding(selectionInfo, true);
                    
                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                        return Result.Cancelled;


                    // Old schedules, dimensions and tags are deleted before views are changed or
                    // created, so annotations are rebuilt from scratch later in this iteration.
                    UpdateAssembly.DeleteSchedules(allViewsOfHost);
                    UpdateAssembly.DeleteDimensionsAndTags(allViewsOfHost, UiDoc.Document, null);
                    // Removes views that are no longer configured and reapplies settings to the
                    // rest; allViewsOfHost is passed by ref so the list afterwards holds only the
                    // surviving views, and the callback applies config and naming through
                    // SetViewByConfig with the host as main element.
                    UpdateAssembly.DeleteNotNeededViewsUpdateExistingByConfig(ref allViewsOfHost, assemblyConfig, layerTypeToFramesBinding, 
                        UiDoc.Document, WorkshopViewType.FreeSectionView, default(AssemblyInstance), DetailViewMakeshiftAssemblyCreator.GetViewNamePrefix(framingHost.DirectFrameHost),
                        (c, view, config, isUpdate) => { SetViewByConfig(c, view, config, isUpdate, framingHost.DirectFrameHost); });

                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                        return Result.Cancelled;

                    // Adds only the configured section views that have no equal view yet,
                    // appending them to the same list.
                    CreateMissingViews(ref allViewsOfHost, assemblyConfig, framingHost, layerTypeToFramesBinding);

                    // Crop geometry is fitted before Rotate so that the configured rotation is
                    // applied to views already aligned and sized to the host.
                    UpdateViewSectionBoxSizePositionAndRotation(allViewsOfHost, _configuration, assemblyConfig, framingHost);
                    Rotate(allViewsOfHost, assemblyConfig);

                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                        return Result.Cancelled;

                    // A host with no views left skips visibility, annotation and grid placement
                    // entirely.
                    if (allViewsOfHost.Any())
                    {
                        UpdateAssembly.ApplyVisibilityForViews(new AssemblyAndFramesInAssembly(
                            null,
                            selectionInfo
                        ), assemblyConfig, UiDoc.Document, allViewsOfHost);

                        // Regeneration runs after visibility changes so that dimensioning and
                        // tagging see the updated view state.
                        DocumentRefreshUtils.RegenerateDocument(UiDoc.Document);

                        DetailViewMakeshiftAssemblyCreator.DimensionAndTagViews(selectionInfo, framingHost, _configuration, _documentParametersProvider,  allViewsOfHost, layerTypeToFramesBinding, _taggingManager, _uiApp, _tr, _calledFromUpdate);
                        if (Progress.IsShown && Progress.WasTerminatedByUser)
                            return Result.Cancelled;
                        
                        new GridAnnotationPlacer().PlaceGridAnnotations(framingHost,allViewsOfHost, assemblyConfig);
                    }
                }
            }
            catch 
            {
                //ignored
            }
            finally
            {
                // The bar is hidden only when this method opened it; a bar owned by a caller stays
                // up.
                if (Progress.IsShown && !progressBarIsShown)
                    Progress.Hide(true);
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Applies each view's configured section rotation one view at a time; a failure on one
        /// view is swallowed so the remaining views still rotate.
        /// </summary>
        private void Rotate(List<View> allViewsOfHost, AssemblyViewConfig conf)
        {
            foreach (var view in allViewsOfHost)
            {
                try
                {
                    // Looks up the configuration item matching this view, which gives both the
                    // view type and the rotation settings.
                    var itemConfig = conf.GetViewParameters(view);
                    var overrider =
                        new AssemblyViewRotater(itemConfig.AssemblieViewType, itemConfig);
                    overrider.RotateViewSection(view, conf, new AssemblyData(), false, false);

                }
                catch
                {
                    //ignored
                }
            }
        }

        /// <summary>
        /// Chooses between template-based alignment and the inner sequence according to the flag
        /// set by the constructor.
        /// </summary>
        private void UpdateViewSectionBoxSizePositionAndRotation(List<View> allViewsOfHost,
            DefaultWorkShopmanager conf,  AssemblyViewConfig assemblyConfig, FramingHost framingHost)
        {
            if (_tryToAlignFreeViewsByTemplate)
            {
                new AlignFreeDetailsViewsByTemplateAssembly(this).UpdateViewSectionBoxSizePositionAndRotation(allViewsOfHost, _configuration, assemblyConfig, framingHost);

            }
            else
            {
                UpdateViewSectionBoxSizePositionAndRotationInner(allViewsOfHost, conf, assemblyConfig, framingHost);
            }
        }
        /// <summary>
        /// For each view, computes the target box, then rotates, resizes and recenters the crop box
        /// in that order. Recentering comes last because it measures the crop box's current center,
        /// which rotation and resizing change. Errors on one view are skipped.
        /// </summary>
        public void UpdateViewSectionBoxSizePositionAndRotationInner(List<View> allViewsOfHost,
           DefaultWorkShopmanager conf, AssemblyViewConfig assemblyConfig, FramingHost framingHost)
        {
            foreach (var view in allViewsOfHost)
            {
                try
                {
                    // The viewer element is the crop box element of the view; rotation and move
                    // act on it rather than on the view.
                    var cropBoxElement = ViewUtils.GetViewer(view);
                    var viewParameters = conf.AssemblyViewsConfig.GetViewParameters(view);
                    BoundingBoxXYZ neededSectionBox = DetailViewSectionBoxCalculator.GetViewSectionBox(assemblyConfig, viewParameters, framingHost, true);

                    UpdateRotation(framingHost, assemblyConfig, viewParameters, cropBoxElement, view);
                    UpdateSize(view, neededSectionBox);
                    UpdatePosition(assemblyConfig, viewParameters, framingHost, view, cropBoxElement);
                }
                catch
                {
                    //ignored
                }
            }
        }
        /// <summary>
        /// Smart-view counterpart of the inner update: 3D views get a section box with the crop
        /// hidden, other views get their crop box rotated and resized. Every view is then
        /// recentered on the box computed without gabarits.
        /// </summary>
        public static void UpdateSmartViewSectionBoxSizePositionAndRotation(List<View> allViewsOfHost,
            SmartViewsWorkShopmanager conf, SmartViewConfig assemblyConfig, FramingHost framingHost)
        {
            foreach (var view in allViewsOfHost)
            {
                try
                {
                    var cropBoxElement = ViewUtils.GetViewer(view);
                    var viewParameters = conf.SmartViewsConfig.GetViewParameters(view);
                    BoundingBoxXYZ neededSectionBox = DetailViewSectionBoxCalculator.GetViewSectionBoxSmartViews(assemblyConfig, viewParameters, new List<FramingHost>() { framingHost }, out ElementInDetailViewGabarits gabarits, true);


                    // For 3D views the box becomes the section box and cropping is turned off, so
                    // no rotation or resizing of a crop box happens.
                    if (viewParameters.AssemblieViewType == RevitAssemblyViewType.TreeDOrtho)
                    {
                        ((View3D)view).SetSectionBox(neededSectionBox);
                        ((View3D)view).IsSectionBoxActive = true;
                        view.CropBoxVisible = false;
                        view.CropBoxActive = false;
                    }
                    else
                    {
                        // The global host type is written before UpdateRotation, which consults
                        // GLOBAL_STATE.IsFloorRoof; this method does not reset it afterwards, so
                        // the value stays set for later calls.
                        if (framingHost.DirectFrameHost is Floor)
                        {
                            GLOBAL_STATE.FRAME_HOST_TYPE = FrameHostType.FloorFrame;
                        }
                        if (framingHost.DirectFrameHost is FootPrintRoof)
                        {
                            GLOBAL_STATE.FRAME_HOST_TYPE = FrameHostType.RoofFrame;
                        }

                        UpdateRotation(framingHost, assemblyConfig, viewParameters, cropBoxElement, view);
                        UpdateSize(view, neededSectionBox);
                    }

                    // A second box, computed with the last flag false, supplies only the target
                    // center for the move below.
                    BoundingBoxXYZ noGab= DetailViewSectionBoxCalculator.GetViewSectionBoxSmartViews(assemblyConfig, viewParameters, new List<FramingHost>() { framingHost }, out ElementInDetailViewGabarits gab, false);

                    // Centers are taken in model coordinates by transforming Min and Max first;
                    // averaging raw Min and Max would give a point in each box's own frame.
                    XYZ noGabCenter = (noGab.Transform.OfPoint(noGab.Min) + noGab.Transform.OfPoint(noGab.Max)) / 2;

                    XYZ viewCenter = (view.CropBox.Transform.OfPoint(view.CropBox.Min) + view.CropBox.Transform.OfPoint(view.CropBox.Max)) / 2;

                    XYZ dif = (noGabCenter - viewCenter);

                    // Moving the crop box element by the difference of the two centers shifts the
                    // view so its center matches the target, without changing its size or
                    // rotation.
                    ElementTransformUtils.MoveElement(cropBoxElement.Document, cropBoxElement.Id, dif);
                }
                catch
                {
                    //ignored
                }
            }
        }

        /// <summary>
        /// Shifts the crop box so its center matches the center of the needed box. For example, a
        /// target center at (10,0,0) and a current center at (8,1,0) gives a move of (2,-1,0).
        /// </summary>
        public static void UpdatePosition(IViewConfig assemblyConfig, IViewConfigItem viewParameters, FramingHost framingHost,
            View v, Element cropBoxElement)
        {
            BoundingBoxXYZ neededSectionBox =
      DetailViewSectionBoxCalculator.GetViewSectionBox(assemblyConfig, viewParameters, framingHost, false);

            XYZ center = (neededSectionBox.Transform.OfPoint(neededSectionBox.Min) + neededSectionBox.Transform.OfPoint(neededSectionBox.Max)) / 2;

            XYZ viewCenter = (v.CropBox.Transform.OfPoint(v.CropBox.Min) + v.CropBox.Transform.OfPoint(v.CropBox.Max)) / 2;

            XYZ dif = (center - viewCenter);

            ElementTransformUtils.MoveElement(cropBoxElement.Document, cropBoxElement.Id, dif);

        }

        /// <summary>
        /// Writes the needed Min and Max into a clone of the crop box, keeping the view's own
        /// transform, and assigns it only when either corner differs per
        /// PointUtils.IsTwoPointsEqual.
        /// </summary>
        public static void UpdateSize(View v, BoundingBoxXYZ neededSectionBox)
        {
            var viewCropBox = v.CropBox.Clone();
            if (!PointUtils.IsTwoPointsEqual(viewCropBox.Min, neededSectionBox.Min) ||
                !PointUtils.IsTwoPointsEqual(viewCropBox.Max, neededSectionBox.Max))
            {
                viewCropBox.Min = neededSectionBox.Min;
                viewCropBox.Max = neededSectionBox.Max;
                v.CropBox = viewCropBox;
            }
        }

        /// <summary>
        /// Builds the target axes from the host's frame vectors, flipped when the host's front and
        /// back views are reversed. It adapts them to the view's configured direction and rotates
        /// the crop box element about its current center from its current axes to those targets.
        /// </summary>
        public static void UpdateRotation(FramingHost frameHost, IViewConfig assemblyConfig, IViewConfigItem viewParameters,
            Element cropBoxElement, View v)
        {
            var frameVectors = frameHost.Fv;

            Transform t = frameVectors.ToTransform();
            if (assemblyConfig.GetReverseFrontBackViews(frameHost))
            {
                t = frameVectors.ToFlipedFrontViewTransform();
            }

            // Floor and roof hosts get extra treatment here depending on the global host type set
            // elsewhere, as in UpdateSmartViewSectionBoxSizePositionAndRotation.
            if (GLOBAL_STATE.IsFloorRoof())
            {
                DetailViewSectionBoxCalculator.GetFloorRoofVectorsAsWall(t);
            }

            t = DetailViewSectionBoxCalculator.GetNeededViewDirections(t, viewParameters);

            // The rotation pivot is the crop box center in model coordinates, so the view turns in
            // place.
            XYZ origin = PointUtils.GetMiddlePoint(v.CropBox.Transform.OfPoint(v.CropBox.Min),
                v.CropBox.Transform.OfPoint(v.CropBox.Max));

            TransformUtils.RotateToXYZPlane(cropBoxElement, v.CropBox.Transform.BasisX,
                v.CropBox.Transform.BasisY, v.CropBox.Transform.BasisZ, t.BasisX, t.BasisY, t.BasisZ,
                origin);
        }

        /// <summary>
        /// Creates a detail section for each configured free-section item that passes the create
        /// checks and has no equal view in allViews. Each new view is configured, named, appended
        /// to allViews and linked to the host; a failure on one item is skipped.
        /// </summary>
        public void CreateMissingViews(ref List<View> allViews, AssemblyViewConfig assemblyConfig,
            FramingHost framingHost, Dictionary<FrameLayerType, List<TotalFrame>> fltFrames)
        {
            try
            {
                if (assemblyConfig != null && framingHost != null)
                {
                    foreach (AssemblyViewConfigItem c in assemblyConfig.AssemblyViewConfigItems)
                    {
                        try
                        {
                            var viewNamePrefix = DetailViewMakeshiftAssemblyCreator.GetViewNamePrefix(framingHost.DirectFrameHost);

                            // Items that are null or not meant for free section views are skipped,
                            // as are items the layer frames say not to create.
                            if (c == null || c.IsCreateViewOrCreateFreeView(WorkshopViewType.FreeSectionView) == false)
                                continue;

                            if (!FrameAssemblyUtilities.IsCreateView(c, fltFrames, WorkshopViewType.FreeSectionView, true))
                                continue;

                            // An equal existing view means the item is already covered, which
                            // keeps repeated updates from creating duplicates.
                            if (UniqueComparer.GetEqualView(allViews, c) != null)
                                continue;

                            // Only section view types are created here; other types are silently
                            // skipped.
                            if (c.AssemblieViewType.IsSectionView())
                            {
                                
                                BoundingBoxXYZ neededSectionBox = DetailViewSectionBoxCalculator.GetViewSectionBox(assemblyConfig, c, framingHost, false);
                                var detailViewTypeId = DetailViewMakeshiftAssemblyUtils.GetDetailViewTypeId(framingHost.Document);
                                var section = ViewSection.CreateDetail(framingHost.Document, detailViewTypeId, neededSectionBox);
                                if (section != null)
                                {
                                    SetViewByConfig(c, section, assemblyConfig, false, framingHost.DirectFrameHost);
                                    allViews.Add(section);
                                    // The stored link is what lets later updates find this view
                                    // again as belonging to the host.
                                    PersistLinkBetweenViewAndElement(framingHost.DirectFrameHost, section);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }

        }

        /// <summary>
        /// Creates smart views for the first host of lFramingHost, using all hosts for box
        /// calculation and isolation. Each eligible item yields ViewNumber + 1 views, so ViewNumber
        /// 2 creates three, as 3D isometric views or detail sections with an optional rotated
        /// callout. It returns early when the user cancels, checked after each item.
        /// </summary>
        public void CreateSmartViews(ref List<View> allViews, SmartViewConfig viewConfig, List<FramingHost> lFramingHost, Dictionary<FrameLayerType, List<TotalFrame>> fltFrames, bool useForStackElementViews = false, string customViewName = null, FramingHost stackViewFv = null, Transaction tr = null)
        {
            try
            {
                FramingHost first = lFramingHost.FirstOrDefault();

                if (viewConfig != null && first != null)
                {
                    foreach (SmartViewConfigItem c in viewConfig.AssemblyViewConfigItems)
                    {
                        try
                        {
                            // The item inherits the config-wide crop region visibility;
                            // CopyCropSettingsFrom may override it later for 3D views.
                            c.CropRegionVisible = viewConfig.CropRegionVisible;

                            string customElementViewName = null;

                            // A custom name, when given, replaces the element part of the name for
                            // every view this call creates.
                            if (customViewName != null)
                            {
                                customElementViewName = customViewName;
                            }

                            if (c == null || c.IsCreateViewOrCreateFreeView(WorkshopViewType.FreeSectionView) == false)
                                continue;

                            if (!FrameAssemblyUtilities.IsCreateView(c, fltFrames, WorkshopViewType.FreeSectionView, true))
                                continue;

                            if (UniqueComparer.GetEqualView(allViews, c) != null)
                                continue;

                            // Besides section types, only the 3D ortho type is supported; any
                            // other item is skipped.
                            if (!c.AssemblieViewType.IsSectionView() && c.AssemblieViewType != RevitAssemblyViewType.TreeDOrtho)
                                continue;

                            c.SetDoc(first.DirectFrameHost.Document);

                            if (c.AssemblieViewType == RevitAssemblyViewType.TreeDOrtho)
                            {
                                // Uses the first 3D view family type in the document for every
                                // isometric view created below.
                                ViewFamilyType viewFamilyType = new FilteredElementCollector(first.Document).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().FirstOrDefault((ViewFamilyType x) => x.ViewFamily == ViewFamily.ThreeDimensional);

                                for (int i = 0; i < (int)c.ViewNumber + 1; i++)
                                {
                                    View3D view = View3D.CreateIsometric(first.Document, viewFamilyType.Id);
                                    // The box is recomputed for each copy; stack-element mode and
                                    // stackViewFv feed the calculator.
                                    var BoundingBox = DetailViewSectionBoxCalculator.GetViewSectionBoxSmartViews(viewConfig, c, lFramingHost, out ElementInDetailViewGabarits gab, false, useForStackElementViews, stackViewFv);
                                    view.SetSectionBox(BoundingBox);

                                    // Looks along (1,1,-1)/sqrt(3), down and diagonally, with up
                                    // (1,1,2)/sqrt(6); their dot product is 1+1-2 = 0, so the two
                                    // unit vectors are perpendicular as ViewOrientation3D needs.
                                    XYZ viewDirection = new XYZ(Math.Sqrt(1.0 / 3.0), Math.Sqrt(1.0 / 3.0), 0 - Math.Sqrt(1.0 / 3.0));
                                    XYZ upDirection = new XYZ(Math.Sqrt(1.0 / 6.0), Math.Sqrt(1.0 / 6.0), Math.Sqrt(2.0 / 3.0));

                                    // The eye sits one unit from the box origin along the view
                                    // direction; an orthographic projection does not depend on
                                    // that distance.
                                    XYZ eye = BoundingBox.Transform.Origin + viewDirection;

                                    ViewOrientation3D orientation = new ViewOrientation3D(eye, upDirection, viewDirection);
                                    view.SetOrientation(orientation);
                                    Set3DViewCropRegion(view, BoundingBox);
                                    var cropBox = view.CropBox;
                                    // A referenced template view, if any, replaces the crop
                                    // extents just set, before the box is written back to the
                                    // view.
                                    CopyCropSettingsFrom(first, c, cropBox);
                                    view.CropBox = cropBox;
                                    view.IsSectionBoxActive = true;
                                    c.SetViewByConfig(view, viewConfig, null, c, false, false, "", false);
                                    SetViewNameWithTryCounter(viewConfig.DetailViewNameSettings, first.DirectFrameHost, c, view, customElementViewName);
                                    IsolateElementLogic.DoIsolationLogic(view, viewConfig, lFramingHost.Select(x => x.DirectFrameHost));
                                    allViews.Add(view);
                                }
                            }
                            else
                            {
                                // The box and the detail view type are computed once and shared by
                                // all copies of this item.
                                var BoundingBox = DetailViewSectionBoxCalculator.GetViewSectionBoxSmartViews(viewConfig, c, lFramingHost, out ElementInDetailViewGabarits gab, false, useForStackElementViews, stackViewFv);
                                var detailViewTypeId = DetailViewMakeshiftAssemblyUtils.GetDetailViewTypeId(first.Document);

                                for (int i = 0; i < (int)c.ViewNumber + 1; i++)
                                {
                                    var section = ViewSection.CreateDetail(first.Document, detailViewTypeId, BoundingBox);
                                    if (section != null)
                                    {
                                        c.SetViewByConfig(section, viewConfig, null, c, false, false, "",false);
                                        SetViewNameWithTryCounter(viewConfig.DetailViewNameSettings, first.DirectFrameHost, c, section, customElementViewName);
                                        
                                        // The section viewer is flipped by 180 degrees twice in a
                                        // row before any callout is made.
                                        new ViewSectionRotater().FlipSectionViewer180(section);
                                        new ViewSectionRotater().FlipSectionViewer180(section);

                                        // A callout is only made when the item asks for a rotation
                                        // and a transaction was supplied, because
                                        // CalloutCreationLogic commits and restarts it.
                                        if (c.ViewSectionRotationType != ViewSectionRotation.NoRotation && tr != null)
                                        {
                                            var callout = CalloutCreationLogic(tr, first, c, gab, BoundingBox, detailViewTypeId, section);
                                            c.SetViewByConfig(callout, viewConfig, null, c, false, false, "",false);

                                            // The callout takes the section's configured name and
                                            // the section gets a parent suffix, so the rotated
                                            // callout carries the main name.
                                            string name = section.Name;

                                            section.Name = CalloutName(section.Name);
                                            callout.Name = name;
                                            allViews.Add(callout);
                                            IsolateElementLogic.DoIsolationLogic(callout, viewConfig, lFramingHost.Select(x => x.DirectFrameHost));
                                        }

                                        IsolateElementLogic.DoIsolationLogic(section, viewConfig, lFramingHost.Select(x => x.DirectFrameHost));
                                        allViews.Add(section);
                                        PersistLinkBetweenViewAndElement(first.DirectFrameHost, section);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // ignored
                        }

                        if (Progress.IsShown && Progress.WasTerminatedByUser)
                        {
                            return;
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }

        }

        /// <summary>
        /// Gives the 3D view a cube-shaped crop box centered on its own origin, with each side
        /// equal to the sum of the two largest section box dimensions. For a box of 2 by 5 by 3 the
        /// sorted sizes are 2, 3, 5, so every side is 8 and the crop box runs from -4 to 4.
        /// </summary>
        private static void Set3DViewCropRegion(View3D view3D, BoundingBoxXYZ view3dSectionBox)
        {
            double[] dims = new double[3];

            dims[0] = view3dSectionBox.Max.X - view3dSectionBox.Min.X;

            dims[1] = view3dSectionBox.Max.Y - view3dSectionBox.Min.Y;

            dims[2] = view3dSectionBox.Max.Z - view3dSectionBox.Min.Z;

            dims = dims.OrderBy(x => x).ToArray();

            double X = dims[2] + dims[1];
            double Y = dims[2] + dims[1];
            double Z = dims[2] + dims[1];

            var cropBox = view3D.CropBox;
            XYZ min3D = new XYZ(-X / 2, -Y / 2, -Z / 2);
            XYZ max3D = new XYZ(X / 2, Y / 2, Z / 2);
            cropBox.Min = min3D;
            cropBox.Max = max3D;

            view3D.CropBox = cropBox;
        }

        /// <summary>
        /// When the item names a template view by unique id, copies that view's crop extents as a
        /// box centered at zero into viewBoundingBox. It also stores the view's crop region
        /// visibility and crop state on the item. An empty or "-1" id, or an element that is not a
        /// view, changes nothing.
        /// </summary>
        public static void CopyCropSettingsFrom(FramingHost framingHost, SmartViewConfigItem itemConfig, BoundingBoxXYZ viewBoundingBox)
        {
            if (itemConfig.CropSettings != null &&
                !string.IsNullOrWhiteSpace(itemConfig.CropSettings.GUID) &&
                itemConfig.CropSettings.GUID != "-1")
            {
                Element element = framingHost.Document.GetElement(itemConfig.CropSettings.GUID);

                if (element is View view)
                {
                    var box = view.CropBox;
                    var xLenght = Math.Abs(box.Max.X - box.Min.X);
                    var yLenght = Math.Abs(box.Max.Y - box.Min.Y);
                    var zLenght = Math.Abs(box.Max.Z - box.Min.Z);

                    viewBoundingBox.Min = new XYZ(-xLenght / 2, -yLenght / 2, -zLenght / 2);
                    viewBoundingBox.Max = new XYZ(xLenght / 2, yLenght / 2, zLenght / 2);

                    // Reads VIEWER_CROP_REGION_VISIBLE into CropRegionVisible and
                    // VIEWER_CROP_REGION into CropViewEnabled, treating 1 as on.
                    var offset = element.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION_VISIBLE);
                    itemConfig.CropRegionVisible = offset.AsInteger() == 1;

                    var cropRegionVisible = element.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION);
                    itemConfig.CropViewEnabled = cropRegionVisible.AsInteger() == 1;
                }
            }


        }


        /// <summary>
        /// Creates, or reuses calloutToRotate, a callout on the section and rotates its crop box as
        /// configured. The caller's transaction must be started on entry; it is committed so the
        /// rotation can run its own transactions, and it is started again afterwards even if
        /// rotation throws. It returns null without touching the transaction when there is no
        /// rotation or no transaction.
        /// </summary>
        public static View CalloutCreationLogic(Transaction tr, FramingHost framingHost, SmartViewConfigItem c, ElementInDetailViewGabarits gabarits, BoundingBoxXYZ viewSectionBox, ElementId detailViewId, View section, View calloutToRotate = null)
        {
            if (c.ViewSectionRotationType == ViewSectionRotation.NoRotation || tr == null)
                return null;

            double xWidth = viewSectionBox.Max.X - viewSectionBox.Min.X;
            double yHeight = viewSectionBox.Max.Y - viewSectionBox.Min.Y;
            double depth = viewSectionBox.Max.Z - viewSectionBox.Min.Z;

            // Corners span the box width along the section's right direction and its height along
            // up, centered on the gabarits origin.
            XYZ p1 = gabarits.Origin - section.RightDirection * xWidth / 2 - section.UpDirection * yHeight / 2;
            XYZ p2 = gabarits.Origin + section.RightDirection * xWidth / 2 + section.UpDirection * yHeight / 2;

            // For quarter turns width and height are swapped, so the rotated crop still covers the
            // original extent; a box 4 wide and 2 tall gets corners plus or minus 1 along right
            // and plus or minus 2 along up.
            if (c.ViewSectionRotationType == ViewSectionRotation.Rotate90 || c.ViewSectionRotationType == ViewSectionRotation.Rotate90CounterClockwise)
            {
                p1 = gabarits.Origin - section.RightDirection * yHeight / 2 - section.UpDirection * xWidth / 2;
                p2 = gabarits.Origin + section.RightDirection * yHeight / 2 + section.UpDirection * xWidth / 2;
            }

            View callout = calloutToRotate != null ? calloutToRotate : ViewSection.CreateCallout(framingHost.Document, section.Id, detailViewId, p1, p2);
            tr.Commit();

            try
            {
                RotateViewCrobbox(framingHost.Document, callout, c.ViewSectionRotationType, gabarits.Origin);
            }
            finally
            {
                tr.Start();
            }

            return callout;
        }

        public static string CalloutName(string sectionName)
        {
            return sectionName + " - " + FramingLocalizationUtils.GetString("globalCaptionParent", "");
        }

        /// <summary>
        /// Finds the view's crop box element and rotates it about an axis through rotateAxisPoint
        /// along the view direction. It opens its own transactions, so no other transaction may be
        /// open on the document.
        /// </summary>
        public static void RotateViewCrobbox(Document doc, View view, ViewSectionRotation ViewSectionRotationType, XYZ rotateAxisPoint)
        {
            Element viewCropBoxElement = null;
            using (TransactionGroup transGroup = new TransactionGroup(doc))
            {
                // The crop box element is found by difference: elements visible with the crop box
                // hidden are collected, the crop box is shown, and the first element not in the
                // first set is taken. Rolling back the group undoes the visibility toggles.
                transGroup.Start("Temp to find crop box element");
                using (Transaction trans = new Transaction(doc, "Temp to find crop box element"))
                {
                    trans.Start();
                    view.CropBoxVisible = false;
                    trans.Commit();
                    FilteredElementCollector c = new FilteredElementCollector(doc, view.Id);
                    var ids = c.ToElementIds();
                    trans.Start();
                    view.CropBoxVisible = true;
                    trans.Commit();
                    c = new FilteredElementCollector(doc, view.Id);
                    c.Excluding(ids);
                    viewCropBoxElement = c.FirstElement();
                }
                transGroup.RollBack();
            }

            using (Transaction tr = new Transaction(doc))
            {
                XYZ point = rotateAxisPoint;
                Line rotateAxisLinet = Line.CreateBound(point, point + view.ViewDirection);
                tr.Start("Rotate crop box element");

                double radians = 0;
                // Rotate90 maps to +pi/2, Rotate90CounterClockwise to -pi/2 and Rotate180 to pi;
                // any other value leaves 0, a rotation by zero.
                switch (ViewSectionRotationType)
                {
                    case ViewSectionRotation.Rotate90:
                        radians = Math.PI / 2;
                        break;
                    case ViewSectionRotation.Rotate90CounterClockwise:
                        radians = -Math.PI / 2;
                        break;
                    case ViewSectionRotation.Rotate180:
                        radians = Math.PI;
                        break;
                    default:
                        break;
                }
                ElementTransformUtils.RotateElement(doc, viewCropBoxElement.Id, rotateAxisLinet, radians);
                tr.Commit();
            }
        }

        /// <summary>
        /// Applies the full name, or customFullName when given; if SetViewName reports failure it
        /// retries with suffixes -1 up to -99 until one succeeds. For example, when "A" fails,
        /// "A-1" is tried next; if all fail the loop just ends.
        /// </summary>
        public void SetViewNameWithTryCounter(DetailViewNameModel detailViewNameModel, Element mainElement,
            IViewConfigItem c, View view, string customElementViewName = null, string customFullName = null)
        {
            string fullName = customFullName ??
                              GetFullViewName(detailViewNameModel,mainElement, c, customElementViewName);

            bool b = c.SetViewName(view, fullName, "", true, false);
            if (!b)
            {
                for (int i = 1; i < 100 && !b; i++)
                {
                    b = c.SetViewName(view, fullName + "-" + i, "", true, true);
                }
            }
        }

        public string GetFullViewName(DetailViewNameModel detailViewNameModel, Element mainElement,
            IViewConfigItem c, string customElementViewName = null)
        {
            // Builds the name from the naming settings, the main element, the base class's
            // persistence element, the item's view name with trailing whitespace trimmed, and an
            // optional custom element name.
            return DetailViewMakeshiftAssemblyUtils.GetDetailViewName(detailViewNameModel, mainElement, ElementForPersistance, c.ViewName.TrimEnd(), customElementViewName);
        }

        /// <summary>
        /// Applies the item's settings and then names the view; it serves both view creation, with
        /// isUpdate false, and the update callback, and any error is swallowed so processing
        /// continues.
        /// </summary>
        public void SetViewByConfig(AssemblyViewConfigItem c, View view, AssemblyViewConfig assemblyConfig, bool isUpdate, Element mainElementOfAssembly)
        {
            try
            {
                c.SetViewByConfig(view, assemblyConfig, default(AssemblyData), isUpdate, false, "", true, false);
                SetViewNameWithTryCounter(assemblyConfig.DetailViewNameSettings,mainElementOfAssembly, c, view);
            }
            catch
            {
                // ignored
            }
        }
    }
}
