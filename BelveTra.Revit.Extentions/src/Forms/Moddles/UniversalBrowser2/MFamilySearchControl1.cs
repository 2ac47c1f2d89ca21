/*
 * A WinForms filter panel that turns a chosen search type, condition and text into an
 * MSearchRequestManager. It runs MSearchManager over a set of element ids and hands the matching
 * ids to a delegate supplied by the caller. Before any search, the host must supply the UI
 * application, document, id set and callback through the Set methods. It must also fill both combo
 * boxes with the two InitializeDefault methods, because the click handler reads their selected
 * items. The FilterAssemblys flag switches the searched set from the supplied family ids to ids
 * that GetAssembliesForReplace gathers from the active document.
 */
#pragma warning disable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Utilities;
using BelveTra.ElementUtils;
using Ac.Mui;


namespace BelveTra.Revit.Extentions.Forms.Moddles.UniversalBrowser2
{
    public class MFamilySearchControl1 : UserControl
    {
        /// <summary>
        /// When true, both search paths ignore the supplied family id set and instead search the
        /// ids that GetAssembliesForReplace collects.
        /// </summary>
        public bool FilterAssemblys
        {
            get
            {
                return _filterAssemblys;
            }
            set
            {
                _filterAssemblys = value;
            }
        }

        private bool _filterAssemblys = false;
        private HashSet<string> _searchTypes;
        private HashSet<string> _searchCondition;
        /// <summary>
        /// Ids searched when FilterAssemblys is false; this set is also handed back unchanged for a
        /// blank search text, and FormatFamilyNameList resolves it to names.
        /// </summary>
        private HashSet<ElementId> _familyIdHash;
        /// <summary>
        /// Called through DynamicInvoke with three arguments: the result id set, the request and a
        /// bool. The delegate's parameters must accept those types in that order or the call
        /// throws, and it must be set through SetSearchCallback before any search runs.
        /// </summary>
        private Delegate _returnCallback;
        public HashSet<string> SearchCondition
        {
            get
            {
                return _searchCondition;
            }
            set
            {
                _searchCondition = value;
            }
        }
        public HashSet<string> SearchTypes
        {
            get
            {
                return _searchTypes;
            }
            set
            {
                _searchTypes = value;
            }
        }

        private ElementId _assemblyCategoryId;
        private UIApplication _uiApp;
        private Autodesk.Revit.DB.Document _document;

        /// <summary>
        /// The controls are built first so that Localization.SetControlsText has controls to
        /// relabel; relabelling is skipped in the designer.
        /// </summary>
        public MFamilySearchControl1()
        {
            InitializeComponent();

            if (!DesignMode)
            {
                Localization.SetControlsText(this);
            }
        }

        /// <summary>
        /// Rebuilds the search type list: two localized family name entries, then Revit's own
        /// labels for twelve built-in type parameters, each with _prefix in front. For example, one
        /// entry is _prefix followed by the ALL_MODEL_MODEL label. Because this is a HashSet, a
        /// label identical to one already added is dropped.
        /// </summary>
        public void InitializeDefaultSearchTypes()
        {
            _searchTypes = new HashSet<string>();
#pragma warning restore
            _searchTypes.Add(Localization.GetString("comboBoxItemSearchControlSearchFamilyName"));
            _searchTypes.Add(Localization.GetString("comboBoxItemSearchControlSearchFamilyTypeName"));
            _searchTypes.Add(_prefix + LabelUtils.GetLabelFor(BuiltInParameter.ALL_MODEL_MODEL));
            _searchTypes.Add(_prefix + LabelUtils.GetLabelFor(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS));
            _searchTypes.Add(_prefix + LabelUtils.GetLabelFor(BuiltInParameter.ALL_MODEL_TYPE_MARK));
            _searchTypes.Add(_prefix + LabelUtils.GetLabelFor(BuiltInParameter.ALL_MODEL_DESCRIPTION));
            _searchTypes.Add(_prefix + LabelUtils.GetLabelFor(BuiltInParameter.ALL_MODEL_URL));
            _searchTypes.Add(_prefix + LabelUtils.GetLabelFor(BuiltInParameter.ALL_MODEL_MANUFACTURER));                        
            _searchTypes.Add(_prefix + LabelUtils.GetLabelFor(BuiltInParameter.KEYNOTE_PARAM));
            _searchTypes.Add(_prefix + LabelUtils.GetLabelFor(BuiltInParameter.UNIFORMAT_CODE));
            _searchTypes.Add(_prefix + LabelUtils.GetLabelFor(BuiltInParameter.DOOR_FIRE_RATING));
            _searchTypes.Add(_prefix + LabelUtils.GetLabelFor(BuiltInParameter.ALL_MODEL_COST));
            _searchTypes.Add(_prefix + LabelUtils.GetLabelFor(BuiltInParameter.OMNICLASS_CODE));
            _searchTypes.Add(_prefix + LabelUtils.GetLabelFor(BuiltInParameter.OMNICLASS_DESCRIPTION));

            // ToList gives the combo box its own list, so later changes to _searchTypes do not
            // reach what is displayed; the family name entry is then preselected.
            comboBoxSearchType.DataSource = _searchTypes.ToList();
            comboBoxSearchType.SelectedItem = Localization.GetString("comboBoxItemSearchControlSearchFamilyName");
        }
        public void SetuiApp(UIApplication cd)
        {
            _uiApp = cd;
        }
        public void SetDocument(Autodesk.Revit.DB.Document doc)
        {
            _document = doc;
        }
        public void SetFamilyIdHash(HashSet<ElementId> fh)
        {
            _familyIdHash = fh;
        }
        public void SetAssemblyCategoryId(ElementId categoryId)
        {
            _assemblyCategoryId = categoryId;
        }
        /// <summary>
        /// Builds the eight localized match conditions, binds a list copy of them to
        /// comboBoxFilterTerm and preselects the contains condition.
        /// </summary>
        public void InitializeDefaultSearchCondition()
        {
            _searchCondition = new HashSet<string>
            {
                {Localization.GetString("comboBoxItemSearchEquals") },
                {Localization.GetString("comboBoxItemSearchDoesNotEqual") },
                {Localization.GetString("comboBoxItemSearchContains") },
                {Localization.GetString("comboBoxItemSearchDoesNotContain") },
                {Localization.GetString("comboBoxItemSearchBeginsWith") },
                {Localization.GetString("comboBoxItemSearchDoesNotBeginWith") },
                {Localization.GetString("comboBoxItemSearchEndsWith") },
                {Localization.GetString("comboBoxItemSearchDoesNotEndWith") }
            };

            comboBoxFilterTerm.DataSource = _searchCondition.ToList();
            comboBoxFilterTerm.SelectedItem = Localization.GetString("comboBoxItemSearchContains");
        }

        /// <summary>
        /// Reads the three controls into a new request. Both combo boxes need a selected item,
        /// which the two InitializeDefault methods provide; otherwise ToString is called on null.
        /// </summary>
        private void buttonSearch_Click(object sender, EventArgs e)
        {

            MSearchRequestManager _searchRequest = new MSearchRequestManager();

            _searchRequest.SearchType = comboBoxSearchType.SelectedItem.ToString();
            _searchRequest.SearchCondition = comboBoxFilterTerm.SelectedItem.ToString();
            _searchRequest.SearchText = textBoxSearch.Text;

            
            // In family mode, a blank or whitespace-only text skips MSearchManager and passes back
            // the whole supplied id set, so clearing the box hands back every supplied id.
            if (!_filterAssemblys)
            { 
                if(!string.IsNullOrWhiteSpace(_searchRequest.SearchText))
                {
                    MSearchManager _searchManager = new MSearchManager(_familyIdHash, _searchRequest, _uiApp, _document);
                    HashSet<ElementId> _famIDhash = _searchManager.Search();

                    // A null result from Search is replaced by an empty set, so the callback gets
                    // a non-null set whenever Search returns.
                    if (_famIDhash != null)
                    {
                        _returnCallback.DynamicInvoke(_famIDhash, _searchRequest, true);
                    }
                    else
                    {
                        _famIDhash = new HashSet<ElementId>();
                        _returnCallback.DynamicInvoke(_famIDhash, _searchRequest, true);
                    }
                }
                else
                {
                    _returnCallback.DynamicInvoke(_familyIdHash, _searchRequest, true);
                }

            }
            else
            {
                // Assembly mode searches even for a blank text, over a set rebuilt from the active
                // document on every click.
                HashSet<ElementId> _assemblyForReplaceHash = GetAssembliesForReplace(_assemblyCategoryId);

                MSearchManager _searchManager = new MSearchManager(_assemblyForReplaceHash, _searchRequest, _uiApp, _document);
                HashSet<ElementId> _famIDhash = _searchManager.Search();

                if (_famIDhash != null)
                {
                    _returnCallback.DynamicInvoke(_famIDhash, _searchRequest, true);
                }
                else
                {
                    _famIDhash = new HashSet<ElementId>();
                    _returnCallback.DynamicInvoke(_famIDhash, _searchRequest, true);
                }
            }
        }

        /// <summary>
        /// Replays a saved request through the same two branches as the click handler, but without
        /// the blank-text shortcut. It then writes the request's type, condition and text into the
        /// controls, so a later click repeats the same search.
        /// </summary>
        public void SearchBySearchRequest(MSearchRequestManager searchRequest, bool showMessage = true)
        {
            if (!_filterAssemblys)
            {
                MSearchManager _searchManager = new MSearchManager(_familyIdHash, searchRequest, _uiApp, _document);
                HashSet<ElementId> _famIDhash = _searchManager.Search();

                if (_famIDhash != null)
                {
                    _returnCallback.DynamicInvoke(_famIDhash, searchRequest, true);
                }
                else
                {
                    _famIDhash = new HashSet<ElementId>();
                    _returnCallback.DynamicInvoke(_famIDhash, searchRequest, showMessage);
                }

                comboBoxSearchType.SelectedItem = searchRequest.SearchType;
                comboBoxFilterTerm.SelectedItem = searchRequest.SearchCondition;
                textBoxSearch.Text = searchRequest.SearchText;
            }
            else
            {
                HashSet<ElementId> _assemblyForReplaceHash = GetAssembliesForReplace(_assemblyCategoryId);

                MSearchManager _searchManager = new MSearchManager(_assemblyForReplaceHash, searchRequest, _uiApp, _document);
                HashSet<ElementId> _famIDhash = _searchManager.Search();

                if (_famIDhash != null)
                {
                    _returnCallback.DynamicInvoke(_famIDhash, searchRequest, true);
                }
                else
                {
                    _famIDhash = new HashSet<ElementId>();
                    _returnCallback.DynamicInvoke(_famIDhash, searchRequest, true);
                }
                comboBoxSearchType.SelectedItem = searchRequest.SearchType;
                comboBoxFilterTerm.SelectedItem = searchRequest.SearchCondition;
                textBoxSearch.Text = searchRequest.SearchText;
            }
        }

        public void SetSearchCallback(Delegate d)
        {
            _returnCallback = d;
        }

        /// <summary>
        /// Turns the supplied id set into family names, resolving each id in the active UI
        /// document's Document. Null ids, ids with no element and elements that are not a Family
        /// are skipped, and a null set yields an empty list. _uiApp must be set whenever the set is
        /// non-null.
        /// </summary>
        public List<string> FormatFamilyNameList()
        {
            List<string> _result = new List<string>();
            if (_familyIdHash != null)
            {
                Document _document = _uiApp.ActiveUIDocument.Document;
                foreach (ElementId eId in _familyIdHash)
                {
                    if (eId != null)
                    {
                        Element _el = CollectorUtils.GetElement(_document, eId);

                        if (_el != null)
                        {
                            if (_el is Autodesk.Revit.DB.Family)
                            {
                                Family _faminly = _el as Autodesk.Revit.DB.Family;
                                _result.Add(_faminly.Name);
                            }
                        }
                    }
                }
            }

            return _result;

        }

        /// <summary>
        /// Collects ids of families that own an element type in the windows category and are not
        /// shared (FAMILY_SHARED reads 0). The type must also carry both CASEWORK_WIDTH and
        /// CASEWORK_HEIGHT, with at least one of them away from zero. The HashSet keeps one id per
        /// family, however many of its types qualify.
        /// </summary>
        private HashSet<ElementId> GetAssembliesForReplace(ElementId categoryId)
        {
            HashSet<ElementId> _assembyList = new HashSet<ElementId>();

            FilteredElementCollector col = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
            IList<Element> _allAssemblyList = col.OfCategory(BuiltInCategory.OST_Windows).WhereElementIsElementType().ToElements();
            foreach (Element el in _allAssemblyList)
            {                
                if (el is FamilySymbol)
                {
                    FamilySymbol _fs = el as FamilySymbol;
                    Family _family = _fs.Family;
#pragma warning restore
                    Parameter _famPar = ParameterUtilsAc.GetParameter(_family, BuiltInParameter.FAMILY_SHARED);
                    if(_famPar != null)
                    {
                        int _paramValue = _famPar.AsInteger();

                        if (_paramValue == 0)
                        {
                            Parameter _faminlyThisAssembly = ParameterUtilsAc.GetParameter(_family, BuiltInParameter.CASEWORK_WIDTH);
                            Parameter _faminlyThisAssemblyOpposite = ParameterUtilsAc.GetParameter(_family, BuiltInParameter.CASEWORK_HEIGHT);

                            Parameter _parentAssemblyThisAssembly = ParameterUtilsAc.GetParameter(_fs, BuiltInParameter.CASEWORK_WIDTH);
                            Parameter _parentAssemblyOppositeAssembly = ParameterUtilsAc.GetParameter(_fs, BuiltInParameter.CASEWORK_HEIGHT);

                            // A missing parameter counts as 0 here. Example: width 0 and height
                            // 0.5 passes the tolerance test, while width 0.00005 with height
                            // missing gives two values under 0.0001, so the type is skipped.
                            double _parentAssemblyThisAssemblyValue = _parentAssemblyThisAssembly?.AsDouble() ?? 0;
                            double _parentAssemblyOppositeAssemblyValue = _parentAssemblyOppositeAssembly?.AsDouble() ?? 0;

                            if(Math.Abs(_parentAssemblyThisAssemblyValue) < 0.0001 && Math.Abs(_parentAssemblyOppositeAssemblyValue) < 0.0001)
                            {
                                continue;
                            }

                            // Passing the zero test is not enough: width 3.0 with height missing
                            // survives it but is still left out here, because both parameters must
                            // exist.
                            if (_parentAssemblyThisAssembly != null && _parentAssemblyOppositeAssembly != null)
                            {
                                _assembyList.Add(_family.Id);
                            }
                        }
                    }
                }
            }

            return _assembyList;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.comboBoxSearchType = new System.Windows.Forms.ComboBox();
            this.comboBoxFilterTerm = new System.Windows.Forms.ComboBox();
            this.textBoxSearch = new System.Windows.Forms.TextBox();
            this.buttonFilter = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.groupBoxFilterBy = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.groupBoxFilterBy.SuspendLayout();
            this.SuspendLayout();
            // 
            // comboBoxSearchType
            // 
            this.comboBoxSearchType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSearchType.FormattingEnabled = true;
            this.comboBoxSearchType.Location = new System.Drawing.Point(3, 3);
            this.comboBoxSearchType.Name = "comboBoxSearchType";
            this.comboBoxSearchType.Size = new System.Drawing.Size(200, 21);
            this.comboBoxSearchType.TabIndex = 19;
            // 
            // comboBoxFilterTerm
            // 
            this.comboBoxFilterTerm.DropDownHeight = 170;
            this.comboBoxFilterTerm.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxFilterTerm.FormattingEnabled = true;
            this.comboBoxFilterTerm.IntegralHeight = false;
            this.comboBoxFilterTerm.Location = new System.Drawing.Point(3, 30);
            this.comboBoxFilterTerm.Name = "comboBoxFilterTerm";
            this.comboBoxFilterTerm.Size = new System.Drawing.Size(200, 21);
            this.comboBoxFilterTerm.TabIndex = 20;
            // 
            // textBoxSearch
            // 
            this.textBoxSearch.Location = new System.Drawing.Point(3, 57);
            this.textBoxSearch.Name = "textBoxSearch";
            this.textBoxSearch.Size = new System.Drawing.Size(200, 20);
            this.textBoxSearch.TabIndex = 21;
            // 
            // buttonFilter
            // 
            this.buttonFilter.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.buttonFilter.AutoSize = true;
            this.buttonFilter.Location = new System.Drawing.Point(128, 83);
            this.buttonFilter.MinimumSize = new System.Drawing.Size(75, 23);
            this.buttonFilter.Name = "buttonFilter";
            this.buttonFilter.Size = new System.Drawing.Size(75, 23);
            this.buttonFilter.TabIndex = 25;
            this.buttonFilter.Text = "Filter";
            this.buttonFilter.UseVisualStyleBackColor = true;
            this.buttonFilter.Click += new System.EventHandler(this.buttonSearch_Click);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.buttonFilter, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.comboBoxFilterTerm, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.textBoxSearch, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.comboBoxSearchType, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 16);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(206, 109);
            this.tableLayoutPanel1.TabIndex = 26;
            // 
            // groupBoxFilterBy
            // 
            this.groupBoxFilterBy.AutoSize = true;
            this.groupBoxFilterBy.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupBoxFilterBy.Controls.Add(this.tableLayoutPanel1);
            this.groupBoxFilterBy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxFilterBy.Location = new System.Drawing.Point(0, 0);
            this.groupBoxFilterBy.Name = "groupBoxFilterBy";
            this.groupBoxFilterBy.Size = new System.Drawing.Size(212, 128);
            this.groupBoxFilterBy.TabIndex = 27;
            this.groupBoxFilterBy.TabStop = false;
            this.groupBoxFilterBy.Text = Localization.GetString("groupBoxFilterBy", "Filter by :");
            // 
            // FamilySearchControl1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.groupBoxFilterBy);
            this.Name = "FamilySearchControl1";
            this.Size = new System.Drawing.Size(212, 128);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.groupBoxFilterBy.ResumeLayout(false);
            this.groupBoxFilterBy.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
#pragma warning disable
        /// <summary>
        /// Text placed in front of each built-in parameter label in InitializeDefaultSearchTypes;
        /// since it is public, static and settable, a new value affects only lists built after the
        /// change.
        /// </summary>
        public static string _prefix = "Type Parameter. ";
#pragma warning restore

        #endregion

#pragma warning disable
        /// <summary>
        /// The designer code wires buttonFilter's Click to buttonSearch_Click and stacks the type,
        /// condition, text and button in rows 0 to 3 of one table.
        /// </summary>
        private System.Windows.Forms.Button buttonFilter;
        private System.Windows.Forms.ComboBox comboBoxSearchType;
        private System.Windows.Forms.TextBox textBoxSearch;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ComboBox comboBoxFilterTerm;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.GroupBox groupBoxFilterBy;
#pragma warning restore
    }
}
