/*
 * Drives a Revit 3D view's section box from what a user picks in a Windows Forms grid or tree, and
 * restores that view's box when the feature is switched off or the form closes. Construction
 * captures the active 3D view with its section box and clip-box flag and hooks form, tree and
 * optional grid events, while a check box added by CreateDynamicSectionBoxControl switches the
 * behaviour on and off. Each event sends its work through TaskExecutor under ModelessDomainName.
 * The work methods open a sub-transaction, and also an outer transaction when FormDialogType is
 * Modeless, then reshape the box, regenerate and commit. Other 3D views that were active while a
 * box was set are remembered so ResetSectionBox can refresh their clip boxes too, and the check
 * box state is kept per component in a static dictionary that outlives each instance.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Ac = Ac.Mui;
using Ac.Mui;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using BelveTra.Common.Excecutors.AppDomainBasedStatic;

using BelveTra.Revit.Extentions.BIDGUI.UserControls;

using BelveTra.ElementExtentions;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.BIDGUI.Utils;
using BelveTra.Revit.Extentions.Utilities.RevitDialogs;
using BelveTra.Global;
using BelveTra.Utilities;
using BelveTra.Utilities.AppDomainUtils;


namespace BelveTra.Revit.Extentions.BIDGUI.ElementViewController
{
    public class DynamicSectionBoxCreator
    {
        /// <summary>
        /// Name handed to TaskExecutor with every dispatched call; the constructors replace it only
        /// when given a non-blank name.
        /// </summary>
        public string ModelessDomainName = "BelveTra.Revit.Extentions.Modeless_Task_Executor";

        /// <summary>
        /// Only Modeless makes the work methods open and commit their own outer transaction; with
        /// any other dialog type they start no outer transaction here.
        /// </summary>
        public FormDialogType FormDialogType = FormDialogType.Modeless;

        protected DocumentContainer _docHolder;
        /// <summary>
        /// Optional; when null, elements are read from DefinedDataGridView instead and no form,
        /// tree or grid events are hooked.
        /// </summary>
        protected UcBidData _bidData;

        private string checkStateSavingCode = "DynamicSectionBoxChecked";

        protected System.Windows.Forms.CheckBox _checkBoxDynamicSectionBox;
        /// <summary>
        /// True while the section box follows the selection; set by CreateDynamicSectionBox and
        /// read by the event handlers to choose between boxing and resetting.
        /// </summary>
        protected bool _dynamicSectionBoxStatus = false;

        /// <summary>
        /// Column name used with DefinedDataGridView to pull elements out of its rows when no
        /// _bidData is present.
        /// </summary>
        public String DefinedDataGridViewElementColumn { get; set; }
        public DataGridView DefinedDataGridView { get; set; }


        public bool DynamicSectionBoxStatus
        {
            get
            {
                return this._dynamicSectionBoxStatus;
            }
            set
            {
                this._dynamicSectionBoxStatus = value;
            }
        }

        public System.Windows.Forms.CheckBox CheckBoxDynamicSectionBox
        {
            get
            {
                return this._checkBoxDynamicSectionBox;
            }
            set
            {
                this._checkBoxDynamicSectionBox = value;
            }
        }

        /// <summary>
        /// Static, so one dictionary is shared by all instances in the app domain; keys are
        /// component names from ConfigAppDomain and values are the last saved check box state. It
        /// is created lazily on first read.
        /// </summary>
        private static Dictionary<string, bool> _dynCheckboxpersistance;
        public static Dictionary<string, bool> DynCheckboxpersistance
        {
            get
            {
                if (_dynCheckboxpersistance == null)
                {
                    _dynCheckboxpersistance = new Dictionary<string, bool>();
                }
                return _dynCheckboxpersistance;
            }
        }

        /// <summary>
        /// Restores the saved state for the current component but can only ever check the box: a
        /// stored false or a missing key leaves it as it is. Setting Checked raises CheckedChanged,
        /// so restoring true applies the section box at once. Any exception, such as one from a
        /// missing check box, is swallowed.
        /// </summary>
        public void GetDynamicSectionBoxSessionValue()
        {
            try
            {
                bool persistanceCheckStatus = false;
                string componentName = ConfigAppDomain.GetComponentName();
                if (DynCheckboxpersistance.ContainsKey(componentName))
                {
                    persistanceCheckStatus = DynCheckboxpersistance[componentName];
                }
                if (persistanceCheckStatus)
                {
                    CheckBoxDynamicSectionBox.Checked = persistanceCheckStatus;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reports whether any state was saved for the current component, whatever its value;
        /// returns false if the lookup throws.
        /// </summary>
        public bool IsDynamicSectionBoxSessionValueAvailable()
        {
            try
            {
                string componentName = ConfigAppDomain.GetComponentName();
                if (DynCheckboxpersistance.ContainsKey(componentName))
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Inserts or overwrites the entry for the current component with the check box state;
        /// without a check box the access throws, the exception is swallowed and nothing is stored.
        /// </summary>
        public void SetDynamicSectionBoxSessionValue()
        {
            try
            {
                string componentName = ConfigAppDomain.GetComponentName();
                if (DynCheckboxpersistance.ContainsKey(componentName))
                {
                    DynCheckboxpersistance[componentName] = CheckBoxDynamicSectionBox.Checked;
                }
                else
                {
                    DynCheckboxpersistance.Add(componentName, CheckBoxDynamicSectionBox.Checked);
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Gate for grid-driven boxing: cleared on a grid mouse press, set again when the grid
        /// selection is processed, and _bidBrowser_ElementAfterSelect boxes only while it is true.
        /// </summary>
        public bool _isLoaded = false;
        /// <summary>
        /// Box taken from the first 3D view seen by InitAndCheckFor3dView and written back by
        /// ResetSectionBox; captured once, so later calls do not overwrite it.
        /// </summary>
        private BoundingBoxXYZ _originalBox = null;
        public BoundingBoxXYZ OriginalBox { get { return this._originalBox; } set { this._originalBox = value; } }
        private bool _originalBox_VIEWER_MODEL_CLIP_BOX_ACTIVE = false;
        public bool OriginalBox_VIEWER_MODEL_CLIP_BOX_ACTIVE { get { return this._originalBox_VIEWER_MODEL_CLIP_BOX_ACTIVE; } set { this._originalBox_VIEWER_MODEL_CLIP_BOX_ACTIVE = value; } }

        /// <summary>
        /// True when the active view was not a 3D view at the last InitAndCheckFor3dView;
        /// ResetSectionBox does nothing while it is set.
        /// </summary>
        public bool cantCreate = false;
        private View3D _view3d;
        /// <summary>
        /// 3D views other than _view3d that were active when Current3DView was read, each held
        /// once; ResetSectionBox refreshes their clip boxes.
        /// </summary>
        private List<View3D> _allModifiedViews = new List<View3D>();

        /// <summary>
        /// Constructor without UI wiring: no events are hooked and no check box exists, so the box
        /// changes only through direct calls.
        /// </summary>
        public DynamicSectionBoxCreator(DocumentContainer docHolder, string modellesDomainName="")
        {
            if (!String.IsNullOrWhiteSpace(modellesDomainName))
            {
                this.ModelessDomainName = modellesDomainName;
            }
            this._docHolder = docHolder;

            InitAndCheckFor3dView();
        }

        /// <summary>
        /// Each hook sits in its own try block, so a control with no parent form still gets its
        /// tree and grid events; setSectionBoxOnRowSelection adds the grid handlers that box the
        /// selected rows. The view capture runs last and is skipped if hooking the tree event
        /// throws.
        /// </summary>
        public DynamicSectionBoxCreator(UcBidData bidData, DocumentContainer docHolder, string modellesDomainName = "", bool setSectionBoxOnRowSelection = false)
        {
            if (!String.IsNullOrWhiteSpace(modellesDomainName))
            {
                this.ModelessDomainName = modellesDomainName;
            }
            this._bidData = bidData;
            this._docHolder = docHolder;

            try
            {
                this._bidData.FindForm().FormClosing += new FormClosingEventHandler(this.BidDataForm_FormClosing);
            }
            catch
            {
            }
            try
            {
                this._bidData.TreeAfterSelect += new EventHandler(this._bidBrowser_TreeAfterSelect);

                if (setSectionBoxOnRowSelection)
                {
                    this._bidData.dataGridView.MouseDown += new MouseEventHandler(this.dataGridView_MouseDown);
                    this._bidData.dataGridView.SelectionChanged += new EventHandler(this.dataGridView_SelectionChanged);
                }

                InitAndCheckFor3dView();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the active view as a View3D, and a non-3D view sets cantCreate. The original box
        /// and clip-box flag are taken only on the first successful call, so the state to restore
        /// stays the one from before any change.
        /// </summary>
        private void InitAndCheckFor3dView()
        {
            try
            {
                this._view3d = _docHolder.CurrentProjectDocument.ActiveView as View3D;
                if (_view3d == null)
                {
                    this.cantCreate = true;
                }
                else
                {
                    this.cantCreate = false;
                    if (this._originalBox == null)
                    {
                        this._originalBox = BoundingBoxUtils.GetSectionBox(_view3d);
                        this._originalBox_VIEWER_MODEL_CLIP_BOX_ACTIVE = ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(_view3d, BuiltInParameter.VIEWER_MODEL_CLIP_BOX_ACTIVE);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Puts the check box into cell (0,0) of tableLayoutPanelDynamic between SuspendLayout and
        /// ResumeLayout. The CheckedChanged handler is attached before the saved state is read, so
        /// a restored true runs the box logic immediately. Does nothing without _bidData.
        /// </summary>
        public virtual void CreateDynamicSectionBoxControl()
        {
            if (this._bidData != null)
            {
                try
                {
                    this._bidData.tableLayoutPanelDynamic.SuspendLayout();
                    this._checkBoxDynamicSectionBox = new System.Windows.Forms.CheckBox();
                    this._checkBoxDynamicSectionBox.Name = "checkBoxDynamicSectionBox";
                    this._checkBoxDynamicSectionBox.Text = Localization.GetString("checkBoxDynamicSectionBox");
                    this._checkBoxDynamicSectionBox.AutoSize = true;
                    this._checkBoxDynamicSectionBox.Anchor = System.Windows.Forms.AnchorStyles.Left;
                    this._checkBoxDynamicSectionBox.BringToFront();
                    this._checkBoxDynamicSectionBox.CheckedChanged += new EventHandler(this.checkBoxDynamicSectionBox_CheckedChanged);
                    this._bidData.tableLayoutPanelDynamic.Controls.Add(this._checkBoxDynamicSectionBox, 0, 0);
                    this._bidData.tableLayoutPanelDynamic.ResumeLayout();
                    this._bidData.tableLayoutPanelDynamic.PerformLayout();

                    this.GetDynamicSectionBoxSessionValue();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns the active view as View3D, or null when it is not one. As a side effect, a 3D
        /// view whose Id differs from _view3d and is not yet listed is added to _allModifiedViews.
        /// With _view3d null the Id comparison throws and the getter returns null.
        /// </summary>
        public View3D Current3DView
        {
            get
            {
                try
                {
                    View3D view3d = _docHolder.CurrentProjectDocument.ActiveView as View3D;
                    if (view3d != null && view3d.Id != this._view3d.Id && !this._allModifiedViews.Any(x => x.Id == view3d.Id))
                    {
                        this._allModifiedViews.Add(view3d);
                    }
                    return view3d;
                }
                catch
                {
                }
                return null;
            }
        }

        /// <summary>
        /// Sets the section box height to span the levels of the elements in the grid rows and
        /// keeps its plan extent. Example with levels at 0, 10 and 20 and rows on levels 0 and 10:
        /// the lowest selected level gives 0 and the next level above the highest selected is 20,
        /// so after subtracting 1 from both the box runs from Z -1 to 19.
        /// </summary>
        public virtual void BoxLevelsWithSelectedElements()
        {
            if (this.FormDialogType == FormDialogType.Modeless)
            {
                this._docHolder.StartTransaction(Localization.GetString("menuItemUnhideHiddenElements"));
            }
            try
            {
                try
                {
                    FilteredElementCollector levelCollector = new FilteredElementCollector(_docHolder.CurrentProjectDocument);
                    IList<Element> allLevelElements = levelCollector.OfClass(typeof(Level)).ToElements();

                    if (allLevelElements != null && allLevelElements.Count > 0)
                    {
                        List<Level> allLevels = new List<Level>();
                        foreach (Level level in allLevelElements)
                        {
                            if (level != null)
                            {
                                allLevels.Add(level);
                            }
                        }

                        if (allLevels != null && allLevelElements.Count > 0)
                        {
                            var sortedLevels = allLevels.OrderBy(level => level.ProjectElevation);

                            List<Level> selectedLevels = new List<Level>();

                            // Elements come from _bidData's grid, else from DefinedDataGridView
                            // with its column; with neither, nothing changes. This uses
                            // GetGridViewRowsElements, while the grid handlers below use
                            // GetSelectedElements.
                            List<Element> selectedElements = this._bidData != null ? BidDataUtils.GetGridViewRowsElements(this._bidData.dataGridView) :
                                this.DefinedDataGridView != null ? BidDataUtils.GetGridViewRowsElements(this.DefinedDataGridView, this.DefinedDataGridViewElementColumn) :
                                null;
                            if (selectedElements != null && selectedElements.Count > 0)
                            {
                                foreach (Element element in selectedElements)
                                {
                                    if (element != null)
                                    {
                                        // Elements without a level are skipped; if none has one,
                                        // the box is left unchanged.
                                        Level level = LevelUtils.GetLevel(element, false);
                                        if (level != null)
                                        {
                                            selectedLevels.Add(level);
                                        }
                                    }
                                }
                            }

                            if (selectedLevels != null && selectedLevels.Count > 0)
                            {
                                View3D currentView = this.Current3DView;
                                if (currentView != null)
                                {
                                    SubTransaction subTransaction = _docHolder.StartSubTransaction();

                                    //Clear active SectionBox before new regeneration,
                                    //otherwise the h,manually edited, SectionBox coordinates will be used
                                    ParameterUtilsAc.SetParameterValue(currentView, BuiltInParameter.VIEWER_MODEL_CLIP_BOX_ACTIVE, false);
                                    DocumentRefreshUtils.RegenerateDocument(currentView.Document);
                                    ParameterUtilsAc.SetParameterValue(currentView, BuiltInParameter.VIEWER_MODEL_CLIP_BOX_ACTIVE, true);

                                    var sortedSelectedLevels = selectedLevels.OrderBy(level => level.ProjectElevation);

                                    if (sortedSelectedLevels.Count() == 0)
                                    {
                                        sortedSelectedLevels = sortedLevels;
                                    }
                                    double minSelected = sortedSelectedLevels.ElementAt(0).ProjectElevation;
                                    double maxSelected = sortedSelectedLevels.ElementAt(sortedSelectedLevels.Count() - 1).ProjectElevation;

                                    // The top is the nearest level strictly above the highest
                                    // selected one; when none exists a fixed 100 is used, which
                                    // becomes 99 after the decrement.
                                    var levelsTowardsTop = sortedLevels.Where(level => level.ProjectElevation > maxSelected);
                                    double maxdiff = 0;
                                    if (levelsTowardsTop.Count() > 0)
                                    {
                                        maxdiff = levelsTowardsTop.Min(level => level.ProjectElevation);
                                    }
                                    else
                                    {
                                        maxdiff = 100;
                                    }

                                    // Both ends drop by 1, so the bottom sits 1 below the lowest
                                    // selected level and the top 1 below the next level up.
                                    minSelected--;
                                    maxdiff--;

                                    BoundingBoxXYZ currentBox = BoundingBoxUtils.GetSectionBox(currentView);
                                    // X and Y are copied from the current box, so only the
                                    // vertical range changes.
                                    this.SetSectionBox(currentBox, new XYZ(currentBox.Min.X, currentBox.Min.Y, minSelected), new XYZ(currentBox.Max.X, currentBox.Max.Y, maxdiff));

                                    BoundingBoxUtils.SetSectionBox(ref currentView, currentBox);

                                    _docHolder.CommitSubTransaction(false);
                                    
                                    // Regenerated after the sub-transaction and before the outer
                                    // commit so the view shows the new box.
                                    _docHolder.RegenerateWithRefreshActiveView();
                                    if (this.FormDialogType == FormDialogType.Modeless)
                                    {
                                        _docHolder.CommitTransaction(false);
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            finally
            {
                // Runs on every path, including after the success path has already committed with
                // false and when no level or element was found.
                this._docHolder.CommitSubTransaction(true);
                if (this.FormDialogType == FormDialogType.Modeless)
                {
                    _docHolder.CommitTransaction(true);
                }
            }
        }

        /// <summary>
        /// Writes min and max into the box and enables it. When the box has a transform, X and Y
        /// are kept as given and only Z is mapped into the box's own coordinates through the
        /// inverse transform; with a transform that only lifts by 5, a world Z of 2 becomes -3.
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
        /// Fits the section box around the combined bounding boxes of the given elements, mapping
        /// linked elements into host coordinates first. While it runs, task dialogs whose text is
        /// listed in RevitDialogSupressor are answered automatically. After the box is set the list
        /// passed in is changed, and the remaining host elements are shown through ViewUtils.
        /// </summary>
        public void BoxLevelsWithSelectedElement222(List<Element> elements, Document document)
        {
            // Subscribed only for the length of this call and removed after the finally block.
            _docHolder.UiApp.DialogBoxShowing += UiApp_DialogBoxShowing;
            if (this.FormDialogType == FormDialogType.Modeless)
            {
                this._docHolder.StartTransaction(Localization.GetString("menuItemUnhideHiddenElements"));
            }

            try
            {
                try
                {
                    View3D currentView = this.Current3DView;

                    if (currentView != null)
                    {
                        _docHolder.StartSubTransaction();

                        if (elements != null && elements.Count > 0)
                        {
                            Outline outline = null;
                            foreach (Element element in elements)
                            {
                                if (element != null)
                                {
                                    BoundingBoxXYZ boundingBox = BoundingBoxUtils.GetBoundingBox(element);
                                    if (boundingBox != null)
                                    {
                                        XYZ min = boundingBox.Min;
                                        XYZ max = boundingBox.Max;

                                        // Both corners of a linked element go through its link
                                        // instance transform; if no link info or transform is
                                        // found, the raw corners are used.
                                        if (_docHolder.IsElementLinked(element))
                                        {
                                            DocumentInfo docInfo =
                                                BelveTra.ElementExtentions.DocumentInfo.GetLinkedDocument(_docHolder.LinkedDocumentsInfo, element);
                                            if (docInfo != null && docInfo.LinkDocInst != null)
                                            {
                                                Transform transform = docInfo.LinkDocInst.GetTransform();
                                                if (transform != null)
                                                {
                                                    min = transform.OfPoint(min);
                                                    max = transform.OfPoint(max);
                                                }
                                            }
                                        }

                                        // The first usable box seeds the outline and later corners
                                        // widen it, so the outline ends as the union of all boxes;
                                        // null elements and elements without bounds add nothing.
                                        if (outline == null)
                                        {
                                            outline = new Outline(min, max);
                                        }
                                        else
                                        {
                                            outline.AddPoint(min);
                                            outline.AddPoint(max);
                                        }
                                    }
                                }
                            }

                            if (outline != null)
                            {
                                XYZ min = outline.MinimumPoint;
                                XYZ max = outline.MaximumPoint;

                                // Height is adjusted by band: under 3 both ends grow by 1 (Z 10 to
                                // 11.5 becomes 9 to 12.5), from 4 up only the top drops by 0.5 (0
                                // to 12 becomes 0 to 11.5), and a height from 3 to under 4 is
                                // kept.
                                if (Math.Abs(min.Z - max.Z) < 3)
                                {
                                    min = new XYZ(outline.MinimumPoint.X, outline.MinimumPoint.Y, outline.MinimumPoint.Z - 1);
                                    max = new XYZ(outline.MaximumPoint.X, outline.MaximumPoint.Y, outline.MaximumPoint.Z + 1);
                                }
                                else if (Math.Abs(min.Z - max.Z) >= 4)
                                {
                                    min = new XYZ(outline.MinimumPoint.X, outline.MinimumPoint.Y, outline.MinimumPoint.Z);
                                    max = new XYZ(outline.MaximumPoint.X, outline.MaximumPoint.Y, outline.MaximumPoint.Z - 0.5);
                                }

                                // A box whose corner-to-corner distance is 0.1 or less is not
                                // applied, but the sub-transaction is still committed and the
                                // elements are still shown.
                                if (min.DistanceTo(max) > 0.1)
                                {
                                    XYZ sectionMin = min;
                                    XYZ sectionMax = max;

                                    XYZ drv = sectionMin.GetVector(sectionMax);

                                    double ang = drv.AngleTo(XYZ.BasisZ);

                                    // Two horizontal vectors along the box's X and Y edges are
                                    // built from the corners, flattened to Z 0 and passed with 5
                                    // to Expand3 to grow the box in plan; Z is then restored from
                                    // min and max, so only X and Y change.
                                    XYZ xyVectorPoint = new XYZ(sectionMin.X, sectionMax.Y, sectionMin.Z);
                                    XYZ xyVector = sectionMin.GetVector(xyVectorPoint);

                                    XYZ yxVectorPoint = new XYZ(sectionMax.X, sectionMin.Y, sectionMin.Z);
                                    XYZ yxVector = sectionMin.GetVector(yxVectorPoint);

                                    xyVector = xyVector.GetXYZWithZ(0);
                                    yxVector = yxVector.GetXYZWithZ(0);

                                    BoundingBoxXYZ BB = new BoundingBoxXYZ { Min = sectionMin, Max = sectionMax, Enabled = true };
                                    BB.Expand3(xyVector, yxVector, 5);

                                    sectionMin = BB.Min;
                                    sectionMax = BB.Max;

                                    sectionMin = sectionMin.GetXYZWithZ(min.Z);
                                    sectionMax = sectionMax.GetXYZWithZ(max.Z);

                                    // The new box has no transform, so SetSectionBox takes its
                                    // plain branch.
                                    BoundingBoxXYZ _boundingBoxXYZ = new BoundingBoxXYZ { Min = sectionMin, Max = sectionMax, Enabled = true };
                                    this.SetSectionBox(_boundingBoxXYZ, sectionMin, sectionMax);

                                    currentView.SetSectionBox(_boundingBoxXYZ);
                                }
                            }
                        }
                        _docHolder.CommitSubTransaction(false);
                        _docHolder.RegenerateWithRefreshActiveView();

                        // Linked elements are removed from the caller's list in place, and only
                        // the host elements left are passed to ShowElements.
                        if (!elements.IsNullOrEmptyIList())
                        {
                            elements.RemoveAll(x => _docHolder.IsElementLinked(x));
                            if(!elements.IsNullOrEmptyIList())
                            {
                                ViewUtils.ShowElements(elements);
                            }
                        }
                        if (this.FormDialogType == FormDialogType.Modeless)
                        {
                            _docHolder.CommitTransaction(false);
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
            finally
            {
                if (this.FormDialogType == FormDialogType.Modeless)
                {
                    _docHolder.CommitTransaction(true);
                }
            }
            _docHolder.UiApp.DialogBoxShowing -= UiApp_DialogBoxShowing;
        }

        /// <summary>
        /// Only task dialogs are handled: when the message exactly equals one of the listed texts,
        /// the dialog is answered with result code 1002 instead of waiting for the user.
        /// </summary>
        private void UiApp_DialogBoxShowing(object sender, DialogBoxShowingEventArgs e)
        {
            try
            {
                var man = e as TaskDialogShowingEventArgs;
                if (man != null)
                {
                    bool found = RevitDialogSupressor.supressDialogTexts.Any(x => x == man.Message);
                    if (found)
                    {
                        man.OverrideResult(1002);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Makes a 6 by 6 plan box centred on point, running from 1 below the level at point's
        /// elevation to 1 below the next level above it, or to 99 when there is none. Example:
        /// point (10, 20, 5) on a level at 0 with the next at 12 gives X 7 to 13, Y 17 to 23 and Z
        /// -1 to 11. The host, if given, is then shown and selected.
        /// </summary>
        public void BoxLevelsAndPointWithSelectedElement(List<Element> elements, Element host, XYZ point, Document document)
        {
            if (this.FormDialogType == FormDialogType.Modeless)
            {
                this._docHolder.StartTransaction(Localization.GetString("menuItemUnhideHiddenElements"));
            }

            try
            {
                try
                {
                    View3D currentView = this.Current3DView;

                    if (currentView != null)
                    {
                        _docHolder.StartSubTransaction();

                        // When no level is found the next line throws; the exception is swallowed
                        // and only the finally block runs.
                        Level selectedLevel = LevelUtils.GetLevelByElevation(point.Z, false, document);
                        double minSelected = selectedLevel.ProjectElevation;

                        var allLevels = LevelUtils.GetAllLevels(document);
                        double maxSelected = selectedLevel.ProjectElevation;

                        var levelsTowardsTop = allLevels.Where(level => level.ProjectElevation > maxSelected);
                        double maxdiff = 0;
                        if (levelsTowardsTop.Count() > 0)
                        {
                            maxdiff = levelsTowardsTop.Min(x => x.ProjectElevation);
                        }
                        else
                        {
                            maxdiff = 100;
                        }

                        minSelected--;
                        maxdiff--;

                        XYZ xyzMax = point + XYZ.BasisX * 3 + XYZ.BasisY * 3;
                        XYZ xyzMin = point + XYZ.BasisX.Negate() * 3 + XYZ.BasisY.Negate() * 3;

                        // xyzMax gets the low Z and xyzMin the high Z; both corners are passed to
                        // each helper to form the box's Min and Max.
                        xyzMax = xyzMax.GetXYZWithZ(minSelected);
                        xyzMin = xyzMin.GetXYZWithZ(maxdiff);

                        BoundingBoxXYZ boundingBoxXYZ = new BoundingBoxXYZ { Min = PointUtils.GetXYZMin(xyzMax, xyzMin), Max = xyzMax.GetXYZMax(xyzMin), Enabled = true };
                        BoundingBoxUtils.SetSectionBox(ref currentView, boundingBoxXYZ);
                        _docHolder.CommitSubTransaction(false);
                        _docHolder.RegenerateWithRefreshActiveView();
                        if (host != null)
                        {
                            ViewUtils.ShowAndSelectElements(new List<Element>() { host });
                        }

                        if (this.FormDialogType == FormDialogType.Modeless)
                        {
                            _docHolder.CommitTransaction(false);
                        }
                    }
                }
                catch
                {
                }
            }
            finally
            {
                if (this.FormDialogType == FormDialogType.Modeless)
                {
                    _docHolder.CommitTransaction(true);
                }
            }
        }

        /// <summary>
        /// Writes the captured original box and clip-box flag back to _view3d, then in every other
        /// view in _allModifiedViews switches the clip box off and on around a regeneration. Does
        /// nothing while cantCreate is set; the list is not cleared, so those views are refreshed
        /// again on each reset.
        /// </summary>
        public virtual void ResetSectionBox()
        {
            try
            {
                try
                {
                    if (!this.cantCreate)
                    {
                        if (this.FormDialogType == FormDialogType.Modeless)
                        {
                            this._docHolder.StartTransaction(Localization.GetString("menuItemUnhideHiddenElements"));
                        }
                        _docHolder.StartSubTransaction();
                        if (this._view3d != null && this._originalBox != null)
                        {
                            BoundingBoxUtils.SetSectionBox(ref this._view3d, this._originalBox);
                            ParameterUtilsAc.SetParameterValue(this._view3d, BuiltInParameter.VIEWER_MODEL_CLIP_BOX_ACTIVE, this._originalBox_VIEWER_MODEL_CLIP_BOX_ACTIVE);
                        }
                        if (this._allModifiedViews != null && this._allModifiedViews.Count > 0)
                        {
                            try
                            {
                                // Same off, regenerate, on sequence as in
                                // BoxLevelsWithSelectedElements; a failure here is swallowed, so
                                // the restore of _view3d is still committed.
                                this._allModifiedViews.ForEach(x => ParameterUtilsAc.SetParameterValue(x, BuiltInParameter.VIEWER_MODEL_CLIP_BOX_ACTIVE, false));
                                _docHolder.RegenerateDocument();
                                this._allModifiedViews.ForEach(x => ParameterUtilsAc.SetParameterValue(x, BuiltInParameter.VIEWER_MODEL_CLIP_BOX_ACTIVE, true));
                            }
                            catch
                            {
                            }
                        }
                        _docHolder.CommitSubTransaction(false);
                        _docHolder.RegenerateWithRefreshActiveView();
                        if (this.FormDialogType == FormDialogType.Modeless)
                        {
                            _docHolder.CommitTransaction(false);
                        }
                    }
                }
                catch
                {
                }
            }
            finally
            {
                if (this.FormDialogType == FormDialogType.Modeless)
                {
                    _docHolder.CommitTransaction(true);
                }
            }
        }

        /// <summary>
        /// Every change of the check box, including changes made in code, runs
        /// CreateDynamicSectionBox.
        /// </summary>
        public virtual void checkBoxDynamicSectionBox_CheckedChanged(object sender, EventArgs e)
        {
            this.CreateDynamicSectionBox();
        }

        /// <summary>
        /// Checking turns dynamic mode on and boxes the grid rows by level; unchecking turns it off
        /// and restores the original box. Each branch sends its work through TaskExecutor.
        /// </summary>
        public virtual void CreateDynamicSectionBox()
        {
            try
            {
                if (this._checkBoxDynamicSectionBox != null)
                {
                    if (this._checkBoxDynamicSectionBox.Checked)
                    {
                        if (this.cantCreate)
                        {
                            this._checkBoxDynamicSectionBox.Checked = false;
                        }
                        this._dynamicSectionBoxStatus = true;

                        try
                        {
                            // An empty tree leaves nothing to box: setting Checked to false
                            // re-enters this method through CheckedChanged, whose unchecked branch
                            // clears the status and resets the box.
                            if (this._bidData != null && this._bidData.treeView != null && this._bidData.treeView.Nodes != null && this._bidData.treeView.Nodes.Count == 0)
                            {
                                this._checkBoxDynamicSectionBox.Checked = false;
                            }
                            else
                            {
                                TaskExecutor.ExecuteTaskModalOrModless(() => this.BoxLevelsWithSelectedElements(), this.ModelessDomainName);
                            }
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        this._dynamicSectionBoxStatus = false;
                        TaskExecutor.ExecuteTaskModalOrModless(() => this.ResetSectionBox(), this.ModelessDomainName);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Ids of the last grid selection that was acted on; PerformSelection compares new
        /// selections against it.
        /// </summary>
        private List<int> _selectedElementsIdCache = null;

        /// <summary>
        /// On each tree selection, boxes the grid rows by level while dynamic mode is on and
        /// otherwise restores the original box.
        /// </summary>
        public virtual void _bidBrowser_TreeAfterSelect(object sender, EventArgs e)
        {
            try
            {
                if (this._dynamicSectionBoxStatus)
                {
                    TaskExecutor.ExecuteTaskModalOrModless(() => this.BoxLevelsWithSelectedElements(), this.ModelessDomainName);
                }
                else
                {
                    TaskExecutor.ExecuteTaskModalOrModless(() => this.ResetSectionBox(), this.ModelessDomainName);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clearing _isLoaded on a press blocks ElementAfterSelect boxing until
        /// SelectionChangedInDataGridView sets it again.
        /// </summary>
        private void dataGridView_MouseDown(object sender, MouseEventArgs e)
        {
            if (this._checkBoxDynamicSectionBox.Checked && this._dynamicSectionBoxStatus)
            {
                this._isLoaded = false;
            }
        }

        private void dataGridView_MouseUp(object sender, MouseEventArgs e)
        {
            this.SelectionChangedInDataGridView();
        }

        /// <summary>
        /// Empties the id cache before passing on, so the overlap check in PerformSelection finds
        /// nothing and every selection change with elements is acted on; a selection without
        /// elements leaves the box as it is.
        /// </summary>
        private void dataGridView_SelectionChanged(object sender, EventArgs e)
        {
            List<Element> elements = BidDataUtils.GetSelectedElements(this._bidData.dataGridView);
            if (elements != null && elements.Count > 0)
            {
                this._selectedElementsIdCache?.Clear();
                this.SelectionChangedInDataGridView();
            }
        }

        /// <summary>
        /// Acts only while the check box is checked and dynamic mode is on, and sets _isLoaded
        /// first so the boxing call further down is not blocked.
        /// </summary>
        private void SelectionChangedInDataGridView()
        {
            if (this._checkBoxDynamicSectionBox.Checked && this._dynamicSectionBoxStatus)
            {
                this._isLoaded = true;
                
                List<Element> elements = BidDataUtils.GetSelectedElements(this._bidData.dataGridView);
                if (elements != null && elements.Count > 0)
                {
                    this.PerformSelection(elements);
                }
            }
        }

        /// <summary>
        /// The first selection is stored and acted on. A later selection sharing any id with the
        /// stored one is ignored, while a disjoint one replaces the cache and is acted on: with
        /// {1,2} stored, {2,3} returns early and {4} proceeds.
        /// </summary>
        public void PerformSelection(List<Element> elements)
        {
            if (!elements.IsNullOrEmptyIList())
            {
                try
                {
                    var selectionIds = elements.Select(x => x.Id.IntegerValue).ToList();
                    if (this._selectedElementsIdCache == null)
                    {
                        this._selectedElementsIdCache = selectionIds;
                    }
                    else if (this._selectedElementsIdCache.Any(x => selectionIds.Any(s => s == x)))
                    {
                        //Stop here as one of the selected elements are additional, so the selection is only extending, not altering
                        return;
                    }
                    else
                    {
                        this._selectedElementsIdCache = selectionIds;
                    }
                    this._bidBrowser_ElementAfterSelect(elements);

                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Fits the box around the given elements while dynamic mode is on and _isLoaded is set;
        /// with dynamic mode off it restores the original box instead.
        /// </summary>
        public virtual void _bidBrowser_ElementAfterSelect(List<Element> elements)
        {
            try
            {
                if (this._dynamicSectionBoxStatus)
                {
                    if (this._isLoaded)
                    {
                        TaskExecutor.ExecuteTaskModalOrModless(() => this.BoxLevelsWithSelectedElement222(elements, this._docHolder.CurrentProjectDocument), this.ModelessDomainName);
                    }
                }
                else
                {
                    TaskExecutor.ExecuteTaskModalOrModless(() => this.ResetSectionBox(), this.ModelessDomainName);
                }
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Saves the check box state when the form closes with OK or in modeless mode, then always
        /// restores the original box. Each step has its own try block, so a failed save does not
        /// skip the reset.
        /// </summary>
        public void BidDataForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if ((sender as System.Windows.Forms.Form).DialogResult == System.Windows.Forms.DialogResult.OK || this.FormDialogType == FormDialogType.Modeless)
                {
                    try
                    {
                        this.SetDynamicSectionBoxSessionValue();
                    }
                    catch { }
                }
            }
            catch { }

            try
            {
                TaskExecutor.ExecuteTaskModalOrModless(() => this.ResetSectionBox(), this.ModelessDomainName);
            }
            catch
            {
            }
        }
    }
}
