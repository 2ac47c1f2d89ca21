using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Panel = System.Windows.Forms.Panel;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.ElementUtils;
using BelveTra.ElementExtentions;
using BelveTra.ElementExtentions.StorageClasses;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    public class BidBrowserElementManagerModify2
    {
		protected BidBrowserModify2 _bidBrowser;
		protected string _objectColumnName;
		protected UIApplication _uiApp;
		protected Document _document;
		protected UIDocument _uidoc;
		protected List<Element> _selectedElements;
		protected List<Element> _hiddenElements;
		protected Form _form;
		protected CheckBox _checkBoxDynamicSectionBox;
		protected BidBrowserDynamicSectionBoxCreator _dynamicSectionBox;
		public bool _modellesForm = false;
		protected bool _dynamicSectionBoxStatus = false;
		protected int _x = 25; // default x offset for dynamic section box
		protected int _y = 25; // default y offset for dynamic section box
		protected bool _linkedFile = false; // if the selected element is linked file then disable to select, hide, unhide or isolate
		protected Panel _panel = null;
		public bool _isLoaded = false;

		public bool _deleteCompleted = true;// sometimes delete is not complete yet we change the selection
		// then we will have a warning error
		private string checkStateSavingCode = "DynamicSectionBoxChecked";
		/// <summary>
		/// Static, so the checkbox state is shared by every instance for the life of the process;
		/// the key is the component name from ConfigAppDomain, giving each component its own value.
		/// </summary>
		private static Dictionary<string, bool> _dynCheckboxpersistance;
		public CheckBox CheckBoxDynamicSectionBox
		{
			get
			{
				return _checkBoxDynamicSectionBox;
			}
		}
		public Panel PanelForDynamicSectionBox
		{
			get
			{
				return _panel ;
			}
			set
			{
				_panel = value;
			}
		}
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
		/// Check if the value of dynamic section box ccheckbox is checked durring revit session
		/// </summary>
		public void GetDynamicSectionBoxSessionValue()
		{
			try
			{
				bool storedValue = false;
				string revitComponent = ConfigAppDomain.GetComponentName();// get the actual project/assemble
				if (DynCheckboxpersistance.ContainsKey(revitComponent))// if exists in dictionnary
				{
					storedValue = DynCheckboxpersistance[revitComponent];// gey the value stored
				}
				// Only a stored true is applied; a stored false leaves the checkbox as it is, so
				// it is never unchecked here.
				if (storedValue)// if value is true then check the dynamic section box checkbox
				{
					CheckBoxDynamicSectionBox.Checked = storedValue;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// check if the dynamic section box checkbox checked value is available in storage dictionnary
		/// not visiable: this way it will work with other programs
		/// </summary>
        public bool IsDynamicSectionBoxSessionValueAvailable()
		{
			try
			{
				string revitComponent = ConfigAppDomain.GetComponentName();// get the actual project/assemble
				if (DynCheckboxpersistance.ContainsKey(revitComponent))// if exists in dictionnary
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
		/// Stocke la valeur de checkbox dynamic section box checkbox dans le dictionnaire associÃ© Ã  l'assemblÃ©e actif
		/// </summary>
		public void SetDynamicSectionBoxSessionValue()
		{
			try
			{
				string revitComponent = ConfigAppDomain.GetComponentName();// get the actual project/assemble
                // Adds the key the first time and overwrites it after that, so each component has
                // a single entry.
                if (DynCheckboxpersistance.ContainsKey(revitComponent))// if exists in dictionnary
				{
					DynCheckboxpersistance[revitComponent] = CheckBoxDynamicSectionBox.Checked;// get the value stored
				}
				else
				{
					DynCheckboxpersistance.Add(revitComponent, CheckBoxDynamicSectionBox.Checked);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Used in Manage levels and sheets
		/// <param name="formBidBrowser">Form of type BidBrowser</param>
		/// <pdaram name="objectColumnName">Column name with element as object</pdaram>
		/// <pdaram name="uiApp">UIApplication</pdaram>
		/// </summary>
		public BidBrowserElementManagerModify2(BidBrowserModify2 formBidBrowser, string elementObjectColumnName, UIApplication uiApp)
		{
			_objectColumnName = elementObjectColumnName;
			_uiApp = uiApp;
			_bidBrowser = formBidBrowser;

			_document = _uiApp.ActiveUIDocument.Document;
			_uidoc = new UIDocument(_document);
			_hiddenElements = new List<Element>();
			_form = _bidBrowser.Parent.FindForm();
		}

        protected void Init(BidBrowserModify2 formBidBrowser, string elementObjectColumnName, UIApplication uiApp)
        {
            _objectColumnName = elementObjectColumnName;
            _uiApp = uiApp;
            _bidBrowser = formBidBrowser;

            _document = _uiApp.ActiveUIDocument.Document;
            _uidoc = new UIDocument(_document);
            _hiddenElements = new List<Element>();
            _form = _bidBrowser.Parent.FindForm();
        }

        /// <summary>
        /// Used in Catalog
        /// <param name="formBidBrowser">Form of type BidBrowser</param>
        /// <pdaram name="objectColumnName">Column name with element as object</pdaram>
        /// <pdaram name="uiApp">UIApplication</pdaram>
        /// </summary>
        public BidBrowserElementManagerModify2(BidBrowserModify2 formBidBrowser, string elementObjectColumnName, UIApplication uiApp, int dynamicSectionBoxX, int dynamicSectionBoxY)
		{
			_objectColumnName = elementObjectColumnName;
			_uiApp = uiApp;
			_bidBrowser = formBidBrowser;

			_document = _uiApp.ActiveUIDocument.Document;
			_uidoc = new UIDocument(_document);
			_hiddenElements = new List<Element>();
			_form = _bidBrowser.Parent.FindForm();
			_x = dynamicSectionBoxX;
			_y = dynamicSectionBoxY;
		}

        /// <summary>
        /// Used in Search for text
        /// <param name="formBidBrowser">Form of type BidBrowser</param>
        /// <pdaram name="objectColumnName">Column name with element as object</pdaram>
        /// <pdaram name="uiApp">UIApplication</pdaram>
        /// <pdaram name="panel">Container Panel</pdaram>
        /// </summary>
        public BidBrowserElementManagerModify2(BidBrowserModify2 formBidBrowser, string elementObjectColumnName, UIApplication uiApp, Panel panel)
		{
			_objectColumnName = elementObjectColumnName;
			_uiApp = uiApp;
			_bidBrowser = formBidBrowser;

			_document = _uiApp.ActiveUIDocument.Document;
			_uidoc = new UIDocument(_document);
			_hiddenElements = new List<Element>();
			_form = _bidBrowser.Parent.FindForm();
			_panel = panel;
		}

        /// <summary>
        /// Used in Manage Access History and UpdateElementsPosition
        /// <param name="form">Calling form</param>
        /// <param name="formBidBrowser">Form of type BidBrowser</param>
        /// <pdaram name="objectColumnName">Column name with element as object</pdaram>
        /// <pdaram name="uiApp">UIApplication</pdaram>
        /// <pdaram name="panel">Container Panel</pdaram>
        /// </summary>
        public BidBrowserElementManagerModify2(Form form, BidBrowserModify2 formBidBrowser, string elementObjectColumnName, UIApplication uiApp, Panel panel)
        {
            _objectColumnName = elementObjectColumnName;
            _uiApp = uiApp;
            _bidBrowser = formBidBrowser;

            _document = _uiApp.ActiveUIDocument.Document;
            _uidoc = new UIDocument(_document);
            _hiddenElements = new List<Element>();
            _form = form;
            _panel = panel;
        }

        protected void Init(BidBrowserModify2 formBidBrowser, string elementObjectColumnName, UIApplication uiApp, int dynamicSectionBoxX, int dynamicSectionBoxY)
        {
            _objectColumnName = elementObjectColumnName;
            _uiApp = uiApp;
            _bidBrowser = formBidBrowser;

            _document = _uiApp.ActiveUIDocument.Document;
            _uidoc = new UIDocument(_document);
            _hiddenElements = new List<Element>();
            _form = _bidBrowser.Parent.FindForm();
            _x = dynamicSectionBoxX;
            _y = dynamicSectionBoxY;
        }

        /// <summary>
        /// Used in Locations
        /// </summary>
        public virtual void GenerateElementSelectionFunction()
		{
			_checkBoxDynamicSectionBox = new CheckBox();
			_checkBoxDynamicSectionBox.Name = "checkBoxDynamicSectionBox";
            _checkBoxDynamicSectionBox.Text = Ac.Mui.Localization.GetString("checkBoxDynamicSectionBox");
			_checkBoxDynamicSectionBox.AutoSize = true;
			// With a container panel, the panel's layout places the checkbox; otherwise it is put
			// on the form at the _x, _y offset, 25 by 25 by default.
			if (_panel != null)
			{
				_panel.Controls.Add(_checkBoxDynamicSectionBox);
			}
			else
			{
				_checkBoxDynamicSectionBox.Location = new System.Drawing.Point(_x, _y);
				_form.Controls.Add(_checkBoxDynamicSectionBox);
			}
			_checkBoxDynamicSectionBox.BringToFront();
			_checkBoxDynamicSectionBox.CheckedChanged += new System.EventHandler(checkBoxDynamicSectionBox_CheckedChanged);

			ToolStripSeparator separator = new ToolStripSeparator();
			separator.Size = new System.Drawing.Size(203, 6);
			separator.Name = "miSeparator";
			_bidBrowser.GridContextMenu.Items.Add(separator);

			ToolStripMenuItem menuItemRefreshView = new ToolStripMenuItem();
			menuItemRefreshView.Name = "menuItemRefreshView";
			menuItemRefreshView.Tag = "menuItemRefreshView";
			menuItemRefreshView.Size = new System.Drawing.Size(203, 22);
            menuItemRefreshView.Text = Ac.Mui.Localization.GetString("menuItemRefreshView");
			_bidBrowser.GridContextMenu.Items.Add(menuItemRefreshView);
			menuItemRefreshView.Click += new System.EventHandler(miRefreshView_Click);

			ToolStripMenuItem menuItemShowElementById = new ToolStripMenuItem();
			menuItemShowElementById.Name = "menuItemShowElementById";
			menuItemShowElementById.Tag = "menuItemShowElementById";
			menuItemShowElementById.Size = new System.Drawing.Size(203, 22);
            menuItemShowElementById.Text = Ac.Mui.Localization.GetString("menuItemShowElementById");
			_bidBrowser.GridContextMenu.Items.Add(menuItemShowElementById);
			menuItemShowElementById.Click += new System.EventHandler(miShowElementById_Click);

			ToolStripMenuItem menuItemIsolateSelectedElementsInActiveView = new ToolStripMenuItem();
			menuItemIsolateSelectedElementsInActiveView.Name = "menuItemIsolateSelectedElementsInActiveView";
			menuItemIsolateSelectedElementsInActiveView.Tag = "menuItemIsolateSelectedElementsInActiveView";
			menuItemIsolateSelectedElementsInActiveView.Size = new System.Drawing.Size(203, 22);
            menuItemIsolateSelectedElementsInActiveView.Text = Ac.Mui.Localization.GetString("menuItemIsolateSelectedElementsInActiveView");
			_bidBrowser.GridContextMenu.Items.Add(menuItemIsolateSelectedElementsInActiveView);
			menuItemIsolateSelectedElementsInActiveView.Click += new System.EventHandler(miIsolateSelectedElementsInActiveView_Click);

			ToolStripMenuItem menuItemUnhideHiddenElements = new ToolStripMenuItem();
			menuItemUnhideHiddenElements.Name = "menuItemUnhideHiddenElements";
			menuItemUnhideHiddenElements.Tag = "menuItemUnhideHiddenElements";
			menuItemUnhideHiddenElements.Size = new System.Drawing.Size(203, 22);
            menuItemUnhideHiddenElements.Text = Ac.Mui.Localization.GetString("menuItemUnhideHiddenElements");
            _bidBrowser.GridContextMenu.Items.Add(menuItemUnhideHiddenElements);
			menuItemUnhideHiddenElements.Click += new System.EventHandler(miUnhideHiddenElements_Click);

			// Every call adds new menu items and subscribes the handlers again, so this is meant
			// to run once per instance.
			_bidBrowser.dataGridView.SelectionChanged += new EventHandler(dataGridView_SelectionChanged);

			// manage Select columns
			
			_bidBrowser.BeforeSelectColumns += new EventHandler(_bidBrowser_BeforeSelectColumns);
			_bidBrowser.AfterSelectColumns += new EventHandler(_bidBrowser_AfterSelectColumns);
			_bidBrowser.TreeAfterSelect += new EventHandler(_bidBrowser_TreeAfterSelect);
			try
			{
				// Modality is noted here so that the close handler also saves the checkbox value
				// for modeless forms.
				if (_form != null && !_form.Modal)
				{
					_modellesForm = true;
				}
			}
			catch
			{
			}
            // Throws if no form was found, because _form is used here without a null check.
            _form.FormClosed += new System.Windows.Forms.FormClosedEventHandler(_form_FormClosed);
			_isLoaded = true;
			// Applying the session value after _isLoaded is set can raise CheckedChanged, which
			// creates the section box at once.
			GetDynamicSectionBoxSessionValue();
		}
		public void _bidBrowser_AfterSelectColumns(object sender, EventArgs e)
		{
			try
			{
				_isLoaded = true;
				SelectElementsInProject();
			}
			catch
			{
			}
		}
		/// <summary>
		/// Row selection is suspended while columns are rebuilt; AfterSelectColumns turns it back
		/// on and selects again.
		/// </summary>
		private void _bidBrowser_BeforeSelectColumns(object sender, EventArgs e)
		{
			_isLoaded = false;
		}


		private void dataGridView_SelectionChanged(object sender, System.EventArgs e)
		{
			try
			{
				SelectElementsInProject();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Select the elements in Revit depending on the actual datagrid view selection
		/// if refresh then refresh the active view
		/// </summary>
		public void SelectElementsInProject(bool refresh = false)
		{
			try
			{
				// Nothing reaches the model until loading is finished, so grid selection changes
				// during setup are ignored.
				if (_isLoaded)
				{
					if (_linkedFile)
					{
						DisableMenuItems();
					}
					else
					{
						EnableMenuItems();
					}
					RetrieveSelectedRows();

					if (refresh)
					{
						try
						{
							if (_uidoc != null)
							{
								_uidoc.RefreshActiveView();
							}
						}
						catch
						{
						}
					}
				}
			}
			catch
			{
			}
		}

        /// <summary>
        /// Select or unselect elements in Revit environment depending of boolean arrgument EnableMenu
        /// </summary>
        /// <param name="elements">Element list</param>
        /// <param name="enableMenu">Active or desactivate context menu</param>
		public virtual void ManageSelectedElements(List<Element> elements, bool enableMenu)// called in association with funtion by the parent
		{
			// Each element is appended and the whole list so far is reselected on every pass, so
			// one failing element does not stop the ones already added.
			_selectedElements = new List<Element>();
			try
			{
				SelectionUtils.ClearSelection(_uidoc);

				// The flag is read inverted: false enables the menu items and true disables them.
				if (!enableMenu)
				{
					EnableMenuItems();
				}
				else
				{
					DisableMenuItems();
				}


				// Select the elements
				if (elements != null)
				{
					if (elements.Count > 0)
					{
						foreach (Element el in elements)
						{
							try
							{
								ElementId id = el.Id;
								_selectedElements.Add(el);
								SelectionUtils.SelectElementsInDocument(_uidoc, _selectedElements, false);
							}
							catch
							{
							}
						}
					}
				}
			}
			catch
			{
			}
        }

		/// <summary>
		/// Retrieve the generic's elements selected in the datagridview
        /// Disable the menu if find other object than Revit element or Revit elements are linked
		/// </summary>
		public virtual void RetrieveSelectedRows()
		{
			_selectedElements = new List<Element>();
			try
			{
				// While a delete is still in progress, the selection is left untouched, because
				// changing it at that moment raises a warning.
				if (_deleteCompleted)
				{
					_selectedElements = new List<Element>();
					SelectionUtils.ClearSelection(_uidoc);

					// get all selected rows
					var selectedRows = _bidBrowser.dataGridView.SelectedCells.OfType<DataGridViewCell>().Select(cell => cell.OwningRow).Distinct();
					EnableMenuItems();
					bool disableMenu = false;
					foreach (DataGridViewRow row in selectedRows)
					{
						if (row.DataGridView.Columns.Contains(_objectColumnName))
						{
							// A grid element is added only when it belongs to the host document; a
							// linked element turns the menu off instead.
							if (row.Cells[_objectColumnName].Value is Element)
							{
								Autodesk.Revit.DB.Element cell0 = row.Cells[_objectColumnName].Value as Autodesk.Revit.DB.Element;
								if (!BelveTra.ElementUtils.DocumentUtils.IsElementLinked(cell0, _uidoc))
								{
									_selectedElements.Add(cell0);
								}
								else
								{
									disableMenu = true;
								}
							}
							// One object in the column is not a Revit element
							if (row.Cells[_objectColumnName].Value is ElementInfoCS)
							{
								var cell1 = (ElementInfoCS)row.Cells[_objectColumnName].Value;
								// A read-only entry, or one with no element, turns the menu off
								// instead of being selected.
								if (!cell1.ReadOnly)
								{
									Element cell = cell1.Element;
									if (cell != null)
									{
										_selectedElements.Add(cell1.Element);
									}
									else
									{
										disableMenu = true;
									}
								}
								else
								{
									disableMenu = true;
								}
							}
						}
						// One object in the column is not a Revit element
						if (disableMenu)
						{
							DisableMenuItems();// lock the menu
						}
					}
					List<Element> elementsInRevit = new List<Element>();
					foreach (Element elem in _selectedElements)
					{
						if (elem == null)
						{
							DisableMenuItems();
							break;
						}
						else if (_linkedFile)
						{
							DisableMenuItems();
							break;
						}

						if (elem != null && !_linkedFile)
						{
							bool exist = true;
							// Reading Id on an element that no longer exists can throw; such
							// elements are dropped instead of being passed to the selection.
							try
							{
								ElementId id = elem.Id;
							}
							catch
							{
								exist = false;
							}
							if (exist)
							{
								elementsInRevit.Add(elem);
							}
						}
					}
					try
					{
						if (elementsInRevit != null)
						{
							if (elementsInRevit.Count > 0)
							{
								SelectionUtils.SelectElementsInDocument(_uidoc, elementsInRevit, false);
								elementsInRevit = null;
								try
								{
									_uidoc.RefreshActiveView();
								}
								catch
								{
								}
							}
						}
					}
					catch
					{
					}
				}
			}
			catch
			{
			}
		}

        /// <summary>
        /// Called by event CheckedChanged of dynamic section box checbox
        /// </summary>
        public virtual void checkBoxDynamicSectionBox_CheckedChanged(object sender, EventArgs e)
		{
			CreateDynamicSectionBox();
		}

        /// <summary>
        /// Called by this.checkBoxDynamicSectionBox_CheckedChanged and situation where we need to create a dynamic section box
        /// </summary>
		public virtual void CreateDynamicSectionBox()
		{
			try
			{
				if (_checkBoxDynamicSectionBox != null)
				{
					if (_checkBoxDynamicSectionBox.Checked)
					{
						_dynamicSectionBox = new BidBrowserDynamicSectionBoxCreator(_uidoc);
						// The checkbox is unchecked when the box cannot be created, which
						// re-enters this method through CheckedChanged and takes the reset branch;
						// the status is still set to true afterwards.
						if (_dynamicSectionBox.cantCreate)
						{
							_checkBoxDynamicSectionBox.Checked = false;
						}
						_dynamicSectionBoxStatus = true;
						// lock in case of not levels revit project (dans le projet en perspective)
						try
						{
							// A tree with no nodes unchecks the box again, in the same way,
							// through the reset branch.
							if (_bidBrowser != null && _bidBrowser.TreeView != null && _bidBrowser.TreeView.Nodes != null && _bidBrowser.TreeView.Nodes.Count == 0)
							{
								_checkBoxDynamicSectionBox.Checked = false;
							}
						}
						catch
						{
						}
					}
					else
					{
						// Unchecking assumes a creator exists; if none was made, the exception is
						// swallowed and the status stays unchanged.
						_dynamicSectionBox.ResetSectionBox();
						_uidoc.RefreshActiveView();
						_dynamicSectionBoxStatus = false;
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Called by _bidBrowser.TreeAfterSelect in function AfterSelect
		/// </summary>
		public virtual void _bidBrowser_TreeAfterSelect(object sender, EventArgs e)
		{
			try
			{
				// With the box active, the section box follows the grid rows after a tree
				// selection; otherwise any earlier box is reset so the view is not left cropped.
				if (_dynamicSectionBoxStatus)
				{
					_dynamicSectionBox.BoxLevelsWithSelectedElements(_bidBrowser.dataGridView, _objectColumnName, _document);
				}
				else
				{
					if (_dynamicSectionBox != null)
					{
						_dynamicSectionBox.ResetSectionBox();
						_uidoc.RefreshActiveView();
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Called by _bidBrowser.ElementAfterSelect in function AfterSelect
		/// </summary>
		public virtual void _bidBrowser_ElementAfterSelect(List<Element> elements)
		{
			try
			{
				if (_dynamicSectionBoxStatus)
				{
					if (_deleteCompleted)
					{
						// get only element really in the project
						try
						{
							// Linked elements are removed from the caller's list itself, so the
							// caller sees that change too.
							elements.RemoveAll(x => BelveTra.ElementUtils.DocumentUtils.IsElementLinked(x, _uidoc));
						}
						catch
						{
						}
						_dynamicSectionBox.BoxLevelsWithSelectedElement222(elements, _document);
					}
				}
				else
				{
					if (_dynamicSectionBox != null)
					{
						_dynamicSectionBox.ResetSectionBox();
						_uidoc.RefreshActiveView();
					}
				}
			}
			catch
			{
			}
		}

        /// <summary>
        /// Reset the dynamic section box
        /// </summary>
		public void ResetDynamicSectionBox()
		{
			try
			{
				if (_dynamicSectionBox != null)
				{
					_dynamicSectionBox.ResetSectionBox();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Called by _bidBrowser.ElementAfterSelect in function AfterSelect for link file
		/// </summary>
		public virtual void _bidBrowser_ElementAfterSelectCutOpeningLinked(Element linkedElement, Element host, XYZ point, Level level = null)
		{

		}

		private void miUnhideHiddenElements_Click(object sender, EventArgs e)
		{
			UnhideHiddenElemens();
		}

		/// <summary>
		/// Unhide all hidden items in the active draw
		/// </summary>
		public void UnhideHiddenElemens()
		{
			try
			{
				if (_hiddenElements.Count > 0)
				{
					UnhideHiddenElements(_hiddenElements);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Form closing event
		/// </summary>
		public virtual void _form_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			bool close = true;

			try
			{
				// The checkbox state is stored only when the dialog was accepted or the form is
				// modeless, so cancelling a modal dialog does not change the remembered value.
				if ((sender as Form).DialogResult == DialogResult.OK || _modellesForm)
				{
					try
					{
						SetDynamicSectionBoxSessionValue();
					}
					catch
					{
					}
				}
			}
			catch
			{
			}

			try
			{
				if (close)
				{
					// Closing always restores hidden elements and resets the section box, so the
					// view is not left isolated or cropped after the form is gone.
					UnhideHiddenElements(_hiddenElements);
					if (_dynamicSectionBox != null)
					{
						_dynamicSectionBox.ResetSectionBox();
						_uidoc.RefreshActiveView();
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Called by menuItemIsolateSelectedElementsInActiveView clicked
		/// </summary>
		public virtual void miIsolateSelectedElementsInActiveView_Click(object sender, EventArgs e)
		{
			IsoleteSelectedElementsInDataGrid();
		}

		/// <summary>
		/// call than miIsolateSelectedElementsInActiveView_Click(object sender, EventArgs e)
		/// </summary>
		public void IsoleteSelectedElementsInDataGrid()
		{
			try
			{
				if (_selectedElements != null)
				{
					_selectedElements.Clear();
				}
				RetrieveSelectedRows();
				List<Element> elementsListDatagrid = new List<Element>();
				foreach (Element elem in _selectedElements)
				{
					if (elem != null && !_linkedFile)
					{
						elementsListDatagrid.Add(elem);
					}
				}

				if (elementsListDatagrid != null)
				{
					if (elementsListDatagrid.Count > 0)
					{
						InitIsolateElements(elementsListDatagrid);
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// called by miIsolateSelectedElementsInActiveView_Click
		/// </summary>
		public virtual void InitIsolateElements(List<Element> elementsToIsolate)
		{
			try
			{
				Autodesk.Revit.DB.View activeView = _document.ActiveView;
				IsolateElements(elementsToIsolate, activeView);
			}
			catch
			{
			}
		}

        /// <summary>
        /// Isolate elements in current view
        /// </summary>
        /// <param name="elementsToIsolate">Element list</param>
        /// <param name="view">Current view</param>
		public virtual void IsolateElements(List<Element> elementsToIsolate, Autodesk.Revit.DB.View view)
		{
			SubTransaction st = null;
            try
			{
				// first unhide all items
				if (_hiddenElements.Count > 0)
				{
					UnhideHiddenElements(_hiddenElements);
				}

				// then begin hidding all elements
				st = new SubTransaction(_document);
				if (st.Start() == TransactionStatus.Started)
				{
					// Only non-type elements visible to this view are collected, and those that
					// are not isolated and can be hidden are hidden.
					var allElements = new FilteredElementCollector(view.Document, view.Id);
					var allElems = allElements.WhereElementIsNotElementType().ToElements();
					foreach (Element elem in allElems)
					{
						// Elements already hidden before isolating are skipped, so closing the
						// form or unhiding never reveals something the user had hidden on purpose.
						if (!elementsToIsolate.Exists(t => t.Id == elem.Id) && elem.CanBeHidden(view) && !elem.IsHidden(view))
						{
							_hiddenElements.Add(elem);
						}
					}
					try
					{
						ViewUtils.HideElements(view, _hiddenElements);
					}
					catch (Exception ex)
					{
						MessageBox.Show("ERROR: "+ ex.Message);
					}
					// After hiding, only elements that actually ended up hidden stay tracked, so a
					// later unhide touches just what this class hid; the isolate list is trimmed
					// the same way.
					_hiddenElements.RemoveAll(x => x != null && !x.IsHidden(view));
					elementsToIsolate.RemoveAll(x => x != null && !x.IsHidden(view));
				}
				// Commit runs even when Start did not return Started; the catch then checks the
				// status before rolling back.
				st.Commit();
				_document.Regenerate();
				_uidoc.RefreshActiveView();
			}
			catch
			{
				// if error we rollback the transaction
				if (st.GetStatus() == TransactionStatus.Started)
				{
					st.RollBack();
				}
			}
		}

		/// <summary>
		/// Called from menu item menuItemShowElementById in the grid
		/// </summary>
		public virtual void miShowElementById_Click(object sender, EventArgs e)
		{
			ShowElement();
		}

		/// <summary>
		/// called from this.miShowElementById in the gridview
		/// </summary>
		public virtual void ShowElement()
		{
			try
			{
				RetrieveSelectedRows();
				ElementSet es = new ElementSet();
				foreach (Element elem in _selectedElements)
				{
					if (elem != null && !_linkedFile)
					{
						es.Insert(elem);
					}
				}
				_uiApp.ActiveUIDocument.ShowElements(es);// Shows all elements in data grid elementset
			}
			catch
			{
			}
		}

		private void miRefreshView_Click(object sender, EventArgs e)
		{
			try
			{
				_uidoc.RefreshActiveView();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Unhide all hidden elements in the active view 
		/// </summary>
		public virtual void UnhideHiddenElements(List<Element> elements)// in a subtransaction
		{
			SubTransaction st = null;
			try
			{
				// An empty list opens no subtransaction, so st stays null on that path.
				if (elements.Count > 0)
				{
					st = new SubTransaction(_document);
					if (st.Start() == TransactionStatus.Started)
					{
						foreach (Element elem in elements)
						{
							if (elem != null)
							{
								if (elem.IsHidden(_document.ActiveView))
								{
									ViewUtils.UnHideElement(_document.ActiveView, elem);
								}
							}
						}
						// The list is cleared inside the subtransaction before commit, so a second
						// unhide call finds it empty and does nothing.
						elements.Clear();
						st.Commit();
						_document.Regenerate();
						_uidoc.RefreshActiveView();
					}
				}
			}
			catch
			{
				// if error we rollback the transaction
				if (st.GetStatus() == TransactionStatus.Started)
				{
					st.RollBack();
				}
			}
		}

		public void DisableMenuItems()
		{
			// The indexer takes the item names given in GenerateElementSelectionFunction, so
			// calling this before that method throws.
			_bidBrowser.GridContextMenu.Items["menuItemRefreshView"].Enabled = false;
			_bidBrowser.GridContextMenu.Items["menuItemShowElementById"].Enabled = false;
			_bidBrowser.GridContextMenu.Items["menuItemIsolateSelectedElementsInActiveView"].Enabled = false;
			_bidBrowser.GridContextMenu.Items["menuItemUnhideHiddenElements"].Enabled = false;
		}
		public void LinkedFile(bool yes)
		{
			if (yes)
			{
				_linkedFile = true;
			}
			else
			{
				_linkedFile = false;
			}
		}

		public void EnableMenuItems()
		{
			_bidBrowser.GridContextMenu.Items["menuItemRefreshView"].Enabled = true;
			_bidBrowser.GridContextMenu.Items["menuItemShowElementById"].Enabled = true;
			_bidBrowser.GridContextMenu.Items["menuItemIsolateSelectedElementsInActiveView"].Enabled = true;
			_bidBrowser.GridContextMenu.Items["menuItemUnhideHiddenElements"].Enabled = true;
		}

		/// <summary>
		/// To load  the datagridview lines in the project selection
		/// </summary>
		public void GenerateMenuDl()
		{
			_isLoaded = true;
		}
	}


    #region class Modify2State
    /// <summary>
    /// Class used to store and get the state of the dataGridView
    /// </summary>
    public class Modify2State
    {
        //selectedElementsFromCurrentGridView Contains the elements selected BEFORE closing/reopening the form
        public HashSet<ElementInfoCS> selectedElementsFromCurrentGridView;
        public DataGridViewState dgState;
        public List<KeyValue> RowFilter;
        public List<string> Sort;
        public List<KeyValue> RowFilterGrid;
        public Modify2State()
        {

        }
    }
	#endregion
}
