/*
 * Places grid annotation family instances in assembly views and later stretches them to fit each
 * view's dimension boundary. For each framing host, the grids whose planes intersect the host are
 * gathered once. The annotation family symbol is loaded at the first view whose config allows
 * grids. In each such view, a line is cut from the view plane and each grid plane, trimmed to the
 * boundary planes, and turned into an instance. Every instance is recorded in PlacedAnnotations
 * and in the view's persisted ViewDimensions. UpdateGridAnnotationLength must run after placement,
 * because it only reworks what that list holds.
 */
using Ac.Products.Licence;
using Ac.ProgressBar;
using BelveTra.CollectionExtensions;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.CreateElementUtils;
using BelveTra.ElementUtils.GridUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Dimensions;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Settings;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using View = Autodesk.Revit.DB.View;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement;
using BelveTra.Revit.FramingExtensions4D.NewFolder;
namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Views.Annotations
{
    public class GridAnnotationPlacer
    {
        /// <summary>
        /// Only grows within this class, so entries from every host placed through this instance
        /// stay until UpdateGridAnnotationLength reshapes them.
        /// </summary>
        private List<GridAnnotationInstanceData> PlacedAnnotations { get; set; } = new List<GridAnnotationInstanceData>();
        public GridAnnotationPlacer()
        {
        }
        /// <summary>
        /// A null host list places nothing. Each host is processed on its own, and the per-host
        /// overload swallows its own failures, so one host does not stop the next.
        /// </summary>
        public void PlaceGridAnnotations<T>(List<FramingHost> frameHosts, List<T> allViews, AssemblyViewConfig assemblyConfig) where T : View
        {
            if (frameHosts != null)
            {
                foreach (var host in frameHosts)
                {
                    PlaceGridAnnotations(host, allViews, assemblyConfig);
                }
            }
        }
        /// <summary>
        /// Any exception outside the per-grid guard silently ends the work for this host, and views
        /// already handled keep what was placed in them.
        /// </summary>
        public void PlaceGridAnnotations<T>(FramingHost frameHost, List<T> allViews, AssemblyViewConfig assemblyConfig) where T : View
        {
            try
            {
                if (Progress.IsShown)
                {
                    Progress.SetComment(FramingLocalizationUtils.GetString("messagePlacingGridAnnotations", ""));
                }
                // Computed once per host and reused for every view, because the intersecting grids
                // depend only on the host element.
                var gridPlanesIntersectingElement = GetGridPlanesIntersectingElement(frameHost.DirectFrameHost);
                // Loaded lazily, so a host with no grid-insertable view never loads the family; it
                // is looked up again on each call of this overload.
                FamilySymbol symbol = null;
                foreach (var view in allViews)
                {
                    var vcfgItem = assemblyConfig.GetViewParameters(view);
                    if ((vcfgItem != null) && vcfgItem.IsGridsInsertable())
                    {
                        if (symbol is null)
                        {
                            symbol = GetGridAnnotationSymbol(frameHost.Document);
                            if (symbol is null)
                            {
                                // Without the symbol nothing can be placed, so all remaining views
                                // of this host are skipped.
                                return;
                            }
                        }
                        var viewDimensionBoundary = ViewDimensionBoundaryUtils.GetViewDimensionsBoundary(frameHost.Document, view, 0.5);
                        var idealBoundary = ViewDimensionBoundary.GetViewBoundaryPlanes(view, 1);
                        var viewPlane = PlaneUtils.GetViewPlane(view);
                        // The ideal boundary built from the view's own planes is adjusted by the
                        // dimension boundary when one exists; otherwise it is used unchanged.
                        if (viewDimensionBoundary != null)
                        {
                            idealBoundary.Apply(viewDimensionBoundary, view, false);
                        }
                        // Collects the grid-to-annotation links created in this view, so they can
                        // be saved to the view in one step.
                        var existingViewGrids = new List<ViewGridInstance>();
                        if (viewPlane != null)
                        {
                            foreach (var gridPlane in gridPlanesIntersectingElement)
                            {
                                try
                                {
                                    // Only grids whose plane normal is perpendicular to the view's
                                    // up or right direction are annotated. For example, a grid
                                    // plane whose normal equals view.RightDirection is
                                    // perpendicular to UpDirection, so isRotated90Degrees is true
                                    // and the line runs up the view, trimmed between the bottom
                                    // and top boundary planes. When both tests hold, the first
                                    // branch is taken.
                                    var isRotated90Degrees = VectorUtils.IsVectorsPerpendicular(view.UpDirection, gridPlane.GridsPlane.Normal);
                                    var isRotated0Degrees = VectorUtils.IsVectorsPerpendicular(view.RightDirection, gridPlane.GridsPlane.Normal);
                                    if (isRotated90Degrees || isRotated0Degrees)
                                    {
                                        // The cut of the view plane with the grid plane is the
                                        // unbounded line the annotation lies on, before trimming.
                                        var annotationLine = IntersectionUtils.PlanePlaneIntersection(viewPlane, gridPlane.GridsPlane);
                                        XYZ gridAnnotationStartPoint = null;
                                        XYZ gridAnnotationEndPoint = null;
                                        if (isRotated90Degrees)
                                        {
                                            gridAnnotationStartPoint = IntersectionUtils.CurvePlaneIntersection(annotationLine, idealBoundary.BottomPlane, true);
                                            gridAnnotationEndPoint = IntersectionUtils.CurvePlaneIntersection(annotationLine, idealBoundary.TopPlane, true);
                                        }
                                        else if (isRotated0Degrees)
                                        {
                                            // Here the line runs across the view, so the left and
                                            // right boundary planes trim it.
                                            gridAnnotationStartPoint = IntersectionUtils.CurvePlaneIntersection(annotationLine, idealBoundary.LeftPlane, true);
                                            gridAnnotationEndPoint = IntersectionUtils.CurvePlaneIntersection(annotationLine, idealBoundary.RightPlane, true);
                                        }
                                        var finalAnnotationLine = LineUtils.NewLineBound(gridAnnotationStartPoint, gridAnnotationEndPoint);
                                        var annotationInstance = CreateFamilyInstanceUtils.NewFamilyInstance(frameHost.Document, finalAnnotationLine, symbol, view);
                                        if (annotationInstance != null)
                                        {
                                            DocumentRefreshUtils.RegenerateDocument(frameHost.Document);
                                            var createdViewTitleData = new ViewGridInstance
                                            {
                                                GridInModel = new PersistableElement(gridPlane.Grid),
                                                GridAnnotationInView = new PersistableElement(annotationInstance)
                                            };
                                            // The line and boundary stored here are what
                                            // UpdateGridAnnotationLength recomputes from later.
                                            // The ViewGridInstance pair is what gets persisted on
                                            // the view.
                                            PlacedAnnotations.Add(new GridAnnotationInstanceData(gridPlane, finalAnnotationLine, view, annotationInstance, idealBoundary));
                                            existingViewGrids.Add(createdViewTitleData);
                                            // Parameters are set after the instance is recorded,
                                            // so the record remains even if setting them throws.
                                            annotationInstance.SetParameterValue("Scale", view.Scale);
                                            annotationInstance.SetParameterValue("Value", gridPlane.Grid.Name);
                                        }
                                    }
                                }
                                catch
                                {
                                    // ignored
                                }
                            }
                        }
                        // Only views that received at least one annotation have their
                        // ViewDimensions data touched. The new links are appended to those already
                        // stored, then persisted.
                        if (existingViewGrids.Any())
                        {
                            var viewDimensions = ViewDimensions.GetViewDimensions(view);
                            viewDimensions.GridAnnotationInstances.AddRange(existingViewGrids);
                            viewDimensions.Persist(view);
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
        /// Re-trims every recorded annotation to its view's current dimension boundary and moves
        /// the instance onto the new line. Does nothing if no annotations were placed through this
        /// instance.
        /// </summary>
        public void UpdateGridAnnotationLength(Document doc)
        {
            try
            {
                // Grouping by view id lets the boundary and view plane be computed once per view.
                // Each group has at least one entry, so FirstOrDefault returns a value.
                foreach (var annotationGrouping in PlacedAnnotations.GroupBy(x => x.View.Id))
                {
                    var view = annotationGrouping.FirstOrDefault().View;
                    var viewDimensionBoundary = ViewDimensionBoundaryUtils.GetViewDimensionsBoundary(doc, view, 0.5);
                    var viewPlane = PlaneUtils.GetViewPlane(view);
                    foreach (var gridAnnotation in annotationGrouping)
                    {
                        try
                        {
                            // When the view has no boundary, or none of its planes is present, the
                            // annotations in that view keep their placed length.
                            if (viewDimensionBoundary?.IsAnyPlanePresent() ?? false)
                            {
                                // Passes true here, where placement passed false. The stored
                                // boundary is then read for the trimming planes, using the same
                                // orientation test as placement.
                                gridAnnotation.CropBoxBoundary.Apply(viewDimensionBoundary, gridAnnotation.View, true);
                                var isRotated90Degrees = VectorUtils.IsVectorsPerpendicular(gridAnnotation.View.UpDirection, gridAnnotation.GridPlane.GridsPlane.Normal);
                                var isRotated0Degrees = VectorUtils.IsVectorsPerpendicular(gridAnnotation.View.RightDirection, gridAnnotation.GridPlane.GridsPlane.Normal);
                                if (isRotated90Degrees || isRotated0Degrees)
                                {
                                    var annotationLine = IntersectionUtils.PlanePlaneIntersection(viewPlane, gridAnnotation.GridPlane.GridsPlane);
                                    XYZ gridAnnotationStartPoint = null;
                                    XYZ gridAnnotationEndPoint = null;
                                    if (isRotated90Degrees)
                                    {
                                        gridAnnotationStartPoint = IntersectionUtils.CurvePlaneIntersection(annotationLine, gridAnnotation.CropBoxBoundary.BottomPlane, true);
                                        gridAnnotationEndPoint = IntersectionUtils.CurvePlaneIntersection(annotationLine, gridAnnotation.CropBoxBoundary.TopPlane, true);
                                    }
                                    else if (isRotated0Degrees)
                                    {
                                        gridAnnotationStartPoint = IntersectionUtils.CurvePlaneIntersection(annotationLine, gridAnnotation.CropBoxBoundary.LeftPlane, true);
                                        gridAnnotationEndPoint = IntersectionUtils.CurvePlaneIntersection(annotationLine, gridAnnotation.CropBoxBoundary.RightPlane, true);
                                    }
                                    var finalAnnotationLine = LineUtils.NewLineBound(gridAnnotationStartPoint, gridAnnotationEndPoint);
                                    // Moves the existing instance instead of creating a new one,
                                    // so the instance referenced in the view's persisted data is
                                    // the one reshaped.
                                    gridAnnotation.Annotation.SetLocationCurveCurve(finalAnnotationLine);
                                }
                            }
                        }
                        catch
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
        /// Takes every grid plane in the host's document, keeps those that intersect the host, and
        /// then keeps one entry per grid id, so each grid is annotated at most once per view.
        /// </summary>
        public static List<GridPlane> GetGridPlanesIntersectingElement(Element directFrameHost)
        {
            var gridPlaneNearElement = GridUtilities.CollectGridPlanesInElementDocument(directFrameHost);
            gridPlaneNearElement = GridUtilities.GetIntersectingGridPlanes(directFrameHost, gridPlaneNearElement);
            gridPlaneNearElement = gridPlaneNearElement.DistinctByExt(x => x.Grid.Id).ToList();
            return gridPlaneNearElement;
        }
        private static FamilySymbol GetGridAnnotationSymbol(Document doc)
        {
            try
            {
                // The family file comes from the metric or imperial component library, unless the
                // framing tool flag selects the workshop grid library instead.
                const string gridFileName = "Grid.rfa";
                var resourceFileLocation = Path.Combine(ConfigAppDomain.GetComponentLibaryPathToMetricOrImperial(), gridFileName);
                if (GLOBAL_PARAMETERS.IsFramingTool)
                {
                    resourceFileLocation = Path.Combine(FramingStartupUtils.GetWorkshopGridAndGravityPointMainLibraryFilesLocation(), gridFileName);
                }
                var result = LoadFamilyResult.Failed;
                return FamilyLoaderUtilities.LoadFamilySymbol(doc, resourceFileLocation, "Grid", true, ref result, ConfigAppDomain.GetComponentDisplayName());
            }
            catch (Exception ex)
            {
                // A load failure is shown to the user and null is returned, which makes the caller
                // stop placing for the current host.
                System.Windows.Forms.MessageBox.Show(ex.Message, ConfigAppDomain.GetComponentName(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            return null;
        }
    }
}
