/*
 * Adds model-editing commands to the context menu of an element browser grid and sends value
 * changes in that grid to the right handler. InitController must run first: it stores the browser,
 * the UI application and the active document, checks whether the hosting form is modeless, builds
 * the menu items and rewires the change-value command. InitalizeMenuCommands inserts the items
 * into the grid context menu using a running index, so their order on screen follows the order of
 * the code. For modeless forms, edits go through one transaction kept in a field, so
 * StartTransactionForModeless has to come before CommitModelessTransaction. The remaining handlers
 * change type parameters, materials or classification data for the elements selected in the grid.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers
{
    public partial class Modify2CommonCommandsCntroller : ElementInfoControlerModify2, Interfaces.IModifyElementsController2
    {
        #region Variables

        #region Базовые
        /// <summary>
        /// Set once by InitController and used by every handler to get the selected elements, the
        /// grid and the UI application.
        /// </summary>
        public ElementBrowserModify2 _elementBrowser;
        /// <summary>
        /// Copied from the browser in InitController; the classification forms receive this
        /// reference.
        /// </summary>
        private UIApplication _uiApp = null;
        /// <summary>
        /// Captured once from the active document when InitController runs, so later transactions
        /// target this document even if another document becomes active.
        /// </summary>
        private Autodesk.Revit.DB.Document _document = null;
        #endregion

        // Calculate areas, elevations and coordinates
        protected ToolStripMenuItem menuItemCalculateAreas = null;

        /// <summary>
        /// After the coordinate submenu is built, this item is the anchor passed to
        /// AddCopyValueItemAfterItem, so that submenu must be built first.
        /// </summary>
        protected ToolStripMenuItem menuItemCalculateCoordinates = null;
        protected ToolStripMenuItem menuItemCalculateCoordinatesSharedByStartPoint = null;
        protected ToolStripMenuItem menuItemCalculateCoordinatesSharedByMiddlePoint = null;
        protected ToolStripMenuItem menuItemCalculateCoordinatesSharedByEndPoint = null;
        protected ToolStripMenuItem menuItemCalculateCoordinatesProjectByStartPoint = null;
        protected ToolStripMenuItem menuItemCalculateCoordinatesProjectByMiddlePoint = null;
        protected ToolStripMenuItem menuItemCalculateCoordinatesProjectByEndPoint = null;

        protected ToolStripMenuItem menuItemCalculateElevations = null;
        protected ToolStripMenuItem menuItemCalculateElevationsSharedTop = null;
        protected ToolStripMenuItem menuItemCalculateElevationsSharedBottom = null;
        protected ToolStripMenuItem menuItemCalculateElevationsProjectTop = null;
        protected ToolStripMenuItem menuItemCalculateElevationsProjectBottom = null;
        protected ToolStripMenuItem menuItemCalculateElevationsLevelTop = null;
        protected ToolStripMenuItem menuItemCalculateElevationsLevelBottom = null;

        protected ToolStripMenuItem menuItemCopyHostElementMark = null;
        protected ToolStripMenuItem menuItemExplodeWall = null;

        protected ToolStripMenuItem menuItemSetFramingLocationMark = null;
        protected ToolStripMenuItem menuItemSetFramingLocationMarkStart = null;
        protected ToolStripMenuItem menuItemSetFramingLocationMarkLocation = null;
        protected ToolStripMenuItem menuItemSetFramingLocationMarkEnd = null;
        
        /// <summary>
        /// Has no click handler of its own; only its two drop-down entries run commands.
        /// </summary>
        protected ToolStripMenuItem menuItemShowRoomData = null;
        protected ToolStripMenuItem menuItemShowRoomDataLessWall = null;
        protected ToolStripMenuItem menuItemShowRoomsDataByCeilingHeight = null;

        protected ToolStripMenuItem menuItemSetSwingDirection = null;

        // маркируем окна и двери
        protected ToolStripMenuItem menuItemReplaceWindow = null;
        // маркируем двери
        protected ToolStripMenuItem menuItemReplaceDoor = null;
        // Меняем витраж на Window
        protected ToolStripMenuItem menuItemReplaceCurtainWallWithWindow = null;


        // Сортировка марок
        public ToolStripMenuItem menuItemSortMark = null;

        protected ToolStripMenuItem menuItemWriteHandFlipOrientation = null;

        /// <summary>
        /// Its click goes to a handler on the browser, not on this controller.
        /// </summary>
        protected ToolStripMenuItem menuItemSetZone = null;
        /// <summary>
        /// Taken from the browser in InitController and read again at the start of
        /// InitalizeMenuCommands; every item created here is inserted into it.
        /// </summary>
        protected ContextMenuStrip GridContextMenu;
        protected ToolStripMenuItem menuItemCalculateOrientation = null;

        protected ToolStripMenuItem menuItemAllowWallJoinsAtEnd = null;
        protected ToolStripMenuItem menuItemDisallowWallJoinsAtEnd = null;
        protected ToolStripMenuItem menuItemAllowWallJoinsAtEndOnlyIntersections = null;
        protected ToolStripMenuItem menuItemDisallowWallJoinsAtEndOnlyIntersections = null;
        protected ToolStripMenuItem menuItemDisallowWallJoinsToSelected = null;
        protected ToolStripMenuItem menuItemWallJoinsConfiguration = null;
        protected ToolStripMenuItem menuItemWallJoins = null;
        /// <summary>
        /// Its caption comes from the "menuItemReplaceElement" resource key, not from its own name.
        /// </summary>
        protected ToolStripMenuItem menuItemReplaceType = null;
        protected ToolStripMenuItem menuItemChangeType = null;
        /// <summary>
        /// This item and the three classification items after it are created only when
        /// createClassificationMenu is true; otherwise they stay null.
        /// </summary>
        protected ToolStripMenuItem menuItemUniformatClassificationFlat = null;
        protected ToolStripMenuItem menuItemUniformatClassification = null;
        protected ToolStripMenuItem menuItemOmniClassClassificationFlat = null;
        protected ToolStripMenuItem menuItemOmniClassClassification = null;
        /// <summary>
        /// This item and the next two are created only when both classification flags are true.
        /// </summary>
        protected ToolStripMenuItem menuItemCCSSpaceFunctionClassification = null;
        protected ToolStripMenuItem menuItemCunecoCCSSpaceFunctionClassification = null;
        protected ToolStripMenuItem menuItemCunecoUpdateCCSClassifications = null;

        protected ToolStripMenuItem menuItemCopyValueFromSchedule = null;
        /// <summary>
        /// Last-resort handler for the change-value command, called with the selected elements, the
        /// first selected column's name and the UI application. It runs only when the column is
        /// neither a type parameter nor a material and the availability check below returns true;
        /// its return value is ignored.
        /// </summary>
        public Func<List<Autodesk.Revit.DB.Element>, string, UIApplication, bool> ChangeValueCustomSubRoutine = null;
        /// <summary>
        /// Decides whether the custom routine above applies. If either delegate is null, the
        /// fallback branch does nothing.
        /// </summary>
        public Func<List<Autodesk.Revit.DB.Element>, string, bool> ChangeValueCustomSubRoutineCheckAvailability = null;

        /// <summary>
        /// Read only while the menu is being built, so it must be set before InitController;
        /// setting it later adds no item.
        /// </summary>
        public bool initSortMark = false; // Сортировка марок

        protected ToolStripMenuItem menuItemInsertGravityPoints = null;
        protected ToolStripMenuItem menuItemInsertOneGravityPoint = null;
        /// <summary>
        /// Starts false, and InitalizeMenuCommands builds the two gravity-point items only when it
        /// is true at that moment.
        /// </summary>
        bool IncludeInserGravityPointMenu = false;

        /// <summary>
        /// Both classification flags are read once during menu construction; the second one matters
        /// only when the first is also true.
        /// </summary>
        public bool createClassificationMenu = false;
        public bool createClassificationMenuCuneco = false;

        /// <summary>
        /// Set in InitController from the hosting form's Modal property. Both transaction helpers
        /// do nothing when it is false.
        /// </summary>
        protected bool isModlessForm = false;

        /// <summary>
        /// The one transaction shared by StartTransactionForModeless and CommitModelessTransaction;
        /// each start replaces this reference.
        /// </summary>
        protected Transaction _transaction = null;
        #endregion


        #region Контроллер

        // Вызывается для инициализации элементов интерфейса
        public virtual void InitController(ref ElementBrowserModify2 elementBrowser)
        {
            // Every later step relies on this reference, so it is assigned first.
            _elementBrowser = elementBrowser;
            _uiApp = _elementBrowser.uiApp;
            // Reads the document through ActiveUIDocument, so a document must be open when this
            // runs.
            _document = _elementBrowser.uiApp.ActiveUIDocument.Document;

            GridContextMenu = elementBrowser.bidBrowser.GridContextMenu;

            // FindForm returns null for a control that is not on a form, so the browser must
            // already be placed on its form before this call.
            isModlessForm = !_elementBrowser.FindForm().Modal;

            // Runs after the fields above are set, because the menu builders read _elementBrowser
            // and GridContextMenu.
            InitalizeMenuCommands();

            elementBrowser.bidBrowser.cmGrid.Opening += new System.ComponentModel.CancelEventHandler(this.cmGrid_Opening);

            // The string indexer returns null when the menu has no item named
            // "menuItemChangeValue". The dereference then throws, and the empty catch leaves the
            // browser's own handler in place.
            try
            {
                // открываем форму ввода значения или вызываем функцию изменения значения CustomSubRoutine
                elementBrowser.bidBrowser.cmGrid.Items["menuItemChangeValue"].Click -= new EventHandler(elementBrowser.bidBrowser.miChangeValue_Click);
                // Removing the browser's handler first means only this controller's handler runs
                // when the item is clicked.
                elementBrowser.bidBrowser.cmGrid.Items["menuItemChangeValue"].Click += new EventHandler(this.menuItemChangeValue_Click);
            }
            catch { }
        }

        // В случае, если форма не модальная, завершаем или откатываем транзакицю
        public void CommitModelessTransaction(bool rollBack = false, bool isNoRedoRequired = false)
        {
            // For a modal form this method does nothing; isNoRedoRequired is not read.
            if (isModlessForm)
            {
                // Any exception is swallowed, including the one raised when _transaction is null
                // or was never started, so callers get no signal of failure.
                try
                {
                    if (!rollBack)
                    {
                        // Commits whatever transaction the field holds; the field keeps the
                        // reference after the commit.
                        this._transaction.Commit();
                    }
                    else
                    {
                        this._transaction.RollBack();
                    }
                }
                catch { }
            }
        }

        // В случае, если форма не модальная, запускаем транзакицю
        public void StartTransactionForModeless(string transactionName)
        {
            // Modal forms get no transaction from this method.
            if (isModlessForm)
            {
                try
                {
                    // The new object is stored before Start runs. If Start throws, for example
                    // because the document already has an open transaction, the exception is
                    // swallowed and the field holds an unstarted transaction, so the next commit
                    // fails silently too.
                    _transaction = new Transaction(this._document, transactionName);
                    _transaction.Start();
                }
                catch { }
            }
        }

        /// <summary>
        /// Tries three paths in a fixed order: a type-parameter column opens a value dialog, a
        /// material column goes to ChangeMaterial, and any other column goes to the custom routine.
        /// </summary>
        public void menuItemChangeTypeParameterValue_Click(object sender, EventArgs e)
        {
            List<Autodesk.Revit.DB.Element> selectedElements = _elementBrowser.GetSelectedElements();

            // Elements whose type cannot be resolved are dropped, so this list can be shorter than
            // the selection.
            List<Autodesk.Revit.DB.Element> elementTypes = ConvertElementsToElementTypes(selectedElements);

            // If no selected element has a type, the click does nothing, even when the custom
            // routine would apply.
            if (elementTypes.Count == 0) return;

            // Only the first selected column decides which path runs.
            if (Check4ChangeTypeParametersVisible(selectedElements, _elementBrowser.GetSelectedColumns()[0].Name))
            {
                // The dialog is seeded from the first selected cell, and nothing happens if no
                // cell is selected.
                if (_elementBrowser.bidBrowser.dataGridView.SelectedCells.Count > 0)
                {
                    FormGetValue form = new FormGetValue(Ac.Mui.Localization.GetString("menuItemChangeValue"), _elementBrowser.bidBrowser.dataGridView.SelectedCells[0]);
                    form.ShowDialog();

                    // A cancelled dialog leaves the grid and the model untouched.
                    if (form.DialogResult == DialogResult.OK)
                    {
                        string sortColumnName;
                        List<Tuple<DataRow, string>> b1;
                        // Records the sort column and the rows before any cell changes, so
                        // IfColumnSortedAfterChange can restore the sort afterwards.
                        BidBrowserModify2.IfColumnSortedBeforeChange(_elementBrowser.bidBrowser.dataGridView, out sortColumnName, out b1);
                        // While the cells are written, the regular value-changed handler is
                        // swapped for the type-parameter handler, so each assignment below goes to
                        // the latter. The swap is reversed after the loop.
                        _elementBrowser.bidBrowser.dataGridView.CellValueChanged -= new DataGridViewCellEventHandler(_elementBrowser.DataGridView_CellValueChanged);
                        _elementBrowser.bidBrowser.dataGridView.CellValueChanged += new DataGridViewCellEventHandler(_elementBrowser.DataGridView_CellValueChangedTypeParam);
                        // Every selected cell gets the same value, including cells in other
                        // columns when more than one column is selected.
                        foreach (DataGridViewCell c in _elementBrowser.bidBrowser.dataGridView.SelectedCells)
                            c.Value = form.ReturnValue;
                        // Focus leaves the grid while the type-parameter handler is still
                        // attached.
                        _elementBrowser.bidBrowser.buttonExport2Excel.Focus();
                        _elementBrowser.bidBrowser.dataGridView.CellValueChanged -= new DataGridViewCellEventHandler(_elementBrowser.DataGridView_CellValueChangedTypeParam);
                        _elementBrowser.bidBrowser.dataGridView.CellValueChanged += new DataGridViewCellEventHandler(_elementBrowser.DataGridView_CellValueChanged);
                        BidBrowserModify2.IfColumnSortedAfterChange(_elementBrowser.bidBrowser.dataGridView, sortColumnName, b1);

                        // A full refresh reloads the grid from the model after the writes.
                        _elementBrowser.RefreshDataHEAVY(false, true);
                    }
                }
            }
            else if (Check4Material(elementTypes[0]))
            {
                // Gets the first type as the reference, the first selected column and every
                // resolved type. A non-empty result message triggers a refresh, and any exception
                // during that refresh is swallowed.
                string resultMessage = ChangeMaterial(elementTypes[0], _elementBrowser.GetSelectedColumns()[0], elementTypes);
                try { if (!string.IsNullOrWhiteSpace(resultMessage)) _elementBrowser.RefreshDataHEAVY(false, false); } catch { }
            }
            else if (ChangeValueCustomSubRoutine != null && ChangeValueCustomSubRoutineCheckAvailability != null && ChangeValueCustomSubRoutineCheckAvailability(selectedElements, _elementBrowser.GetSelectedColumns()[0].Name))
                ChangeValueCustomSubRoutine(selectedElements, _elementBrowser.GetSelectedColumns()[0].Name, _elementBrowser.uiApp);
        }

        /// <summary>
        /// Maps each element to its type element in selection order and skips elements with no
        /// type. Duplicates are not removed, so two instances of one type add that type twice.
        /// </summary>
        private List<Autodesk.Revit.DB.Element> ConvertElementsToElementTypes(List<Autodesk.Revit.DB.Element> selectedElements)
        {
            List<Autodesk.Revit.DB.Element> elementTypes = new List<Autodesk.Revit.DB.Element>();

            foreach (Autodesk.Revit.DB.Element element in selectedElements)
            {
                Autodesk.Revit.DB.Element elType = BelveTra.ElementUtils.ElementInfoUtils.GetObjectTypeAsElement(element, null);
                if (elType != null)
                    elementTypes.Add(elType);
            }

            return elementTypes;
        }

        #endregion

        #region Menu Items

        /// <summary>
        /// Builds all grid menu items. The menu must already hold at least two items, because the
        /// first insert goes to index 2 and Insert throws when the index is greater than the item
        /// count.
        /// </summary>
        public virtual void InitalizeMenuCommands()
        {
            GridContextMenu = this._elementBrowser.bidBrowser.GridContextMenu;
            // Each insert uses the pre-incremented value of i, so with all optional menus off the
            // items take indices 2 (change type), 3 (replace), 4 (window), 5 (door), 6
            // (hand/flip), 7 (orientation), 8 (swing), 9 (copy host mark), 10 (areas), 11 (room
            // data), 12 (zone), 13 (framing) and 14 (wall joins).
            int i = 1;

            // Добавлено в контекстное меню - Изменить тип элемента и Заменить элемент
            menuItemChangeType = new ToolStripMenuItem();
            menuItemChangeType.Name = "menuItemChangeType";
            menuItemChangeType.Size = new System.Drawing.Size(203, 22);
            menuItemChangeType.Text = Ac.Mui.Localization.GetString("menuItemChangeType");
            menuItemChangeType.Click += new EventHandler(this.menuItemChangeType_Click);
            GridContextMenu.Items.Insert(i += 1, menuItemChangeType);

            menuItemReplaceType = new ToolStripMenuItem();
            menuItemReplaceType.Name = "menuItemReplaceType";
            menuItemReplaceType.Size = new System.Drawing.Size(203, 22);
            menuItemReplaceType.Text = Ac.Mui.Localization.GetString("menuItemReplaceElement");
            menuItemReplaceType.Click += new EventHandler(this.menuItemReplaceType_Click);
            GridContextMenu.Items.Insert(i += 1, menuItemReplaceType);

            // маркируем окна
            menuItemReplaceWindow = new ToolStripMenuItem();
            menuItemReplaceWindow.Name = "menuItemReplaceWindow";
            menuItemReplaceWindow.Size = new System.Drawing.Size(203, 22);
            menuItemReplaceWindow.Text = Ac.Mui.Localization.GetString("menuItemReplaceWindow");
            menuItemReplaceWindow.Click += new EventHandler(this.ReplaceWindowClick);
            GridContextMenu.Items.Insert(i += 1, menuItemReplaceWindow);
            // маркируем двери
            menuItemReplaceDoor = new ToolStripMenuItem();
            menuItemReplaceDoor.Name = "menuItemReplaceDoor";
            menuItemReplaceDoor.Size = new System.Drawing.Size(203, 22);
            menuItemReplaceDoor.Text = Ac.Mui.Localization.GetString("menuItemReplaceDoor");
            menuItemReplaceDoor.Click += new EventHandler(this.ReplaceDoorClick);
            GridContextMenu.Items.Insert(i += 1, menuItemReplaceDoor);

            // Добавлено в контекстное меню - Пересчитать ориентацию элемента относительно стены
            menuItemWriteHandFlipOrientation = new ToolStripMenuItem();
            menuItemWriteHandFlipOrientation.Name = "menuItemWriteHandFlipOrientation";
            menuItemWriteHandFlipOrientation.Size = new System.Drawing.Size(203, 22);
            menuItemWriteHandFlipOrientation.Text = Ac.Mui.Localization.GetString("menuItemWriteHandFlipOrientation");
            menuItemWriteHandFlipOrientation.Click += new EventHandler(this.menuItemWriteHandFlipOrientation_Click);
            GridContextMenu.Items.Insert(i += 1, menuItemWriteHandFlipOrientation);

            menuItemCalculateOrientation = new ToolStripMenuItem();
            menuItemCalculateOrientation.Name = "menuItemCalculateOrientation";
            menuItemCalculateOrientation.Size = new System.Drawing.Size(203, 22);
            menuItemCalculateOrientation.Text = Ac.Mui.Localization.GetString("menuItemCalculateOrientation");
            menuItemCalculateOrientation.Click += new EventHandler(this.menuItemCalculateOrientation_Click);
            GridContextMenu.Items.Insert(i += 1, menuItemCalculateOrientation);

            menuItemSetSwingDirection = new ToolStripMenuItem();
            menuItemSetSwingDirection.Name = "menuItemSetSwingDirection";
            menuItemSetSwingDirection.Size = new System.Drawing.Size(203, 22);
            menuItemSetSwingDirection.Text = Ac.Mui.Localization.GetString("menuItemSetSwingDirection");
            menuItemSetSwingDirection.Click += new EventHandler(this.menuItemSetSwingDirection_Click);
            GridContextMenu.Items.Insert(i += 1, menuItemSetSwingDirection);

            // The helper gets one slot from the running index and inserts its item there.
            InitalizeCopyHostElementMark(i += 1);

            menuItemCalculateAreas = new ToolStripMenuItem();
            menuItemCalculateAreas.Name = "menuItemCalculateAreas";
            menuItemCalculateAreas.Size = new System.Drawing.Size(203, 22);
            menuItemCalculateAreas.Text = Ac.Mui.Localization.GetString("menuItemCalculateAreas");
            menuItemCalculateAreas.Click += new EventHandler(this.menuItemCalculateAreas_Click);
            GridContextMenu.Items.Insert(i += 1, menuItemCalculateAreas);

            // Acts only as a parent; its two children are added before the parent itself is
            // inserted.
            menuItemShowRoomData = new ToolStripMenuItem();
            menuItemShowRoomData.Name = "menuItemShowRoomsData";
            menuItemShowRoomData.Size = new System.Drawing.Size(203, 22);
            menuItemShowRoomData.Text = Ac.Mui.Localization.GetString("menuItemShowRoomsData");

            menuItemShowRoomDataLessWall = new ToolStripMenuItem();
            menuItemShowRoomDataLessWall.Name = "menuItemShowRoomDataLessWall";
            menuItemShowRoomDataLessWall.Size = new System.Drawing.Size(203, 22);
            menuItemShowRoomDataLessWall.Text = Ac.Mui.Localization.GetString("menuItemShowRoomDataLessWall");
            menuItemShowRoomDataLessWall.Click += new EventHandler(menuItemShowRoomDataLessWall_Click);
            menuItemShowRoomData.DropDownItems.Add(menuItemShowRoomDataLessWall);

            menuItemShowRoomsDataByCeilingHeight = new ToolStripMenuItem();
            menuItemShowRoomsDataByCeilingHeight.Name = "menuItemShowRoomDataLessWall";
            menuItemShowRoomsDataByCeilingHeight.Size = new System.Drawing.Size(203, 22);
            menuItemShowRoomsDataByCeilingHeight.Text = Ac.Mui.Localization.GetString("menuItemShowRoomsDataByCeilingHeight");
            menuItemShowRoomsDataByCeilingHeight.Click += new EventHandler(menuItemShowRoomsDataByCeilingHeight_Click);
            menuItemShowRoomData.DropDownItems.Add(menuItemShowRoomsDataByCeilingHeight);

            GridContextMenu.Items.Insert(i += 1, menuItemShowRoomData);

            menuItemSetZone = new ToolStripMenuItem();
            menuItemSetZone.Name = "menuItemSetZone";
            menuItemSetZone.Size = new System.Drawing.Size(203, 22);
            menuItemSetZone.Text = Ac.Mui.Localization.GetString("menuItemSetZone");
            // The zone command is handled by the browser.
            menuItemSetZone.Click += new EventHandler(_elementBrowser.menuItemSetZone_Click);
            GridContextMenu.Items.Insert(i += 1, menuItemSetZone);

            // Each of these helpers is given one index from the counter, which then moves on by
            // one.
            InitalizeSetFramingLocationMarkMenuItem(i += 1);
            InitalizeWallJoinsMenuItem(i += 1);

            // Off by default, and turning it on shifts every later item down by two.
            if (IncludeInserGravityPointMenu)
            {
                menuItemInsertGravityPoints = new ToolStripMenuItem();
                menuItemInsertGravityPoints.Name = "menuItemInsertGravityPoints";
                menuItemInsertGravityPoints.Size = new System.Drawing.Size(203, 22);
                menuItemInsertGravityPoints.Text = Ac.Mui.Localization.GetString("menuItemInsertGravityPoints");
                menuItemInsertGravityPoints.Click += new EventHandler(menuItemInsertGravityPoint_Click);
                GridContextMenu.Items.Insert(i += 1, menuItemInsertGravityPoints);

                menuItemInsertOneGravityPoint = new ToolStripMenuItem();
                menuItemInsertOneGravityPoint.Name = "menuItemInsertOneGravityPoint";
                menuItemInsertOneGravityPoint.Size = new System.Drawing.Size(203, 22);
                menuItemInsertOneGravityPoint.Text = Ac.Mui.Localization.GetString("menuItemInsertOneGravityPoint");
                menuItemInsertOneGravityPoint.Click += new EventHandler(menuItemInsertOneGravityPoint_Click);
                GridContextMenu.Items.Insert(i += 1, menuItemInsertOneGravityPoint);
            }

            // Turning this on inserts four items, or seven with the Cuneco flag, and shifts the
            // items that follow.
            if (createClassificationMenu)
            {
                menuItemUniformatClassificationFlat = new ToolStripMenuItem();
                menuItemUniformatClassificationFlat.Name = "menuItemUniformatClassificationFlat";
                menuItemUniformatClassificationFlat.Size = new System.Drawing.Size(203, 22);
                menuItemUniformatClassificationFlat.Text = Ac.Mui.Localization.GetString("menuItemUniformatClassificationFlat");
                menuItemUniformatClassificationFlat.Click += new EventHandler(menuItemUniformatClassificationFlat_Click);
                GridContextMenu.Items.Insert(i += 1, menuItemUniformatClassificationFlat);

                menuItemUniformatClassification = new ToolStripMenuItem();
                menuItemUniformatClassification.Name = "menuItemUniformatClassification";
                menuItemUniformatClassification.Size = new System.Drawing.Size(203, 22);
                menuItemUniformatClassification.Text = Ac.Mui.Localization.GetString("menuItemUniformatClassification");
                menuItemUniformatClassification.Click += new EventHandler(menuItemUniformatClassification_Click);
                GridContextMenu.Items.Insert(i += 1, menuItemUniformatClassification);

                menuItemOmniClassClassificationFlat = new ToolStripMenuItem();
                menuItemOmniClassClassificationFlat.Name = "menuItemOmniClassClassificationFlat";
                menuItemOmniClassClassificationFlat.Size = new System.Drawing.Size(203, 22);
                menuItemOmniClassClassificationFlat.Text = Ac.Mui.Localization.GetString("menuItemOmniClassClassificationFlat");
                menuItemOmniClassClassificationFlat.Click += new EventHandler(menuItemOmniClassClassificationFlat_Click);
                GridContextMenu.Items.Insert(i += 1, menuItemOmniClassClassificationFlat);

                menuItemOmniClassClassification = new ToolStripMenuItem();
                menuItemOmniClassClassification.Name = "menuItemOmniClassClassification";
                menuItemOmniClassClassification.Size = new System.Drawing.Size(203, 22);
                menuItemOmniClassClassification.Text = Ac.Mui.Localization.GetString("menuItemOmniClassClassification");
                menuItemOmniClassClassification.Click += new EventHandler(menuItemOmniClassClassification_Click);
                GridContextMenu.Items.Insert(i += 1, menuItemOmniClassClassification);

                if (createClassificationMenuCuneco)
                {
                    menuItemCCSSpaceFunctionClassification = new ToolStripMenuItem();
                    menuItemCCSSpaceFunctionClassification.Name = "menuItemCCSSpaceFunctionClassification";
                    menuItemCCSSpaceFunctionClassification.Size = new System.Drawing.Size(203, 22);
                    menuItemCCSSpaceFunctionClassification.Text = Ac.Mui.Localization.GetString("menuItemCCSSpaceFunctionClassification");
                    menuItemCCSSpaceFunctionClassification.Click += new EventHandler(menuItemCCSSpaceFunctionClassification_Click);
                    GridContextMenu.Items.Insert(i += 1, menuItemCCSSpaceFunctionClassification);

                    menuItemCunecoCCSSpaceFunctionClassification = new ToolStripMenuItem();
                    menuItemCunecoCCSSpaceFunctionClassification.Name = "menuItemCunecoCCSSpaceFunctionClassification";
                    menuItemCunecoCCSSpaceFunctionClassification.Size = new System.Drawing.Size(203, 22);
                    menuItemCunecoCCSSpaceFunctionClassification.Text = Ac.Mui.Localization.GetString("menuItemCunecoCCSSpaceFunctionClassification");
                    menuItemCunecoCCSSpaceFunctionClassification.Click += new EventHandler(menuItemCunecoCCSSpaceFunctionClassification_Click);
                    GridContextMenu.Items.Insert(i += 1, menuItemCunecoCCSSpaceFunctionClassification);

                    menuItemCunecoUpdateCCSClassifications = new ToolStripMenuItem();
                    menuItemCunecoUpdateCCSClassifications.Name = "menuItemCunecoUpdateCCSClassifications";
                    menuItemCunecoUpdateCCSClassifications.Size = new System.Drawing.Size(203, 22);
                    menuItemCunecoUpdateCCSClassifications.Text = Ac.Mui.Localization.GetString("menuItemCunecoUpdateCCSClassifications");
                    menuItemCunecoUpdateCCSClassifications.Click += new EventHandler(menuItemCunecoUpdateCCSClassifications_Click);
                    GridContextMenu.Items.Insert(i += 1, menuItemCunecoUpdateCCSClassifications);
                }
            }

            // Меняем витраж на Window
            menuItemReplaceCurtainWallWithWindow = new ToolStripMenuItem();
            menuItemReplaceCurtainWallWithWindow.Name = "menuItemReplaceCurtainWallWithWindow";
            menuItemReplaceCurtainWallWithWindow.Size = new System.Drawing.Size(203, 22);
            menuItemReplaceCurtainWallWithWindow.Text = Ac.Mui.Localization.GetString("menuItemReplaceCurtainWallWithWindow");
            menuItemReplaceCurtainWallWithWindow.Click += new EventHandler(this.ReplaceCurtainWallClick);
            // Added regardless of the optional flags, just before the separator.
            GridContextMenu.Items.Insert(i += 1, menuItemReplaceCurtainWallWithWindow);


            // Separator
            ToolStripSeparator menuItemSeparator1 = new ToolStripSeparator();
            menuItemSeparator1.Size = new System.Drawing.Size(203, 6);
            menuItemSeparator1.Name = "menuItemSeparator";
            GridContextMenu.Items.Insert(i += 1, menuItemSeparator1);


            // When enabled, the sort-mark item sits directly after the separator.
            if (initSortMark)
            {
                // Сортировка марок
                menuItemSortMark = new ToolStripMenuItem();
                menuItemSortMark.Name = "menuItemSortMark";
                menuItemSortMark.Size = new System.Drawing.Size(203, 22);
                menuItemSortMark.Text = Ac.Mui.Localization.GetString("FormSortMark_TabPageSortMark");
                menuItemSortMark.Click += new EventHandler(menuItemSortMark_Click);
                GridContextMenu.Items.Insert(i += 1, menuItemSortMark);
            }

            // The elevation and coordinate helpers run last among the indexed items, each given
            // one slot.
            InitalizeCalculateElevationsMenuItem(i += 1);
            InitalizeCalculateCoordinatesMenuItem(i += 1);

            // Must come after InitalizeCalculateCoordinatesMenuItem, because it places the
            // copy-value item after the coordinates item.
            AddCopyValueItemAfterItem(menuItemCalculateCoordinates);
            // Places the calculate-value item after the browser's own copy-value item.
            AddCalculateValueItemAfterItem(_elementBrowser.menuItemCopyValue);

            // Runs once every item above is in place.
            AfterInitalizeMenuCommands();
        }

        /// <summary>
        /// Creates the item, inserts it at the given index and returns it. A second call would
        /// insert another item and overwrite the field.
        /// </summary>
        protected ToolStripMenuItem InitalizeCopyHostElementMark(int itemIndex)
        {
            menuItemCopyHostElementMark = new ToolStripMenuItem();
            menuItemCopyHostElementMark.Name = "menuItemCopyHostElementMark";
            menuItemCopyHostElementMark.Size = new System.Drawing.Size(203, 22);
            menuItemCopyHostElementMark.Text = Ac.Mui.Localization.GetString("menuItemCopyHostElementMark");
            menuItemCopyHostElementMark.Click += new EventHandler(this.menuItemCopyHostElementMark_Click);
            GridContextMenu.Items.Insert(itemIndex, menuItemCopyHostElementMark);

            return menuItemCopyHostElementMark;
        }

        // Новая функция классификации обновление значений из справочники
        private void menuItemCunecoUpdateCCSClassifications_Click(object sender, EventArgs e)
        {
            // Refreshes CCS data for the selected spaces without showing a dialog.
            List<Autodesk.Revit.DB.Element> selectedElements = _elementBrowser.GetSelectedElements();

            if (selectedElements != null)
            {
                // The form is created but never shown. It only loads the classification entries,
                // and InitBidBrowser is turned off first.
                var frm = new BelveTra.Revit.Extentions.UniformatClasificationReader.Forms.FormCCSSpaceFunctionClassification(_uiApp, _elementBrowser.BidLibraryLocation, UniformatClasificationReader.GlobalParameters.File_CCSSpaceFunctionClassification);
                frm.InitBidBrowser = false;
                frm.RetrieveDataFromWeb();

                // With no entries loaded, the selection is left unchanged.
                if (frm.UniformatEntries != null && frm.UniformatEntries.Count > 0)
                {
                    // The entries are converted to a DataTable so they can be searched with
                    // Select.
                    DataTable dt = frm.FormDataTableFromEntries(frm.UniformatEntries);

                    var rowsToUpdate = new List<UniformatClasificationReader.ElementDataRow>(selectedElements.Count);
                    foreach (Autodesk.Revit.DB.Element element in selectedElements)
                    {
                        // Only spatial elements are considered; other selected elements are
                        // skipped.
                        if ((element != null) && (element is SpatialElement))
                        {
                            Parameter paramCCSSpaceClassCode = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(element, UniformatClasificationReader.GlobalParameters.column_CCSSpaceClassCode);
                            // Elements whose code parameter is missing, not a string, unset or
                            // blank are skipped.
                            if ((paramCCSSpaceClassCode != null) && (paramCCSSpaceClassCode.StorageType == StorageType.String) &&
                                (paramCCSSpaceClassCode.HasValue) && (!String.IsNullOrEmpty(paramCCSSpaceClassCode.AsString().Trim())))
                            {
                                // Single quotes are doubled to escape them in DataTable filter
                                // syntax; for example, the code A'1 becomes the filter value
                                // 'A''1'.
                                string filterStr = String.Format("[{0}] = '{1}'", UniformatClasificationReader.GlobalParameters.column_CCSSpaceClassCode, paramCCSSpaceClassCode.AsString().Trim().Replace("'", "''"));
                                DataRow[] rows = dt.Select(filterStr);
                                // When several rows share the code, only the first one is used.
                                if ((rows != null) && (rows.Count() > 0))
                                {
                                    rowsToUpdate.Add(new UniformatClasificationReader.ElementDataRow(element, rows[0]));
                                }
                            }
                        }
                    }

                    // The list is never null here, so in practice this only checks that at least
                    // one element matched.
                    if ((rowsToUpdate != null) && (rowsToUpdate.Count > 0))
                    {
                        CreateSharedParametersForCCSS(rowsToUpdate);
                    }
                }
            }

        }


        /// <summary>
        /// Opens the classification dialog with FromWeb set to true.
        /// </summary>
        private void menuItemCunecoCCSSpaceFunctionClassification_Click(object sender, EventArgs e)
        {
            InvokeCCSSpaceFunctionClassification(true);
        }

        /// <summary>
        /// Opens the same dialog with FromWeb set to false.
        /// </summary>
        private void menuItemCCSSpaceFunctionClassification_Click(object sender, EventArgs e)
        {
            InvokeCCSSpaceFunctionClassification(false);
        }

        /// <summary>
        /// Shows the CCS classification dialog and applies the row the user picked.
        /// </summary>
        private void InvokeCCSSpaceFunctionClassification(bool fromWeb)
        {
            var frm = new BelveTra.Revit.Extentions.UniformatClasificationReader.Forms.FormCCSSpaceFunctionClassification(_uiApp, _elementBrowser.BidLibraryLocation,
                UniformatClasificationReader.GlobalParameters.File_CCSSpaceFunctionClassification);
            // Must be set before ShowDialog, which reads it while the dialog is open.
            frm.FromWeb = fromWeb;

            var res = frm.ShowDialog();
            // Nothing is written unless the user confirms with OK and a row is selected.
            if ((res == DialogResult.OK) && (frm.selectedRow != null))
            {
                CreateSharedParametersForCCSS(frm.selectedRow);
            }

        }



        #endregion

    }
}
