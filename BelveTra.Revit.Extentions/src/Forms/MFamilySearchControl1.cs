/*
 * A WinForms panel where the user picks a search type, a match condition and a text, and the panel
 * runs MSearchManager over a set of element ids and passes the outcome to a delegate supplied by
 * the host. The ids searched are either the family set handed in through SetFamilyIdHash or, when
 * FilterAssemblys is true, the window families collected from the active document by
 * GetAssembliesForReplace. A search starts from the Filter button, from Enter in the text box, or
 * from SearchBySearchRequest with a stored request. All of these paths use the shared fields
 * (_uiApp, _document, _familyIdHash, _returnCallback), so the setters and InitializeDefault
 * methods must run first. Every search reports back through the one callback with the result set,
 * the request and a bool.
 */
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Forms
{
    /// <summary>
    /// Search panel that filters a set of family ids by name and hands the matches to the host
    /// through the callback set in SetSearchCallback. SetuiApp, SetDocument, SetFamilyIdHash and
    /// both InitializeDefault methods must run before a search.
    /// </summary>
    public class MFamilySearchControl1 : UserControl
    {
        /// <summary>
        /// Holds the search-type items. InitializeDefaultSearchTypes replaces this set with a new
        /// one.
        /// </summary>
        HashSet<string> _searchTypes;
        HashSet<string> _searchCondition;
        HashSet<ElementId> _familyIdHash;
        /// <summary>
        /// Kept as an untyped Delegate and called through DynamicInvoke. It stays null until
        /// SetSearchCallback runs, and any search would then throw NullReferenceException.
        /// </summary>
        Delegate _returnCallback;
        ElementId _assemblyCategoryId;
        UIApplication _uiApp;
        Document _document;
        private Button buttonFilter;
        private ComboBox comboBoxSearchType;
        private TextBox textBoxSearch;
        private ComboBox comboBoxFilterTerm;
        private TableLayoutPanel tableLayoutPanel1;
        private GroupBox groupBoxFilterBy;
        bool _filterAssemblys = false;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// When true, both StartSearch and SearchBySearchRequest ignore _familyIdHash and search
        /// the set built by GetAssembliesForReplace instead.
        /// </summary>
        public bool FilterAssemblys { get => _filterAssemblys; set => _filterAssemblys = value; }
        /// <summary>
        /// The setter only replaces the field. The combo box keeps the list it was bound to in
        /// InitializeDefaultSearchCondition.
        /// </summary>
        public HashSet<string> SearchCondition { get => _searchCondition; set => _searchCondition = value; }
        /// <summary>
        /// Same as SearchCondition: assigning here does not rebind comboBoxSearchType.
        /// </summary>
        public HashSet<string> SearchTypes { get => _searchTypes; set => _searchTypes = value; }
        public MFamilySearchControl1()
        {
            InitializeComponent();
            if (!DesignMode)
            {
                // Runs after InitializeComponent so that every child control exists when its text
                // is set.
                Ac.Mui.Localization.SetControlsText(this);
            }
        }
        public void InitializeDefaultSearchTypes()
        {
            // Items are localized strings. If two translations were identical, the set would keep
            // only one entry.
            _searchTypes = new HashSet<string>();
            _searchTypes.Add(Ac.Mui.Localization.GetString("comboBoxItemSearchControlSearchFamilyName"));
            _searchTypes.Add(Ac.Mui.Localization.GetString("comboBoxItemSearchControlSearchFamilyTypeName"));
            // DataSource receives a new List built from the set, so later changes to _searchTypes
            // do not reach the combo box until this method runs again.
            comboBoxSearchType.DataSource = _searchTypes.ToList();
            // Selection is matched by string, so this key must resolve to the same text as the
            // item added above.
            comboBoxSearchType.SelectedItem = Ac.Mui.Localization.GetString("comboBoxItemSearchControlSearchFamilyName");
        }

        public void SetuiApp(UIApplication cd)
        {
            _uiApp = cd;
        }
        public void SetDocument(Document doc)
        {
            _document = doc;
        }
        public void SetFamilyIdHash(HashSet<ElementId> fh)
        {
            // Stores the caller's set by reference, so changes the caller makes later are seen by
            // the next search and by FormatFamilyNameList.
            _familyIdHash = fh;
        }
        public void SetAssemblyCategoryId(ElementId categoryId)
        {
            _assemblyCategoryId = categoryId;
        }
        public void InitializeDefaultSearchCondition()
        {
            _searchCondition = new HashSet<string>()
            {
                Ac.Mui.Localization.GetString("comboBoxItemSearchEquals"),
                Ac.Mui.Localization.GetString("comboBoxItemSearchDoesNotEqual"),
                Ac.Mui.Localization.GetString("comboBoxItemSearchContains"),
                Ac.Mui.Localization.GetString("comboBoxItemSearchDoesNotContain"),
                Ac.Mui.Localization.GetString("comboBoxItemSearchBeginsWith"),
                Ac.Mui.Localization.GetString("comboBoxItemSearchDoesNotBeginWith"),
                Ac.Mui.Localization.GetString("comboBoxItemSearchEndsWith"),
                Ac.Mui.Localization.GetString("comboBoxItemSearchDoesNotEndWith")
            };
            // Same binding as in InitializeDefaultSearchTypes: the combo box shows a list copied
            // from the set.
            comboBoxFilterTerm.DataSource = _searchCondition.ToList();
            // Contains is the condition selected by default. Its key must resolve to the same text
            // as the matching item above for the selection to take effect.
            comboBoxFilterTerm.SelectedItem = Ac.Mui.Localization.GetString("comboBoxItemSearchContains");
        }

        private void buttonSearch_Click(object sender, EventArgs e)
        {
            StartSearch();
        }

        private void StartSearch()
        {
            // A new request object is built for each search, so each callback invocation gets its
            // own request.
            MSearchRequestManager searchRequestManager = new MSearchRequestManager();
            // SelectedItem is null until the InitializeDefault methods have filled the combo
            // boxes, and ToString would then throw.
            searchRequestManager.SearchType = comboBoxSearchType.SelectedItem.ToString();
            searchRequestManager.SearchCondition = comboBoxFilterTerm.SelectedItem.ToString();
            searchRequestManager.SearchText = textBoxSearch.Text;
            // Selects the id source: the supplied family set, or the window families gathered in
            // the else branch.
            if (!FilterAssemblys)
            {
                // Blank or whitespace text returns the whole supplied family set unfiltered. The
                // assembly branch below searches even when the text is blank.
                if (!string.IsNullOrWhiteSpace(searchRequestManager.SearchText))
                {
                    // The search works on the supplied family set together with the current
                    // request, the app and the document.
                    MSearchManager searchManager = new MSearchManager(_familyIdHash, searchRequestManager, _uiApp, _document);
                    HashSet<ElementId> searchResult = null;
                    searchResult = searchManager.Search();
                    if (searchResult != null)
                    {
                        // DynamicInvoke checks arguments only at run time. The callback must take
                        // (HashSet<ElementId>, MSearchRequestManager, bool), or the call throws.
                        _returnCallback.DynamicInvoke(searchResult, searchRequestManager, true);
                    }
                    else
                    {
                        // A null result from Search becomes an empty set, so the callback never
                        // receives null.
                        searchResult = new HashSet<ElementId>();
                        _returnCallback.DynamicInvoke(searchResult, searchRequestManager, true);
                    }
                }
                else
                {
                    // Passes the stored _familyIdHash itself rather than a copy, so a callback
                    // that changes the set also changes what this control searches next time.
                    _returnCallback.DynamicInvoke(_familyIdHash, searchRequestManager, true);
                }
            }
            else
            {
                // The candidate set is rebuilt from the active document on every search and is
                // never cached.
                HashSet<ElementId> assemblysForReplace = GetAssembliesForReplace(_assemblyCategoryId);
                
                MSearchManager searchManager = new MSearchManager(assemblysForReplace, searchRequestManager, _uiApp, _document);
                HashSet<ElementId> searchResult = null;
                searchResult = searchManager.Search();
                if (searchResult != null)
                {
                    _returnCallback.DynamicInvoke(searchResult, searchRequestManager, true);
                }
                else
                {
                    searchResult = new HashSet<ElementId>();
                    _returnCallback.DynamicInvoke(searchResult, searchRequestManager, true);
                }
            }

        }

        /// <summary>
        /// Replays a stored request and then copies it into the controls so the panel shows what
        /// was searched.
        /// </summary>
        public void SearchBySearchRequest(MSearchRequestManager searchRequest, bool showMessage = true)
        {
            // Unlike StartSearch, this path has no shortcut for blank text, so a stored request
            // with empty SearchText still goes through MSearchManager.
            if (!FilterAssemblys)
            {
                MSearchManager searchManager = new MSearchManager(_familyIdHash, searchRequest, _uiApp, _document);
                HashSet<ElementId> searchResult = null;
                searchResult = searchManager.Search();
                if (searchResult != null)
                {
                    _returnCallback.DynamicInvoke(searchResult, searchRequest, true);
                }
                else
                {
                    searchResult = new HashSet<ElementId>();
                    // showMessage is passed only when nothing was found. A non-empty result always
                    // passes true.
                    _returnCallback.DynamicInvoke(searchResult, searchRequest, showMessage);
                }
                // A value that is not one of the localized combo items cannot be shown as
                // selected, because the combo boxes are drop-down lists.
                comboBoxSearchType.SelectedItem = searchRequest.SearchType;
                // The controls are updated only after the callback returns, so during the callback
                // they still show the previous values.
                comboBoxFilterTerm.SelectedItem = searchRequest.SearchCondition;
                textBoxSearch.Text = searchRequest.SearchText;
            }
            else
            {
                // In this branch an empty result still passes true, whatever showMessage was set
                // to.
                HashSet<ElementId> assemblysForReplace = GetAssembliesForReplace(_assemblyCategoryId);

                MSearchManager searchManager = new MSearchManager(assemblysForReplace, searchRequest, _uiApp, _document);
                HashSet<ElementId> searchResult = null;
                searchResult = searchManager.Search();
                if (searchResult != null)
                {
                    _returnCallback.DynamicInvoke(searchResult, searchRequest, true);
                }
                else
                {
                    searchResult = new HashSet<ElementId>();
                    _returnCallback.DynamicInvoke(searchResult, searchRequest, true);
                }
                comboBoxSearchType.SelectedItem = searchRequest.SearchType;
                comboBoxFilterTerm.SelectedItem = searchRequest.SearchCondition;
                textBoxSearch.Text = searchRequest.SearchText;
            }


        }



        #region INIT/DEINIT
        /// <summary>
        /// Only one delegate is kept. A later call replaces the earlier one for every future
        /// search.
        /// </summary>
        public void SetSearchCallback(Delegate d)
        {
            _returnCallback = d;
        }
        #endregion

        #region OTHER FUNCTION
        /// <summary>
        /// Returns family names in the enumeration order of _familyIdHash. It returns an empty list
        /// when no set has been assigned, and it needs SetuiApp to have run first.
        /// </summary>
        public List<string> FormatFamilyNameList()
        {
            List<string> res = new List<string>();
            if (_familyIdHash != null)
            {
                // Reads from the active UI document, not _document. Null ids and elements that are
                // not families are skipped.
                Document doc = _uiApp.ActiveUIDocument.Document;
                foreach (ElementId id in _familyIdHash)
                {
                    if (id != null)
                    {
                        Element el = CollectorUtils.GetElement(doc, id);
                        if (el!=null && el is Family)
                        {
                            Family fam = el as Family;
                            res.Add(fam.Name);
                        }
                    }
                }
            }
            
            return res;
        }

        private HashSet<ElementId> GetAssembliesForReplace(ElementId categoryId)
        {
            
            HashSet<ElementId> result = new HashSet<ElementId>();
            // Collects from the active UI document, not from _document.
            FilteredElementCollector collector = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
            // Takes only element types in the windows category, so placed instances are excluded.
            IList<Element> fitiingSymbols = collector.OfCategory(BuiltInCategory.OST_Windows).WhereElementIsElementType().ToElements();
            // Builds the candidate set from the document's window types, not from _familyIdHash.
            Dictionary<ElementId, Family> symbolTee = new Dictionary<ElementId, Family>();
            foreach (Element e in fitiingSymbols)
            {
                // Types that are not FamilySymbol are skipped, because only a symbol gives access
                // to its Family and its size parameters.
                if (e != null && e is FamilySymbol)
                {
                    FamilySymbol symbol = e as FamilySymbol;
                    Family f = symbol.Family;
                    Parameter p = ParameterUtilsAc.GetParameter(f, BuiltInParameter.FAMILY_CONTENT_PART_TYPE);
                    // A family without this part-type parameter is skipped entirely.
                    if (p != null)
                    {
                        int val = p.AsInteger();
                        // Only families whose FAMILY_CONTENT_PART_TYPE value is 0 are candidates.
                        if (val == 0)
                        {
                            Parameter piOne = ParameterUtilsAc.GetParameter(f, BuiltInParameter.FAMILY_HEIGHT_PARAM);
                            Parameter piTwo = ParameterUtilsAc.GetParameter(f, BuiltInParameter.FAMILY_WIDTH_PARAM);

                            Parameter sOne = ParameterUtilsAc.GetParameter(symbol, BuiltInParameter.FAMILY_HEIGHT_PARAM);
                            Parameter sTwo = ParameterUtilsAc.GetParameter(symbol, BuiltInParameter.FAMILY_WIDTH_PARAM);
                            // Height and width are read from the type (symbol), not from the
                            // family, for the size check below.
                            double sOneVal = sOne != null ? sOne.AsDouble() : 0;
                            double sTwoVal = sTwo != null ? sTwo.AsDouble() : 0;
                            // A missing height or width parameter counts as 0. A type is skipped
                            // only when both values are below 0.0001, so a height of 0 with a
                            // width of 0.5 still passes this check.
                            if (Math.Abs(sOneVal) < 0.0001 && Math.Abs(sTwoVal) < 0.0001)
                            {
                                continue;
                            }

                            // Both parameters must exist on the type. A type with a height of 0.8
                            // but no width parameter is not added. Several types of one family add
                            // the same family id once, because the result is a set.
                            if (sOne != null && sTwo != null)
                            {
                                result.Add(f.Id);
                            }
                        }

                    }
                }

            }
            return result;
        }

        /// <summary>
        /// Only the Enter key is acted on. Other keys reach the text box unchanged.
        /// </summary>
        private void textBoxSearch_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Any exception from StartSearch on this path is caught and dropped, so nothing is
            // shown. The same failure raised from the Filter button is not caught here.
            try
            {
                // Enter in the text box starts the same search as the Filter button.
                if (e.KeyChar=='\r')
                {
                    StartSearch();
                }
            }
            catch 
            {

            }

        }
        #endregion

        /// <summary>
        /// Releases the designer container if present, then lets UserControl release the child
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds one column of four auto-sized rows, from top to bottom: search type, condition,
        /// text, and the Filter button. The table sits in a group box that fills the control. The
        /// button Click and text box KeyPress handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            comboBoxSearchType = new ComboBox();
            comboBoxFilterTerm = new ComboBox();
            textBoxSearch = new TextBox();
            buttonFilter = new Button();
            tableLayoutPanel1 = new TableLayoutPanel();
            groupBoxFilterBy = new GroupBox();
            tableLayoutPanel1.SuspendLayout();
            groupBoxFilterBy.SuspendLayout();
            SuspendLayout();
            // comboBoxSearchType
            comboBoxSearchType.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxSearchType.FormattingEnabled = true;
            comboBoxSearchType.Location = new Point(3, 3);
            comboBoxSearchType.Name = "comboBoxSearchType";
            comboBoxSearchType.Size = new Size(200, 21);
            comboBoxSearchType.TabIndex = 19;
            // comboBoxFilterTerm
            comboBoxFilterTerm.DropDownHeight = 170;
            comboBoxFilterTerm.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxFilterTerm.FormattingEnabled = true;
            comboBoxFilterTerm.IntegralHeight = false;
            comboBoxFilterTerm.Location = new Point(3, 30);
            comboBoxFilterTerm.Name = "comboBoxFilterTerm";
            comboBoxFilterTerm.Size = new Size(200, 21);
            comboBoxFilterTerm.TabIndex = 20;
            // textBoxSearch
            textBoxSearch.Location = new Point(3, 57);
            textBoxSearch.Name = "textBoxSearch";
            textBoxSearch.Size = new Size(200, 20);
            textBoxSearch.TabIndex = 21;
            textBoxSearch.KeyPress += new KeyPressEventHandler(textBoxSearch_KeyPress);
            // buttonFilter
            buttonFilter.Anchor = AnchorStyles.Right;
            buttonFilter.AutoSize = true;
            buttonFilter.Location = new Point(128, 83);
            buttonFilter.MinimumSize = new Size(75, 23);
            buttonFilter.Name = "buttonFilter";
            buttonFilter.Size = new Size(75, 23);
            buttonFilter.TabIndex = 25;
            buttonFilter.Text = "Filter";
            buttonFilter.UseVisualStyleBackColor = true;
            buttonFilter.Click += new EventHandler(buttonSearch_Click);
            // tableLayoutPanel1
            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(buttonFilter, 0, 3);
            tableLayoutPanel1.Controls.Add(comboBoxFilterTerm, 0, 1);
            tableLayoutPanel1.Controls.Add(textBoxSearch, 0, 2);
            tableLayoutPanel1.Controls.Add(comboBoxSearchType, 0, 0);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new Point(3, 16);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.Size = new Size(206, 109);
            tableLayoutPanel1.TabIndex = 26;
            // groupBoxFilterBy
            groupBoxFilterBy.AutoSize = true;
            groupBoxFilterBy.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            groupBoxFilterBy.Controls.Add(tableLayoutPanel1);
            groupBoxFilterBy.Dock = DockStyle.Fill;
            groupBoxFilterBy.Location = new Point(0, 0);
            groupBoxFilterBy.Name = "groupBoxFilterBy";
            groupBoxFilterBy.Size = new Size(212, 128);
            groupBoxFilterBy.TabIndex = 27;
            groupBoxFilterBy.TabStop = false;
            groupBoxFilterBy.Text = Ac.Mui.Localization.GetString("groupBoxFilterBy", "Filter by :");
            // MFamilySearchControl1
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(groupBoxFilterBy);
            Name = "MFamilySearchControl1";
            Size = new Size(212, 128);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            groupBoxFilterBy.ResumeLayout(false);
            groupBoxFilterBy.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
