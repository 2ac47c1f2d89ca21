/*
 * Places an assembly's views on a new sheet so their layout matches a template sheet described by
 * SheetTemplateData. Column groups are handled first, then row groups. In each group the template
 * view is created on the sheet or aligned top-left with its counterpart on the template sheet, and
 * its aligned center becomes the reference point. Each remaining view gets a viewport, is given
 * the template viewport's type and parameters, and is then centered. In columns the X comes from
 * the reference and the Y from the template; in rows the Y comes from the reference and the X from
 * the template or the current position. The sheet's view list is read again before each view
 * because placement adds viewports.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.SheetAlignment
{
    using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
    using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
    using BelveTra.ElementUtils;
    using Autodesk.Revit.UI;
    using BelveTra.Revit.FramingExtensions4D.Migrate2014;
    /// <summary>
    /// Holds the template sheet, the target sheet and the layout data for one placement pass.
    /// </summary>
    public class SheetViewCreator
    {

        private ViewSheet templateSheet;
        private ViewSheet newSheet;
        private SheetTemplateData data;
        public SheetViewCreator(ViewSheet templateSheet, ViewSheet newSheet, SheetTemplateData data)
        {
            this.templateSheet = templateSheet;
            this.newSheet = newSheet;
            this.data = data;
        }

        /// <summary>
        /// The views in assViews are matched to template views with GetEqualView; template views
        /// without a match in the assembly are skipped.
        /// </summary>
        public void CreateUpdateSmartAssemblies(List<View> assViews)
        {
            List<View> sheetViews = SheetUtilities.GetViewsOnSheet(newSheet);
            foreach (ViewColumn column in data.ColumnsOfViews)
            {
                // Null groups and groups with no views are skipped.
                if (column?.ViewsToApplyTo == null || column.ViewsToApplyTo.Count == 0)
                {
                    continue;
                }
                XYZ templateAlignedCenterWhenHugeCropBox = null;
                if (column.TemplateView != null)
                {
                    View assemblyView = assViews.GetEqualView(column.TemplateView);
                    if (assemblyView != null)
                    {
                        CreateUpdateViewportAlignTopLeftWithTemplate(sheetViews, column.TemplateView, assemblyView);
                        if (column.ViewsToApplyTo.Any())
                        {
                            // Computed after the template view has been aligned, so the reference
                            // reflects its final position on the new sheet.
                            templateAlignedCenterWhenHugeCropBox = 
                                SheetViewAlignmentUtils.GetCenterWhenCropBoxesAndViewportBoundariesAreAligned(newSheet, assemblyView);
                        }
                    }
                }
                foreach (View view in column.ViewsToApplyTo)
                {
                    // Reloaded because the previous iteration may have added a viewport.
                    sheetViews = SheetUtilities.GetViewsOnSheet(newSheet);
                    View assemblyView = assViews.GetEqualView(view);
                    if (assemblyView != null)
                    {
                        CreateUpdateViewSmartAssemblies(sheetViews, view, assemblyView, column.TemplateView != null,
                            templateAlignedCenterWhenHugeCropBox, false, false);
                    }
                }
            }
            sheetViews = SheetUtilities.GetViewsOnSheet(newSheet);
            foreach (ViewColumn column in data.RowsOfViews)
            {
                if (column?.ViewsToApplyTo == null || column.ViewsToApplyTo.Count == 0)
                {
                    continue;
                }
                XYZ templateAlignedCenterWhenHugeCropBox = null;
                if (column.TemplateView != null)
                {
                    View assemblyView = assViews.GetEqualView(column.TemplateView);
                    if (assemblyView != null)
                    {
                        // A row template view that is also in a column with align-to-view was
                        // already placed in the column pass, and its center is saved before the
                        // top-left alignment moves it.
                        Viewport placedByColumn = data.IsRowViewInColumnWithAlignToView(column.TemplateView)
                            ? SheetUtilities.GetViewport(assemblyView, newSheet) : null;
                        XYZ columnCenter = placedByColumn?.GetBoxCenter();
                        CreateUpdateViewportAlignTopLeftWithTemplate(sheetViews, column.TemplateView, assemblyView);
                        if (columnCenter != null)
                        {
                            XYZ rowCenter = placedByColumn.GetBoxCenter();
                            // Keeps the column's X and takes Y from the row alignment. Example:
                            // column center (4, 2) and center after alignment (6, 3) gives (4, 3).
                            placedByColumn.SetBoxCenter(new XYZ(columnCenter.X, rowCenter.Y, rowCenter.Z));
                        }
                        if (column.ViewsToApplyTo.Any())
                        {
                            templateAlignedCenterWhenHugeCropBox = 
                                SheetViewAlignmentUtils.GetCenterWhenCropBoxesAndViewportBoundariesAreAligned(newSheet, assemblyView);
                        }
                    }
                }
                foreach (View view in column.ViewsToApplyTo)
                {
                    sheetViews = SheetUtilities.GetViewsOnSheet(newSheet);
                    View assemblyView = assViews.GetEqualView(view);
                    if (assemblyView != null)
                    {
                        CreateUpdateViewSmartAssemblies(sheetViews, view, assemblyView, column.TemplateView != null,
                            templateAlignedCenterWhenHugeCropBox, true, data.IsRowViewInColumnWithAlignToView(view));
                    }
                }
            }
        }
        /// <summary>
        /// Creates the viewport aligned top-left with the template viewport when the view is not on
        /// the sheet yet; otherwise it moves the existing viewport to match. Errors are swallowed.
        /// </summary>
        private void CreateUpdateViewportAlignTopLeftWithTemplate(List<View> sheetViews, View viewOnTemplateSheet, View neededViewOnSheet)
        {
            try
            {
                // A zero offset puts the top-left corners exactly on top of each other.
                var stla = new SheetViewTopLeftCornerAligner(newSheet, templateSheet, UV.Zero);
                View equalView = sheetViews.GetEqualView(viewOnTemplateSheet);
                if (equalView == null)
                {
                    stla.CreateViewportAlignTopLeftWithTemplate(viewOnTemplateSheet, neededViewOnSheet);
                }
                else
                {
                    Viewport EqualViews = SheetUtilities.GetViewport(equalView, newSheet);
                    Viewport v1 = SheetUtilities.GetViewport(viewOnTemplateSheet, templateSheet);
                    stla.AlignTopLeftsOfViewPorts(EqualViews, v1);
                }
            }
            catch { }
        }
        /// <summary>
        /// Returns the placed viewport, or null if any step throws.
        /// </summary>
        private Viewport CreateUpdateViewSmartAssemblies(List<View> sheetViews, View viewOnTemplateSheet, View neededViewOnSheet, bool applyTemplate, 
            XYZ templateAlignedCenterWhenHugeCropBox, bool rowMode, bool viewIsAlreadyAlignedInOtherRowMode)
        {
            try
            {
                View equalView = sheetViews.GetEqualView(viewOnTemplateSheet);
                Viewport v = null;
                if (equalView == null)
                {
                    // Created at the sheet origin; the centering below moves it.
                    v = SheetViews.CreateViewInSheet(newSheet, neededViewOnSheet, new UV(0, 0));
                }
                else
                {
                    v = SheetUtilities.GetViewport(neededViewOnSheet, newSheet);

                }
                Viewport templViewport = SheetUtilities.GetViewport(viewOnTemplateSheet, templateSheet);
                // The type and parameters are copied before the box center is read, and the
                // regeneration makes that center reflect the new viewport type.
                SheetViewAlignmentUtils.ChangeViewPortTypeAndCopyViewPortParameters(v, templViewport, neededViewOnSheet);
                DocumentRefreshUtils.RegenerateDocument(newSheet.Document);
                var templCenter = SheetViewAlignmentUtils.ToUV(templViewport.GetBoxCenter());
                var boxCenter = v.GetBoxCenter();
                if (applyTemplate)
                {
                    if (templateAlignedCenterWhenHugeCropBox != null)
                    {
                        // The reference is shifted by this view's own offset between its aligned
                        // center and its box center. Example: reference (10, 5), aligned center
                        // (3, 2), box center (2, 2) gives offset (1, 0) and a new center of (9,
                        // 5).
                        XYZ assCenterAligned = SheetViewAlignmentUtils.GetCenterWhenCropBoxesAndViewportBoundariesAreAligned(newSheet, neededViewOnSheet);
                        assCenterAligned -= boxCenter;
                        XYZ newCenter = templateAlignedCenterWhenHugeCropBox - assCenterAligned;
                        // Column mode keeps the computed X and takes Y from the template viewport.
                        if (!rowMode)
                        {
                            newCenter = new XYZ(newCenter.X, templCenter.V, 0);
                        }
                        else
                        {
                            // Row mode keeps the computed Y; X stays where a column already put
                            // the view, or otherwise comes from the template.
                            if (viewIsAlreadyAlignedInOtherRowMode)
                            {
                                newCenter = new XYZ(boxCenter.X, newCenter.Y, 0);
                            }
                            else
                            {
                                newCenter = new XYZ(templCenter.U, newCenter.Y, 0);
                            }
                        }
                        v.SetBoxCenter(newCenter);
                    }
                }
                else
                {
                    // Without a template view in the group, the viewport just takes the template
                    // viewport's center and keeps its own Z.
                    v.SetBoxCenter(new XYZ(templCenter.U, templCenter.V, boxCenter.Z));
                }
                return v;
            }
            catch
            {
            }
            return null;
        }
    }
}
