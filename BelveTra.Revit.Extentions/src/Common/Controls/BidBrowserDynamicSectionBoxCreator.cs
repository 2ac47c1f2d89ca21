/*
 * Narrows the section box of the active Revit 3D view around chosen elements, their levels or a
 * point, and later puts the first view's box back. The constructor captures the 3D view active at
 * that moment, with its section box and box visibility flag. Each Box method gets its view from
 * Current3DView, which also records every other 3D view it returns in _allModifiedViews.
 * ResetSectionBox writes the captured box back to the first view and only toggles box visibility
 * on the recorded views. Each change runs in a SubTransaction, so the caller must already have a
 * Transaction open; errors are swallowed, and a started sub-transaction is rolled back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Forms;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Utilities;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// If no 3D view is active at construction, _view3d stays null. Current3DView then throws on
    /// _view3d.Id, or finds no 3D view, and returns null either way, so the Box methods and
    /// ResetSectionBox all do nothing.
    /// </summary>
    public class BidBrowserDynamicSectionBoxCreator
    {

        /// <summary>
        /// Its Document is used for level collection, sub-transactions and view refresh, while
        /// _document is whatever the last Box method received and is only used for Regenerate.
        /// </summary>
        UIDocument _doc;
        /// <summary>
        /// The 3D view active at construction; it is the only view whose box ResetSectionBox
        /// restores.
        /// </summary>
        View3D _view3d;
        string _objectColumnName;
        Document _document;

        /// <summary>
        /// Replacing this changes the box ResetSectionBox writes back to _view3d; setting it to
        /// null makes the reset skip both the box and the visibility flag.
        /// </summary>
        public BoundingBoxXYZ OriginalBox { get => _originalBox; set => _originalBox = value; }
        public bool OriginalBox_VIEWER_MODEL_CLIP_BOX_ACTIVE { get => _originalBox_VIEWER_MODEL_CLIP_BOX_ACTIVE; set => _originalBox_VIEWER_MODEL_CLIP_BOX_ACTIVE = value; }

        BoundingBoxXYZ _originalBox = null;
        bool _originalBox_VIEWER_MODEL_CLIP_BOX_ACTIVE = false;
        /// <summary>
        /// Set to true only when the view active at construction is not a View3D; ResetSectionBox
        /// checks it first.
        /// </summary>
        public bool cantCreate = false;


        /// <summary>
        /// Returns the active view cast to View3D, or null if it is not one or if anything throws.
        /// As a side effect, it adds any 3D view other than _view3d to _allModifiedViews, once per
        /// element Id.
        /// </summary>
        public View3D Current3DView
        {
            get
            {
                try
                {
                    View3D active3DView = _doc.Document.ActiveView as View3D;

                    if (active3DView != null)
                    {
                        if (active3DView.Id != _view3d.Id)
                        {
                            if (!_allModifiedViews.Any(x => x.Id == active3DView.Id))
                            {
                                _allModifiedViews.Add(active3DView);
                            }
                        }
                    }


                    return active3DView;
                }
                catch
                {

                }
                return null;
            }
        }
        /// <summary>
        /// Views other than _view3d that a Box method may have changed; ResetSectionBox reads this
        /// list, and no code here clears it.
        /// </summary>
        List<View3D> _allModifiedViews = new List<View3D>();

        /// <summary>
        /// Captures the view, box and visibility once, so later calls can be undone by
        /// ResetSectionBox.
        /// </summary>
        public BidBrowserDynamicSectionBoxCreator(UIDocument doc)
        {
            try
            {
                _doc = doc;
                _view3d = _doc.Document.ActiveView as View3D;
                if (_view3d == null)//не 3д вид
                {
                    cantCreate = true;
                    return;
                }
                cantCreate = false;

                if (_originalBox == null)
                {
                    _originalBox = BoundingBoxUtils.GetSectionBox(_view3d);
                    // Stored as a non-nullable bool, so it can be written back unchanged by
                    // ResetSectionBox.
                    _originalBox_VIEWER_MODEL_CLIP_BOX_ACTIVE = _view3d.GetParameterValueAsBooleanNotNullable(BuiltInParameter.SECTION_BOX_VISIBILITY);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Keeps the plan X and Y of the current box and sets its Z range from the levels of the
        /// grid's elements. The bottom is 1 below the lowest such level, and the top is 1 below the
        /// next project level above the highest one.
        /// </summary>
        public virtual void BoxLevelsWithSelectedElements(DataGridView dataGridView, string objectColumnName, Document document)
        {
            SubTransaction transaction = null;
            try
            {
                _document = document;
                _objectColumnName = objectColumnName;
                // Levels come from the UI document, not from the document parameter.
                var collectorlevels = new FilteredElementCollector(_doc.Document);
                var levels = collectorlevels.OfClass(typeof(Level)).ToElements();
                var alllevels = new List<Level>();
                foreach (var el in levels)
                {
                    if (el != null)
                    {
                        alllevels.Add(el as Level);
                    }
                }

                var alllevelsorder = alllevels.OrderBy(level => level.ProjectElevation);

                var selectedlevels = new List<Level>();
                foreach (DataGridViewRow row in dataGridView.Rows)
                {
                    // A cell may hold an ElementInfoCS wrapper or an Element directly; any other
                    // value, or an element without a level, adds nothing. The same level may be
                    // added more than once, which is harmless because only the lowest and highest
                    // are used.
                    var elementinfo = row.Cells[_objectColumnName].Value as ElementInfoCS;
                    if (elementinfo != null)
                    {
                        if (elementinfo.Element != null)
                        {
                            var level = elementinfo.Element.GetLevel(false);
                            if (level != null)
                            {
                                selectedlevels.Add(level);
                            }
                        }

                    }
                    else
                    {
                        var element = row.Cells[_objectColumnName].Value as Element;
                        if (element != null)
                        {
                            var level = element.GetLevel(false);
                            if (level != null)
                            {
                                selectedlevels.Add(level);
                            }
                        }
                    }
                }

                View3D view3D = Current3DView;
                if (view3D != null)
                {

                    transaction = new SubTransaction(_doc.Document);
                    if (transaction.Start() == TransactionStatus.Started)
                    {
                        // Box visibility is switched off, the document regenerated, then switched
                        // on again before the current box is read.
                        view3D.SetParameterValue(BuiltInParameter.SECTION_BOX_VISIBILITY, false);
                        DocumentRefreshUtils.RegenerateDocument(view3D.Document);
                        view3D.SetParameterValue(BuiltInParameter.SECTION_BOX_VISIBILITY, true);

                        IEnumerable<Level> selectedlevelsorder = selectedlevels.OrderBy(level => level.ProjectElevation);

                        // With no levels found in the rows, the whole project's level range is
                        // used. If the project has no levels at all, ElementAt(0) throws and the
                        // catch rolls back.
                        if (selectedlevelsorder.Count() == 0) { selectedlevelsorder = alllevelsorder; }

                        var minSelected = selectedlevelsorder.ElementAt(0).ProjectElevation;
                        var maxSelected = selectedlevelsorder.ElementAt(selectedlevelsorder.Count() - 1).ProjectElevation;

                        // Example: selected levels at 0 and 10, project levels at 0, 10 and 20, so
                        // minSelected becomes -1 and bigValue becomes 19. With no level above the
                        // highest selected one, the top is 100 minus 1, which is 99.
                        var alllevelsupper = alllevels.Where(level => level.ProjectElevation > maxSelected);
                        var bigValue = 0d;
                        if (alllevelsupper.Count() > 0)
                        {
                            bigValue = alllevelsupper.Min(level => level.ProjectElevation);
                        }
                        else
                        {
                            bigValue = 100;
                        }

                        // ProjectElevation is in Revit internal units (feet), so each bound moves
                        // down by one foot.
                        minSelected--;
                        bigValue--;

                        var currentBox = BoundingBoxUtils.GetSectionBox(view3D);

                        // SetSectionBox changes currentBox in place; the next line writes it back
                        // to the view.
                        SetSectionBox(currentBox, new XYZ(currentBox.Min.X, currentBox.Min.Y, minSelected), new XYZ(currentBox.Max.X, currentBox.Max.Y, bigValue));

                        BoundingBoxUtils.SetSectionBox(ref view3D, currentBox);

                        transaction.Commit();

                        _document.Regenerate();

                        _doc.RefreshActiveView();
                    }
                }
            }
            catch
            {
                // Only a sub-transaction that actually started is rolled back; the exception
                // itself is dropped without notice.
                if (transaction != null)
                {
                    if (transaction.GetStatus() == TransactionStatus.Started)
                    {
                        transaction.RollBack();
                    }
                }
            }
        }

        /// <summary>
        /// Single-element form of BoxLevelsWithSelectedElements without the visibility toggle. A
        /// null element, or one without a level, falls back to the full project level range.
        /// </summary>
        public void BoxLevelsWithSelectedElement(Element elem, Document document)
        {
            SubTransaction transaction = null;
            try
            {
                _document = document;
                var collectorlevels = new FilteredElementCollector(_doc.Document);
                var levels = collectorlevels.OfClass(typeof(Level)).ToElements();
                var alllevels = new List<Level>();
                foreach (var el in levels)
                {
                    if (el != null)
                    {
                        alllevels.Add(el as Level);
                    }
                }

                var alllevelsorder = alllevels.OrderBy(level => level.ProjectElevation);

                var selectedlevels = new List<Level>();
                if (elem != null)
                {
                    var level = elem.GetLevel(false);
                    if (level != null)
                    {
                        selectedlevels.Add(level);
                    }
                }

                View3D view3D = Current3DView;
                if (view3D != null)
                {

                    transaction = new SubTransaction(_doc.Document);
                    if (transaction.Start() == TransactionStatus.Started)
                    {
                        IEnumerable<Level> selectedlevelsorder = selectedlevels.OrderBy(level => level.ProjectElevation);

                        if (selectedlevelsorder.Count() == 0) { selectedlevelsorder = alllevelsorder; }

                        var minSelected = selectedlevelsorder.ElementAt(0).ProjectElevation;
                        var maxSelected = selectedlevelsorder.ElementAt(selectedlevelsorder.Count() - 1).ProjectElevation;

                        var alllevelsupper = alllevels.Where(level => level.ProjectElevation > maxSelected);
                        var bigValue = 0d;
                        if (alllevelsupper.Count() > 0)
                        {
                            bigValue = alllevelsupper.Min(level => level.ProjectElevation);
                        }
                        else
                        {
                            bigValue = 100;
                        }

                        minSelected--;
                        bigValue--;

                        var currentBox = BoundingBoxUtils.GetSectionBox(view3D);

                        SetSectionBox(currentBox, new XYZ(currentBox.Min.X, currentBox.Min.Y, minSelected), new XYZ(currentBox.Max.X, currentBox.Max.Y, bigValue));

                        BoundingBoxUtils.SetSectionBox(ref view3D, currentBox);

                        transaction.Commit();

                        _document.Regenerate();

                        _doc.RefreshActiveView();
                    }
                }
            }
            catch
            {
                if (transaction != null)
                {
                    if (transaction.GetStatus() == TransactionStatus.Started)
                    {
                        transaction.RollBack();
                    }
                }
            }
        }

        /// <summary>
        /// Min and Max arrive in model coordinates. When the box has a Transform, X and Y are kept
        /// and each Z is replaced by the point's Z after mapping it into the box's local frame with
        /// the inverse transform. An exception leaves the box partly updated and is ignored.
        /// </summary>
        private void SetSectionBox(BoundingBoxXYZ currentBox, XYZ min, XYZ max)
        {
            try
            {
                if (currentBox != null)
                {
                    if (currentBox.Transform != null)
                    {
                        currentBox.Min = min.GetXYZWithZ(currentBox.Transform.Inverse.OfPoint(min).Z);
                        currentBox.Max = max.GetXYZWithZ(currentBox.Transform.Inverse.OfPoint(max).Z);

                        currentBox.Enabled = true;
                    }
                    else
                    {
                        currentBox.Min = min;
                        currentBox.Max = max;
                        currentBox.Enabled = true;
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Fits the box to the union of the elements' bounding boxes, widened in plan, then shows
        /// the elements.
        /// </summary>
        public void BoxLevelsWithSelectedElement222(List<Element> elements, Document document)
        {
            SubTransaction transaction = null;
            try
            {
                _document = document;              
                View3D view3D = Current3DView;
                if (view3D != null)
                {

                    transaction = new SubTransaction(_doc.Document);

                    if (transaction.Start() == TransactionStatus.Started)
                    {
                        if (elements != null && elements.Count > 0)
                        {
                            Outline outline = null;
                            foreach (var element in elements)
                            {
                                // Elements without a bounding box are skipped; if all are skipped,
                                // the outline stays null and no box is set.
                                BoundingBoxXYZ box = element.GetBoundingBox();
                                if (box != null)
                                {
                                    if (outline == null)
                                    {
                                        outline = new Outline(box.Min, box.Max);
                                    }
                                    else
                                    {
                                        outline.AddPoint(box.Min);
                                        outline.AddPoint(box.Max);
                                    }
                                }
                            }

                            if (outline != null)
                            {
                                var min = outline.MinimumPoint;
                                var max = outline.MaximumPoint;

                                // Example: an extent from Z 10 to 12 (height 2) becomes 9 to 13.
                                // Heights from 3 up to just under 4 are left as they are.
                                if (Math.Abs(min.Z - max.Z) < 3)
                                {
                                    min = new XYZ(outline.MinimumPoint.X, outline.MinimumPoint.Y, outline.MinimumPoint.Z - 1);
                                    max = new XYZ(outline.MaximumPoint.X, outline.MaximumPoint.Y, outline.MaximumPoint.Z + 1);
                                }
                                // Tall extents (4 or more) are trimmed 0.5 at the top. Padded flat
                                // extents skip this test and keep their padding.
                                else if (Math.Abs(min.Z - max.Z) >= 4)
                                {
                                    min = new XYZ(outline.MinimumPoint.X, outline.MinimumPoint.Y, outline.MinimumPoint.Z);
                                    max = new XYZ(outline.MaximumPoint.X, outline.MaximumPoint.Y, outline.MaximumPoint.Z - 0.5);
                                }
                               

                                // A box whose diagonal is 0.1 or less is not applied, but the
                                // sub-transaction is still committed and the elements are still
                                // shown.
                                if (min.DistanceTo(max) > 0.1)
                                {
                                    var minToo = min;
                                    var maxToo = max;

                                    // minToZ lies along Y from min and maxToZ along X, both at
                                    // min's Z, so the two vectors are the box's plan edges with Z
                                    // forced to 0.
                                    var minToZ = new XYZ(minToo.X, maxToo.Y, minToo.Z);
                                    var vecPlan1 = VectorUtils.GetVector(minToo, minToZ);
                                    var maxToZ = new XYZ(maxToo.X, minToo.Y, minToo.Z);
                                    var vecPlan2 = VectorUtils.GetVector(minToo, maxToZ);
                                    vecPlan1 = vecPlan1.GetXYZWithZ(0);
                                    vecPlan2 = vecPlan2.GetXYZWithZ(0);

                                    var boxToo = new BoundingBoxXYZ() { Min = minToo, Max = maxToo, Enabled = true };
                                    // Expand3 is given the two plan edges and 5. Afterwards the Z
                                    // values are reset to min.Z and max.Z, so only the plan
                                    // extents come from the expanded box.
                                    boxToo.Expand3(vecPlan1, vecPlan2, 5);
                                    minToo = boxToo.Min;
                                    maxToo = boxToo.Max;
                                    minToo = minToo.GetXYZWithZ(min.Z);
                                    maxToo = maxToo.GetXYZWithZ(max.Z);

                                    // The new box's own transform is used by SetSectionBox to
                                    // recompute Z before the box is applied to the view.
                                    BoundingBoxXYZ currentBox = new BoundingBoxXYZ() { Min = minToo, Max = maxToo, Enabled = true };
                                    SetSectionBox(currentBox, minToo, maxToo);
                                    BoundingBoxUtils.SetSectionBox(ref view3D, currentBox);
                                }
                            }
                        }


                        transaction.Commit();

                        _document.Regenerate();

                        _doc.RefreshActiveView();
                        // Called after commit and refresh so the elements are shown in the updated
                        // view.
                        ElementUtils.ViewUtils.ShowElements(elements);

                    }
                }
            }
            catch
            {
                if (transaction != null)
                {
                    if (transaction.GetStatus() == TransactionStatus.Started)
                    {
                        transaction.RollBack();
                    }
                }
            }
        }

        /// <summary>
        /// Builds a 6 by 6 plan box centred on point. Its Z runs from 1 below the level found for
        /// point.Z to 1 below the next level above it, or up to 99 when there is none.
        /// </summary>
        public void BoxLevelsAndPointWithSelectedElement(List<Element> elements, Element host, XYZ point, Document document)
        {
            SubTransaction transaction = null;
            try
            {
                _document = document;
                View3D view3D = Current3DView;
                if (view3D != null)
                {

                    transaction = new SubTransaction(_doc.Document);

                    if (transaction.Start() == TransactionStatus.Started)
                    {
                        // If no level is returned, or point is null, the next lines throw and the
                        // catch rolls back.
                        var pointLevel = LevelUtils.GetLevelByElevation(point.Z, false, document, true);

                        var minToo = pointLevel.ProjectElevation;
                        var maxSelected = pointLevel.ProjectElevation;
                        var alllevelsupper = document.GetAllLevels().Where(level => level.ProjectElevation > maxSelected);
                        var maxToo = 0d;
                        if (alllevelsupper.Count() > 0)
                        {
                            maxToo = alllevelsupper.Min(x => x.ProjectElevation);
                        }
                        else
                        {
                            maxToo = 100;
                        }

                        minToo = minToo - 1;
                        maxToo = maxToo - 1;

                        // minXY is offset by +3 on X and Y and maxXY by -3, so the corners start
                        // out swapped; the Math.Min per axis on the box's Min restores the order.
                        var minXY = point + XYZ.BasisX * 3 + XYZ.BasisY * 3;
                        var maxXY = point + XYZ.BasisX.Negate() * 3 + XYZ.BasisY.Negate() * 3;

                        minXY = minXY.GetXYZWithZ(minToo);
                        maxXY = maxXY.GetXYZWithZ(maxToo);

                        // Example: point (10,20,5), level at 0, next level at 12, so Min becomes
                        // (7,17,-1) and maxXY carries Z 11.
                        BoundingBoxXYZ currentBox = new BoundingBoxXYZ() { Min = new XYZ(Math.Min(minXY.X, maxXY.X), Math.Min(minXY.Y, maxXY.Y), Math.Min(minXY.Z, maxXY.Z)), Max = minXY.GetXYZMax(maxXY), Enabled = true };                        
                        BoundingBoxUtils.SetSectionBox(ref view3D, currentBox);
                    }
                    transaction.Commit();

                    _document.Regenerate();

                    _doc.RefreshActiveView();
                    // The host is shown and selected only when given; the other elements are not.
                    if (host != null)
                    {
                        ElementUtils.ViewUtils.ShowAndSelectElements(new List<Element>() { host });
                    }
                }
            }
            catch
            {
                if (transaction != null)
                {
                    if (transaction.GetStatus() == TransactionStatus.Started)
                    {
                        transaction.RollBack();
                    }
                }
            }
        }

      
        /// <summary>
        /// Keeps only floors, roofs, ceilings and walls, in their original order; null or
        /// uncategorized elements are dropped. An exception returns whatever was collected so far.
        /// </summary>
        private List<Element> LeavOnlyCutOpeningHosts(List<Element> elements)
        {
            var newElements = new List<Element>();
            try
            {
                foreach (Element element in elements)
                {
                    if (element != null && element.Category != null 
                        && (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Floors 
                        || element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Roofs 
                        || element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Ceilings 
                        || element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Walls))
                    {
                        newElements.Add(element);
                    }
                }               
            }
            catch
            {

            }
            return newElements;
        }
      

        /// <summary>
        /// Undoes the Box methods as far as the captured state allows; it does nothing if the
        /// constructor found no 3D view.
        /// </summary>
        public virtual void ResetSectionBox()
        {
            SubTransaction transaction = null;
            try
            {
                if (!cantCreate)
                {
                    transaction = new SubTransaction(_doc.Document);
                    if (transaction.Start() == TransactionStatus.Started)
                    {
                        // _view3d is restored even if another view is now active.
                        if (_view3d != null && _originalBox != null)
                        {
                            BoundingBoxUtils.SetSectionBox(ref _view3d, _originalBox);
                            _view3d.SetParameterValue(BuiltInParameter.SECTION_BOX_VISIBILITY, _originalBox_VIEWER_MODEL_CLIP_BOX_ACTIVE);
                        }

                        // Other recorded views get back no box of their own, only a visibility
                        // off, regenerate, on cycle, so their section boxes stay as last set.
                        // Errors in this step are ignored so the commit still runs.
                        if (_allModifiedViews != null && _allModifiedViews.Count > 0)
                        {
                            try
                            {
                                _allModifiedViews.ForEach(x => x.SetParameterValue(BuiltInParameter.SECTION_BOX_VISIBILITY, false));
                                DocumentRefreshUtils.RegenerateDocument(_doc.Document);
                                _allModifiedViews.ForEach(x => x.SetParameterValue(BuiltInParameter.SECTION_BOX_VISIBILITY, true));
                            }
                            catch
                            {
                            }
                        }


                    }
                    transaction.Commit();

                    try
                    {
                        // _document is null until some Box method has run; its Regenerate errors
                        // are caught separately so the view still refreshes.
                        if (_document != null)
                        {
                            _document.Regenerate();
                        }
                    }
                    catch
                    {
                    }

                    _doc.RefreshActiveView();


                }
            }
            catch
            {
                if (transaction != null)
                {
                    if (transaction.GetStatus() == TransactionStatus.Started)
                    {
                        transaction.RollBack();
                    }
                }
            }
        }

    }




}
