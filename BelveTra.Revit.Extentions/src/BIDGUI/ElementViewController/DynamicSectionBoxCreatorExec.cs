/*
 * Drives a Revit 3D view's section box from what the user selects in a data grid or tree, and puts
 * the view back when the feature is turned off or the form closes. The constructor records the
 * active 3D view and its section box and clip-box flag, and can hook the form's close event, the
 * tree's selection event and, optionally, the grid's selection events. A checkbox switches between
 * fitting the box to selected elements' levels and restoring the saved box, and its state is kept
 * per component in a static dictionary across instances. Each change runs through TaskExecutor,
 * and in Modal mode each change opens and commits its own transaction.
 */
namespace BelveTra.Revit.Extentions.BIDGUI.ElementViewController
{
  using Ac.Mui;
  using BelveTra.CollectionExtensions;
  using BelveTra.ElementExtentions;
  using BelveTra.ElementUtils;
  using BelveTra.Geometry;
  using BelveTra.Global;
  using BelveTra.Revit.Extentions.BIDGUI.Utils;
  using BelveTra.Revit.Extentions.BIDGUI.UserControls;
  using BelveTra.Utilities;
  using AppDomainUtils = BelveTra.Utilities.AppDomainUtils;
  using Autodesk.Revit.DB;
  using Autodesk.Revit.DB.ExtensibleStorage;
  using Common.Excecutors.Interfaces;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using System.Windows.Forms;
  using UnitUtilities;


  public class DynamicSectionBoxCreatorExec
  {
    /// <summary>
    /// Modal makes each box operation start and commit its own transaction; any other value leaves
    /// transaction control to the caller.
    /// </summary>
    public FormDialogType FormDialogType = FormDialogType.Modal;
    private string checkStateSavingCode = "DynamicSectionBoxChecked";
    /// <summary>
    /// When set, the grid, tree and table panel of this control supply the elements and host the
    /// checkbox; when null, DefinedDataGridView is read instead.
    /// </summary>
    protected UcBidData _bidData;
    protected DocumentContainer _docHolder;
    protected CheckBox _checkBoxDynamicSectionBox;

    public IExecutor<Action> TaskExecutor { get; set; }

    public string DefinedDataGridViewElementColumn { get; set; }
    public DataGridView DefinedDataGridView { get; set; }
    protected bool _dynamicSectionBoxStatus = false;
    public bool DynamicSectionBoxStatus {
      get {
        return _dynamicSectionBoxStatus;
      }
      set {
        _dynamicSectionBoxStatus = value;
      }
    }

    public CheckBox CheckBoxDynamicSectionBox {
      get {
        return _checkBoxDynamicSectionBox;
      }
      set {
        _checkBoxDynamicSectionBox = value;
      }
    }
    //Used to check is the DynamicSectionBox Value is Loaded
    public bool _isLoaded = false;

    /// <summary>
    /// Static, so the saved checkbox state outlives any one instance and is shared by all
    /// instances, keyed by the component name returned from AppDomainUtils.
    /// </summary>
    private static Dictionary<string, bool> _dynCheckboxpersistance = null;
    public static Dictionary<string, bool> DynCheckboxpersistance {
      get {
        if (_dynCheckboxpersistance == null) {
          _dynCheckboxpersistance = new Dictionary<string, bool>();
        }
        return _dynCheckboxpersistance;
      }
    }

    /// <summary>
    /// Only a stored true is applied to the checkbox; a missing entry or a stored false leaves the
    /// box as it is. Because CreateDynamicSectionBoxControl attaches the CheckedChanged handler
    /// first, restoring true here also starts box fitting at once.
    /// </summary>
    public void GetDynamicSectionBoxSessionValue() {
      try {
        var checkStateSavingCodeValue = false;
        String componentName = AppDomainUtils.ConfigAppDomain.GetComponentName();
        if (DynCheckboxpersistance.ContainsKey(componentName)) {
          checkStateSavingCodeValue = DynCheckboxpersistance[componentName];
        }
        if (checkStateSavingCodeValue) {
          _checkBoxDynamicSectionBox.Checked = checkStateSavingCodeValue;
        }
      } catch {
        // ignored
      }
    }
    /// <summary>
    /// Reports only whether any state has been stored for the current component, not its value;
    /// errors in reading the component name are swallowed and read as false.
    /// </summary>
    public bool IsDynamicSectionBoxSessionValueAvailable() {
      try {
        String componentName = AppDomainUtils.ConfigAppDomain.GetComponentName();
        if (DynCheckboxpersistance.ContainsKey(componentName)) {
          return true;
        }
      } catch {
        // ignored
      }
      return false;
    }
    /// <summary>
    /// Inserts or overwrites the current checkbox state for this component so the next instance can
    /// restore it; called from BidDataForm_FormClosing.
    /// </summary>
    public void SetDynamicSectionBoxSessionValue() {
      try {
        String componentName = AppDomainUtils.ConfigAppDomain.GetComponentName();
        if (DynCheckboxpersistance.ContainsKey(componentName)) {
          DynCheckboxpersistance[componentName] = _checkBoxDynamicSectionBox.Checked;
        } else {
          DynCheckboxpersistance.Add(componentName, _checkBoxDynamicSectionBox.Checked);
        }
      } catch {
        // ignored
      }
    }

    /// <summary>
    /// Section box of the view captured by InitAndCheckFor3dView, kept so ResetSectionBox can put
    /// it back.
    /// </summary>
    private BoundingBoxXYZ _originalBox = null;
    public BoundingBoxXYZ OriginalBox {
      get {
        return _originalBox;
      }
      set {
        _originalBox = value;
      }
    }

    /// <summary>
    /// Value of VIEWER_MODEL_CLIP_BOX_ACTIVE when the original box was captured, restored together
    /// with OriginalBox.
    /// </summary>
    private bool _originalBox_VIEWER_MODEL_CLIP_BOX_ACTIVE = false;
    public bool OriginalBox_VIEWER_MODEL_CLIP_BOX_ACTIVE {
      get {
        return _originalBox_VIEWER_MODEL_CLIP_BOX_ACTIVE;
      }
      set {
        _originalBox_VIEWER_MODEL_CLIP_BOX_ACTIVE = value;
      }
    }

    private View3D _view3d;

    /// <summary>
    /// Returns the document's active view if it is 3D, else null. Each 3D view other than the
    /// captured _view3d is added once to _allModifiedViews so ResetSectionBox can later refresh its
    /// clip box too; any exception gives null.
    /// </summary>
    public View3D Current3DView {
      get {
        try {
          View3D activeView = _docHolder.CurrentProjectDocument.ActiveView as View3D;
          if (activeView != null) {
            if (activeView.Id != _view3d.Id && !_allModifiedViews.Any(x => x.Id == activeView.Id)) {
              _allModifiedViews.Add(activeView);
            }
            return activeView;
          }
        } catch {
        }
        return null;
      }
    }


    /// <summary>
    /// Views reached through Current3DView other than the first captured one; each is listed once
    /// by Id.
    /// </summary>
    List<View3D> _allModifiedViews = new List<View3D>();

    /// <summary>
    /// True when the active view at construction was not 3D; ResetSectionBox then does nothing and
    /// CreateDynamicSectionBox unchecks the checkbox.
    /// </summary>
    public bool cantCreate = false;
    public DynamicSectionBoxCreatorExec(DocumentContainer docHolder) {
      _docHolder = docHolder;
      InitAndCheckFor3dView();
    }
    /// <summary>
    /// The form close hook and the tree hook are always attached; grid MouseDown and
    /// SelectionChanged are attached only when setSectionBoxOnRowSelection is true. A failure in
    /// either block is swallowed, and if attaching the tree event throws, the view is not captured.
    /// </summary>
    public DynamicSectionBoxCreatorExec(UcBidData bidData, DocumentContainer docHolder, bool setSectionBoxOnRowSelection = false) {
      _bidData = bidData;
      _docHolder = docHolder;
      //In case a cancel or close event has ocurred
      try {
        _bidData.FindForm().FormClosing += BidDataForm_FormClosing;
      } catch {
      }


      try {
        _bidData.TreeAfterSelect += _bidBrowser_TreeAfterSelect;
        if (setSectionBoxOnRowSelection) {
          _bidData.dataGridView.MouseDown += dataGridView_MouseDown; ;
          _bidData.dataGridView.SelectionChanged += dataGridView_SelectionChanged;
        }
        InitAndCheckFor3dView();
      } catch {
      }
    }

    /// <summary>
    /// The original box and clip flag are read only while _originalBox is null, so a later call
    /// does not overwrite the state that ResetSectionBox restores.
    /// </summary>
    private void InitAndCheckFor3dView() {
      //Comprueba que el proyecto actual sea de 3d
      try {
        _view3d = _docHolder.CurrentProjectDocument.ActiveView as View3D;
        if (_view3d == null) {
          cantCreate = true;
        } else {
          cantCreate = false;
          if (_originalBox == null) {
            _originalBox = BoundingBoxUtils.GetSectionBox(_view3d);
            _originalBox_VIEWER_MODEL_CLIP_BOX_ACTIVE = _view3d.GetParameterValueAsBooleanNotNullable(BuiltInParameter.VIEWER_MODEL_CLIP_BOX_ACTIVE);
          }
        }
      } catch {
      }
    }

    #region EVENTS
    private List<int> _selectedElementsIdCache = null;
    #endregion

    #region UserControlRelated

    /// <summary>
    /// Does nothing without _bidData. The checkbox is added to cell (0,0) of the panel between
    /// SuspendLayout and ResumeLayout, and its stored state is restored last, after the handler is
    /// attached.
    /// </summary>
    public virtual void CreateDynamicSectionBoxControl() {
      //In case it's created by Dialog
      if (_bidData != null) {
        try {
          _bidData.tableLayoutPanelDynamic.SuspendLayout();
          _checkBoxDynamicSectionBox = new CheckBox();
          _checkBoxDynamicSectionBox.Name = "checkBoxDynamicSectionBox";
          _checkBoxDynamicSectionBox.Text = Localization.GetString("checkBoxDynamicSectionBox");
          _checkBoxDynamicSectionBox.AutoSize = true;
          _checkBoxDynamicSectionBox.Anchor = AnchorStyles.Left;
          _checkBoxDynamicSectionBox.BringToFront(); ;

          _checkBoxDynamicSectionBox.CheckedChanged += checkBoxDynamicSectionBox_CheckedChanged;
          _bidData.tableLayoutPanelDynamic.Controls.Add(_checkBoxDynamicSectionBox, 0, 0);
          _bidData.tableLayoutPanelDynamic.ResumeLayout();
          _bidData.tableLayoutPanelDynamic.PerformLayout();
          GetDynamicSectionBoxSessionValue();
        } catch {

        }
      }
    }

    #endregion

    #region Dynamic Section Boxing
    /// <summary>
    /// Fits the section box vertically to the levels of the grid rows' elements, leaving X and Y as
    /// the current box has them. The bottom sits one unit below the lowest selected level and the
    /// top one unit below the next level above the highest one. Example: levels at 0, 10 and 20,
    /// with selected elements on level 10, give Z from 9 to 19; if they are on level 20, nothing is
    /// above it, so the top is 20 + 100 − 1 = 119 and the bottom 19.
    /// </summary>
    public virtual void BoxLevelsWithSelectedElements() {
      if (FormDialogType == FormDialogType.Modal) {
        _docHolder.StartTransaction(Localization.GetString("menuItemUnhideHiddenElements"));
      }
      try {
        try {
          FilteredElementCollector collector = new FilteredElementCollector(_docHolder.CurrentProjectDocument);
          IList<Element> levels = collector.OfClass(typeof(Level)).ToElements();
          if (levels != null && levels.Count > 0) {
            List<Level> collectorLevels = new List<Level>();
            foreach (Element e in levels) {
              if (e != null) {
                collectorLevels.Add(e as Level);
              }
            }
            if (collectorLevels != null && levels.Count > 0) {
              IEnumerable<Level> allLevels = collectorLevels;
              // Ordered by elevation so that later searches compare against project elevations.
              allLevels = allLevels.OrderBy(level => level.ProjectElevation);

              List<Level> selectedLevels = new List<Level>();
              List<Element> selectedElements = null;
              if (_bidData != null) {
                // _bidData takes priority; DefinedDataGridView is read only when no control was
                // given.
                selectedElements = _bidData.dataGridView.GetGridViewRowsElements();
              } else if (DefinedDataGridView != null) {
                selectedElements = DefinedDataGridView.GetGridViewRowsElements(DefinedDataGridViewElementColumn);
              }
              if (selectedElements != null && selectedElements.Count > 0) {
                foreach (Element selectedElement in selectedElements) {
                  if (selectedElement != null) {
                    // Elements whose level cannot be found are skipped; if none has a level,
                    // nothing is changed.
                    Level level = LevelUtils.GetLevel(selectedElement);
                    if (level != null) {
                      selectedLevels.Add(level);
                    }
                  }
                }
              }
              if (selectedLevels != null && selectedLevels.Count > 0) {
                View3D current3DView = Current3DView;
                if (current3DView != null) {
                  _docHolder.StartSubTransaction();
                  //Desactivo la caja
                  current3DView.SetParameterValue(BuiltInParameter.VIEWER_MODEL_CLIP_BOX_ACTIVE, false);
                  DocumentRefreshUtils.RegenerateDocument(current3DView.Document);
                  current3DView.SetParameterValue(BuiltInParameter.VIEWER_MODEL_CLIP_BOX_ACTIVE, true);

                  IEnumerable<Level> orderLevels = selectedLevels;
                  orderLevels = orderLevels.OrderBy(level => level.ProjectElevation);

                  if (orderLevels.Count() == 0) {
                    orderLevels = collectorLevels;
                  }
                  double minSelected = orderLevels.ElementAt(0).ProjectElevation;
                  double maxSelected = orderLevels.ElementAt(orderLevels.Count() - 1).ProjectElevation;


                  // Levels strictly above the highest selected one; the nearest of them sets the
                  // top.
                  IEnumerable<Level> selectedLevelBiggest = collectorLevels.Where(level => level.ProjectElevation > maxSelected);
                  double maxAbsoluteSelected = 0;
                  if (selectedLevelBiggest.Count() > 0) {
                    maxAbsoluteSelected = selectedLevelBiggest.Min(level => level.ProjectElevation);
                  } else {
                    maxAbsoluteSelected = maxSelected + 100;
                  }
                  minSelected -= 1;
                  maxAbsoluteSelected -= 1;

                  BoundingBoxXYZ currentBox = BoundingBoxUtils.GetSectionBox(current3DView);
                  // SetSectionBox works on currentBox itself, which is then written back to the
                  // view.
                  SetSectionBox(currentBox, new XYZ(currentBox.Min.X, currentBox.Min.Y, minSelected), new XYZ(currentBox.Max.X, currentBox.Max.Y, maxAbsoluteSelected));
                  BoundingBoxUtils.SetSectionBox(ref current3DView, currentBox);

                  _docHolder.CommitSubTransaction(false, false);
                  _docHolder.RegenerateWithRefreshActiveView();
                  if (FormDialogType == FormDialogType.Modal) {
                    _docHolder.CommitTransaction(false, false);
                  }
                }
              }
            }
          }
        } catch {
        }
      } finally {
        // Runs on every path, including after the early commits above and after swallowed errors.
        _docHolder.CommitSubTransaction();
        if (FormDialogType == FormDialogType.Modal) {
          _docHolder.CommitTransaction();
        }
      }
    }

    /// <summary>
    /// When the box has a transform, each point keeps its own X and Y but takes its Z from its
    /// position in the box's local frame, found by the inverse transform; without a transform, both
    /// points are used as given. The box is marked enabled in both branches, and null boxes or
    /// errors leave it unchanged.
    /// </summary>
    private void SetSectionBox(BoundingBoxXYZ currentBox, XYZ min, XYZ max) {
      try {
        if (currentBox != null) {
          if (currentBox.Transform != null) {

            currentBox.Min = min.GetXYZWithZ(currentBox.Transform.Inverse.OfPoint(min).Z);
            currentBox.Max = max.GetXYZWithZ(currentBox.Transform.Inverse.OfPoint(max).Z);
            currentBox.Enabled = true;
          } else {
            currentBox.Min = min;
            currentBox.Max = max;
            currentBox.Enabled = true;
          }
        }
      } catch {
      }
    }

    /// <summary>
    /// Fits the section box around the bounding boxes of the given elements rather than their
    /// levels. The boxes of linked elements are first moved into host coordinates by their link
    /// instance's transform. After commit, linked elements are removed from the caller's list and
    /// the others are shown; document is not read.
    /// </summary>
    public void BoxLevelsWithSelectedElement222(List<Element> elements, Document document) {
      if (FormDialogType == FormDialogType.Modal) {
        _docHolder.StartTransaction(Localization.GetString("menuItemUnhideHiddenElements"));
      }
      try {
        try {
          View3D current3DView = Current3DView;
          if (current3DView != null) {
            _docHolder.StartSubTransaction();
            if (elements != null && elements.Count > 0) {
              Outline outline = null;
              foreach (Element elem in elements) {
                if (elem != null) {
                  BoundingBoxXYZ box = elem.GetBoundingBox();
                  if (box != null) {
                    XYZ min = box.Min;
                    XYZ max = box.Max;
                    if (_docHolder.IsElementLinked(elem)) {
                      DocumentInfo di = DocumentInfo.GetLinkedDocument(_docHolder.LinkedDocumentsInfo, elem);
                      if (di != null) {
                        if (di.LinkDocInst != null) {
                          Transform tr = di.LinkDocInst.GetTransform();
                          if (tr != null) {
                            min = tr.OfPoint(min);
                            max = tr.OfPoint(max);
                          }
                        }
                      }
                    }
                    // The outline starts from the first element that has a bounding box and grows
                    // to hold each later min and max point.
                    if (outline == null) {
                      outline = new Outline(min, max);
                    } else {
                      outline.AddPoint(min);
                      outline.AddPoint(max);
                    }
                  }
                }
              }
              if (outline != null) {
                XYZ minSelected = outline.MinimumPoint;
                XYZ maxSelected = outline.MaximumPoint;
                //Plano de nivel
                if (Math.Abs(minSelected.Z - maxSelected.Z) < 3) {
                  minSelected = new XYZ(outline.MinimumPoint.X, outline.MinimumPoint.Y, outline.MinimumPoint.Z - 1);
                  maxSelected = new XYZ(outline.MaximumPoint.X, outline.MaximumPoint.Y, outline.MaximumPoint.Z + 1);
                }
                // Tall selections keep their bottom, and the top is lowered by half a unit. A range
                // from 3 to under 4 is left unchanged.
                else if (Math.Abs(minSelected.Z - maxSelected.Z) >= 4) {
                  minSelected = new XYZ(outline.MinimumPoint.X, outline.MinimumPoint.Y, outline.MinimumPoint.Z);
                  maxSelected = new XYZ(outline.MaximumPoint.X, outline.MaximumPoint.Y, outline.MaximumPoint.Z - 0.5);
                }
                //Añade tiene en cuenta la rotación
                if (minSelected.DistanceTo(maxSelected) > 0.1) {
                  XYZ minSectionBox = minSelected;
                  XYZ maxSectionBox = maxSelected;
                  //Comprueba el angulo con la vista por si algun elemento está rotado
                  XYZ vector = VectorUtils.GetVector(minSectionBox, maxSectionBox);
                  double angle = vector.AngleTo(XYZ.BasisZ);
                  //Vector en eje X
                  XYZ ortoPointX = new XYZ(minSectionBox.X, maxSectionBox.Y, minSectionBox.Z);
                  XYZ vectorOrtoX = VectorUtils.GetVector(minSectionBox, ortoPointX);
                  //Vector en eje Y
                  XYZ ortoPointY = new XYZ(maxSectionBox.X, minSectionBox.Y, minSectionBox.Z);
                  XYZ vectorOrtoY = VectorUtils.GetVector(minSectionBox, ortoPointY);
                  vectorOrtoX = vectorOrtoX.GetXYZWithZ(0);
                  vectorOrtoY = vectorOrtoY.GetXYZWithZ(0);
                  var boxExpanded = new BoundingBoxXYZ { Min = minSectionBox, Max = maxSectionBox, Enabled = true };
                  //Expand elementos muy pequeños en xy
                  boxExpanded.Expand3(vectorOrtoX, vectorOrtoY, 5);
                  minSectionBox = boxExpanded.Min;
                  maxSectionBox = boxExpanded.Max;
                  //Ajusta los valores ignorando la elevacion con respecto a la vista
                  minSectionBox = minSectionBox.GetXYZWithZ(minSelected.Z);
                  maxSectionBox = maxSectionBox.GetXYZWithZ(maxSelected.Z);
                  var finalBox = new BoundingBoxXYZ { Min = minSectionBox, Max = maxSectionBox, Enabled = true };
                  SetSectionBox(finalBox, minSectionBox, maxSectionBox);
                  BoundingBoxUtils.SetSectionBox(ref current3DView, finalBox);
                }
              }
            }
            _docHolder.CommitSubTransaction(false, false);
            _docHolder.RegenerateWithRefreshActiveView();
            if (elements != null && elements.Count > 0) {
              // RemoveAll changes the caller's list, so it no longer holds linked elements after
              // this call.
              elements.RemoveAll(x => _docHolder.IsElementLinked(x));
              if (elements.IsNullOrEmptyIList() == false) {
                ViewUtils.ShowElements(elements);
              };
            }

            if (FormDialogType == FormDialogType.Modal) {
              _docHolder.CommitTransaction(false, false);
            }
          }
        } catch {
        }
      } finally {
        if (FormDialogType == FormDialogType.Modal) {
          _docHolder.CommitTransaction();
        }
      }
    }

    /// <summary>
    /// Sets a box around one point: 3 units each way in X and Y, and vertically from the level
    /// found at point.Z to the next level above, in the same way as BoxLevelsWithSelectedElements.
    /// Example: point (50, 20, 12) on a level at 10 with the next at 20 gives X 47 to 53, Y 17 to
    /// 23 and Z 9 to 19. The elements argument is not read; host, when given, is shown and
    /// selected.
    /// </summary>
    public void BoxLevelsAndPointWithSelectedElement(List<Element> elements, Element host, XYZ point, Document document) {
      if (FormDialogType == FormDialogType.Modal) {
        _docHolder.StartTransaction(Localization.GetString("menuItemUnhideHiddenElements"));
      }
      try {
        try {
          View3D current3DView = Current3DView;
          if (current3DView != null) {
            _docHolder.StartSubTransaction();
            //Rango de elevaciones
            Level selectedLevel = LevelUtils.GetLevelByElevation(point.Z, doc: document);
            double minSelected = selectedLevel.ProjectElevation;
            double maxSelected = selectedLevel.ProjectElevation;
            IEnumerable<Level> collectorLevels = LevelUtils.GetAllLevels(document).Where(level => level.ProjectElevation > maxSelected);
            double maxAbsoluteSelected = 0;
            if (collectorLevels.Count() > 0) {
              maxAbsoluteSelected = collectorLevels.Min(x => x.ProjectElevation);
            } else {
              maxAbsoluteSelected = maxSelected + 100;
            }
            minSelected -= 1;
            maxAbsoluteSelected -= 1;
            //Rango de Coordenadas
            XYZ point1 = point + XYZ.BasisX.Multiply(3) + XYZ.BasisY.Multiply(3);
            XYZ point2 = point + XYZ.BasisX.Negate().Multiply(3) + XYZ.BasisY.Negate().Multiply(3);
            // point1 carries the bottom Z and point2 the top Z, and GetXYZMin and GetXYZMax
            // combine them into the box corners.
            point1 = point1.GetXYZWithZ(minSelected);
            point2 = point2.GetXYZWithZ(maxAbsoluteSelected);

            var finalBox = new BoundingBoxXYZ { Min = PointUtils.GetXYZMin(point1, point2), Max = PointUtils.GetXYZMax(point1, point2), Enabled = true };
            BoundingBoxUtils.SetSectionBox(ref current3DView, finalBox);
            _docHolder.CommitSubTransaction(false, false);
            _docHolder.RegenerateWithRefreshActiveView();
            if (host != null) {
              ViewUtils.ShowAndSelectElements(new List<Element>() { host });
            }
            if (FormDialogType == FormDialogType.Modal) {
              _docHolder.CommitTransaction(false, false);
            }
          }
        } catch {
        }
      } finally {
        if (FormDialogType == FormDialogType.Modal) {
          _docHolder.CommitTransaction();
        }
      }
    }

    /// <summary>
    /// Puts back the captured box and clip flag on the first view, then turns the clip box off and
    /// on again, with a regeneration between, on every other view that was changed, so each
    /// redraws.
    /// </summary>
    public virtual void ResetSectionBox() {
      try {
        if (cantCreate == false) {
          if (FormDialogType == FormDialogType.Modal) {
            _docHolder.StartTransaction(Localization.GetString("menuItemUnhideHiddenElements"), null, _view3d?.Document);
          }
          // The transaction and sub-transaction are opened on the captured view's document, which
          // may not be the current project document.
          _docHolder.StartSubTransaction(_view3d?.Document);
          if (_view3d != null && _originalBox != null) {
            BoundingBoxUtils.SetSectionBox(ref _view3d, _originalBox);
            _view3d.SetParameterValue(BuiltInParameter.VIEWER_MODEL_CLIP_BOX_ACTIVE, _originalBox_VIEWER_MODEL_CLIP_BOX_ACTIVE);
          }
          if (_allModifiedViews != null && _allModifiedViews.Count > 0) {
            try {
              _allModifiedViews.ForEach(x => x.SetParameterValue(BuiltInParameter.VIEWER_MODEL_CLIP_BOX_ACTIVE, false));
              _docHolder.RegenerateDocument();
              _allModifiedViews.ForEach(x => x.SetParameterValue(BuiltInParameter.VIEWER_MODEL_CLIP_BOX_ACTIVE, true));
            } catch {
            }
          }
          _docHolder.CommitSubTransaction(false, false);
          _docHolder.RegenerateWithRefreshActiveView();

          if (FormDialogType == FormDialogType.Modal) {
            _docHolder.CommitTransaction(false, false);
          }
        }
      } catch {
      } finally {
        if (FormDialogType == FormDialogType.Modal) {
          _docHolder.CommitTransaction();
        }
      }
    }

    #endregion

    #region Events
    #region TreeView CheckedChanged
    public virtual void checkBoxDynamicSectionBox_CheckedChanged(object sender, EventArgs e) {
      CreateDynamicSectionBox();
    }

    /// <summary>
    /// When checked: if no 3D view was found, or the tree is empty, the box is unchecked again;
    /// otherwise the level fit is queued. When unchecked, the status is cleared and a reset is
    /// queued. Setting Checked here raises CheckedChanged again, so it calls this method again.
    /// </summary>
    public virtual void CreateDynamicSectionBox() {
      try {
        if (_checkBoxDynamicSectionBox != null) {
          if (_checkBoxDynamicSectionBox.Checked == true) {
            if (cantCreate) {
              _checkBoxDynamicSectionBox.Checked = false;
            }
            _dynamicSectionBoxStatus = true;
            try {
              if (_bidData != null && _bidData.treeView != null && _bidData.treeView.Nodes != null && _bidData.treeView.Nodes.Count == 0) {
                _checkBoxDynamicSectionBox.Checked = false;
              } else {
                TaskExecutor.Execute(() => BoxLevelsWithSelectedElements());
              }
            } catch {

            }
          } else {
            _dynamicSectionBoxStatus = false;
            TaskExecutor.Execute(() => ResetSectionBox());
          }
        }
      } catch {
      }
    }
    #endregion

    #region TreeBrowser

    /// <summary>
    /// Each tree selection either refits the box to the grid's levels or resets it, depending on
    /// _dynamicSectionBoxStatus.
    /// </summary>
    public virtual void _bidBrowser_TreeAfterSelect(object sender, EventArgs e) {
      try {
        if (_dynamicSectionBoxStatus == true) {
          TaskExecutor.Execute(() => BoxLevelsWithSelectedElements());
        } else {
          TaskExecutor.Execute(() => ResetSectionBox());
        }
      } catch {
      }
    }
    #endregion

    #region GridData

    /// <summary>
    /// A click clears _isLoaded, and the SelectionChanged that follows sets it again.
    /// </summary>
    private void dataGridView_MouseDown(object sender, MouseEventArgs e) {
      if (_checkBoxDynamicSectionBox.Checked && _dynamicSectionBoxStatus == true) {
        _isLoaded = false;
      }
    }

    private void dataGridView_MouseUp(object sender, MouseEventArgs e) {
      SelectionChangedInDataGridView();
    }

    private void dataGridView_SelectionChanged(object sender, EventArgs e) {
      SelectionChangedInDataGridView();
    }

    /// <summary>
    /// Acts only while the checkbox and the status are both on; it sets _isLoaded so the box is
    /// fitted to the rows now selected.
    /// </summary>
    private void SelectionChangedInDataGridView() {
      if (_checkBoxDynamicSectionBox.Checked && _dynamicSectionBoxStatus == true) {
        _isLoaded = true;
        List<Element> elements = _bidData.dataGridView.GetSelectedElements();
        if (elements != null && elements.Count > 0) {
          PerformSelection(elements);
        }
      }
    }

    /// <summary>
    /// A selection that shares any element id with the previous one is ignored and leaves the cache
    /// unchanged. Example: cache [5, 7] and new [7, 9] share 7, so nothing happens; new [9]
    /// replaces the cache and refits the box.
    /// </summary>
    public void PerformSelection(List<Element> elements) {
      if (elements.IsNullOrEmptyIList() == false) {
        try {
          List<int> selectionIds = elements.Select(x => x.Id.IntegerValue).ToList();
          if (_selectedElementsIdCache == null) {
            _selectedElementsIdCache = selectionIds;
          } else if (!_selectedElementsIdCache.Any(x => selectionIds.Any(s => s == x))) {
            _selectedElementsIdCache = selectionIds;
          } else {
            return;
          }
          _bidBrowser_ElementAfterSelect(elements);
        } catch {
        }
      }
      //Puede dar errores cuando se ha cambiado de proyecto
    }

    /// <summary>
    /// Fits the box to the elements only when the status is on and _isLoaded is set; with the
    /// status off it resets the box.
    /// </summary>
    public virtual void _bidBrowser_ElementAfterSelect(List<Element> elements) {
      try {
        if (_dynamicSectionBoxStatus == true) {
          if (_isLoaded) {
            TaskExecutor.Execute(() => BoxLevelsWithSelectedElement222(elements, _docHolder.CurrentProjectDocument));
          }
        } else {
          TaskExecutor.Execute(() => ResetSectionBox());
        }
      } catch (Exception) {
      }
    }
    #endregion

    #region FormEvents
    /// <summary>
    /// State is saved on OK or when the form is modal, so a cancelled modeless form keeps the
    /// earlier value. The reset is queued on every close, whatever the dialog result.
    /// </summary>
    public void BidDataForm_FormClosing(object sender, FormClosingEventArgs e) {
      try {
        if ((sender as System.Windows.Forms.Form).DialogResult == DialogResult.OK || this.FormDialogType == FormDialogType.Modal) {
          try {
            SetDynamicSectionBoxSessionValue();
          } catch {

          }
        }
      } catch {
      }
      try {
        TaskExecutor.Execute(() => ResetSectionBox());
      } catch {
      }
    }
    #endregion

    #endregion
  }
}
