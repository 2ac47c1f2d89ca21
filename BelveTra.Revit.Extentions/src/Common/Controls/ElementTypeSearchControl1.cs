/*
 * A WinForms user control that collects a search field, a match condition and search text, runs a
 * search over element ids, and hands the resulting set to a caller-supplied delegate. Before a
 * search runs, callers set the UI application, the candidate id set and the callback. The two
 * combo boxes must also be filled through the InitializeDefault methods first. Both the Filter
 * button and SearchBySearchRequest choose between two searchers by FilterAssemblys. One searches
 * the stored id set. The other searches window families it collects from the active document. A
 * null search result is replaced by an empty set before the callback is invoked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    public partial class ElementTypeSearchControl1 : UserControl
    {
        /// <summary>
        /// Parameter ids cast from raw integers. GetAssembliesForReplace reads them from each
        /// family and from each family symbol.
        /// </summary>
        private const BuiltInParameter GeneratesParameter = (BuiltInParameter)(-1012843);
        private const BuiltInParameter WidthParameter = (BuiltInParameter)(-1001300);
        private const BuiltInParameter HeightParameter = (BuiltInParameter)(-1001301);

        /// <summary>
        /// Items backing the search-type combo box; assigning through the SearchTypes setter does
        /// not rebind the combo box, only InitializeDefaultSearchTypes does.
        /// </summary>
        private HashSet<string> _searchTypes;
        private HashSet<string> _searchCondition;
        /// <summary>
        /// Candidate ids searched when FilterAssemblys is false; they are also passed unchanged to
        /// the callback when the Filter button is pressed with blank text.
        /// </summary>
        private HashSet<ElementId> _familyIdHash;
        /// <summary>
        /// Called with DynamicInvoke and two arguments, an id set and the SearchRequestManager. The
        /// delegate's parameters must accept those, or the call fails only at run time. It must be
        /// set before any search runs.
        /// </summary>
        private Delegate _returnCallback;
        /// <summary>
        /// Stored for the assembly path and passed to GetAssembliesForReplace.
        /// </summary>
        private ElementId _assemblyCategoryId;
        private UIApplication _uiApp;
        private bool _filterAssemblys = false;

        public ElementTypeSearchControl1()
        {
            InitializeComponent();

            // Localization of control texts runs only outside the designer.
            if (!DesignMode)
            {
                Ac.Mui.Localization.SetControlsText(this);
            }
        }

        /// <summary>
        /// When true, searches run over families gathered by GetAssembliesForReplace instead of the
        /// stored id set.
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

        /// <summary>
        /// Fills the set with two localized entries and binds them, selecting the family-name
        /// entry. If both lookups returned the same string, the set would keep just one item.
        /// </summary>
        public void InitializeDefaultSearchTypes()
        {
            _searchTypes = new HashSet<string>();
            _searchTypes.Add(Ac.Mui.Localization.GetString("comboBoxItemSearchControlSearchFamilyName"));
            _searchTypes.Add(Ac.Mui.Localization.GetString("comboBoxItemSearchControlSearchFamilyTypeName"));

            // DataSource needs a list, not a HashSet, so a copy is bound; later changes to the set
            // do not reach the combo box.
            comboBoxSearchType.DataSource = _searchTypes.ToList(); ;
            // The default is chosen by string equality with an item of the bound list.
            comboBoxSearchType.SelectedItem = Ac.Mui.Localization.GetString("comboBoxItemSearchControlSearchFamilyName");
        }

        public void SetuiApp(UIApplication cd)
        {
            _uiApp = cd;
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
        /// Binds eight localized match conditions and selects "contains" as the default, matched by
        /// string equality.
        /// </summary>
        public void InitializeDefaultSearchCondition()
        {
            _searchCondition = new HashSet<string>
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

            comboBoxFilterTerm.DataSource = _searchCondition.ToList(); ;
            comboBoxFilterTerm.SelectedItem = Ac.Mui.Localization.GetString("comboBoxItemSearchContains");
        }

        /// <summary>
        /// SelectedItem.ToString() throws when a combo box has no selection, so both
        /// InitializeDefault methods must have run before this handler is used.
        /// </summary>
        private void buttonSearch_Click(object sender, EventArgs e)
        {           
            var searchRequest = new SearchRequestManager();
            searchRequest.SearchType = comboBoxSearchType.SelectedItem.ToString();
            searchRequest.SearchCondition = comboBoxFilterTerm.SelectedItem.ToString();
            searchRequest.SearchText = textBoxSearch.Text;

            if (!FilterAssemblys)
            { 
                // In the normal path, blank or whitespace text skips searching and returns the
                // full candidate set. The assembly path below searches even when the text is
                // empty.
                if (!string.IsNullOrWhiteSpace(searchRequest.SearchText))
                {
                    var searchManager = new SearchManagerElementType(_familyIdHash, searchRequest, _uiApp);
                    var searchIdList = searchManager.Search();
                    // A null result becomes an empty set, so the callback receives a set whenever
                    // a search runs.
                    if (searchIdList != null)
                    {                     
                        _returnCallback.DynamicInvoke(searchIdList, searchRequest);
                    }
                    else
                    {
                        searchIdList = new HashSet<ElementId>();
                        _returnCallback.DynamicInvoke(searchIdList, searchRequest);
                    }
                }
                else
                {
                    _returnCallback.DynamicInvoke(_familyIdHash, searchRequest);
                }
            }
            else
            {
                // Candidates are rebuilt from the document on every click rather than taken from
                // the stored id set.
                var filteringFamilyIdSet = GetAssembliesForReplace(_assemblyCategoryId);               
                var searchManager = new SearchManager(filteringFamilyIdSet, searchRequest, _uiApp);
                var searchIdList = searchManager.Search();
                if (searchIdList != null)
                {                  
                    _returnCallback.DynamicInvoke(searchIdList, searchRequest);
                }
                else
                {
                    searchIdList = new HashSet<ElementId>();
                    _returnCallback.DynamicInvoke(searchIdList, searchRequest);
                }
            }
        }

        /// <summary>
        /// Replays a given request without reading the controls. Unlike the button handler, it
        /// searches even when SearchText is blank. Afterwards it copies the request's values into
        /// the controls, so the form shows what was searched.
        /// </summary>
        public void SearchBySearchRequest(SearchRequestManager searchRequest)
        {
            if (!FilterAssemblys)
            {
                var searchManager = new SearchManagerElementType(_familyIdHash, searchRequest, _uiApp);
                var searchIdList = searchManager.Search();
                if (searchIdList != null)
                {                
                    _returnCallback.DynamicInvoke(searchIdList, searchRequest);
                }
                else
                {
                    searchIdList = new HashSet<ElementId>();
                    _returnCallback.DynamicInvoke(searchIdList, searchRequest);
                }

                // The controls are updated only after the callback has run, so the callback sees
                // the results before the form shows the request.
                comboBoxSearchType.SelectedItem = searchRequest.SearchType;
                comboBoxFilterTerm.SelectedItem = searchRequest.SearchCondition;
                textBoxSearch.Text = searchRequest.SearchText;
            }
            else
            {
                var filteringFamilyIdSet = GetAssembliesForReplace(_assemblyCategoryId);
                var searchManager = new SearchManager(filteringFamilyIdSet, searchRequest, _uiApp);
                var searchIdList = searchManager.Search();
                if (searchIdList != null)
                {                
                    _returnCallback.DynamicInvoke(searchIdList, searchRequest);
                }
                else
                {
                    searchIdList = new HashSet<ElementId>();
                    _returnCallback.DynamicInvoke(searchIdList, searchRequest);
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
        /// Resolves each stored id in the active document and returns the names of those that are
        /// Family elements. Null ids, ids that do not resolve and non-family elements are skipped.
        /// Without a stored set, the result is an empty list; otherwise _uiApp must already be set.
        /// </summary>
        public List<string> FormatFamilyNameList()
        {
            var result = new List<string>();

            if (_familyIdHash != null)
            {
                var doc = _uiApp.ActiveUIDocument.Document;
                foreach (var id in _familyIdHash)
                {
                    if (id != null)
                    {
                        var element = BelveTra.ElementUtils.CollectorUtils.GetElement(doc, id);
                        if (element != null && element is Family)
                        {
                            var family = (element as Family);
                            result.Add(family.Name);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Scans window element types in the active document and keeps only family symbols. For
        /// each symbol it reads an integer parameter of its family and goes on only when that value
        /// is 0. The family is then kept if the symbol has both width and height parameters and at
        /// least one of them has a magnitude of 0.0001 or more.
        /// </summary>
        private HashSet<ElementId> GetAssembliesForReplace(ElementId categoryId)
        {
            var resultList = new HashSet<ElementId>();
            var fec1 = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
            // WhereElementIsElementType limits the scan to types, such as family symbols, rather
            // than placed instances.
            var familys = fec1.OfCategory(BuiltInCategory.OST_Windows).WhereElementIsElementType().ToElements();
            var filteredFamilyDic = new Dictionary<ElementId, Family>();

            foreach (var f in familys)
            {
                if (f != null && f is FamilySymbol)
                {
                    var familySymbol = (f as FamilySymbol);
                    var family = familySymbol.Family;
                    var generatesParam = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(family, GeneratesParameter);

                    if (generatesParam != null)
                    {
                        // A missing parameter, or any value other than 0, drops this symbol.
                        var generates = generatesParam.AsInteger();
                        if (generates == 0)
                        {
                            var tWBParam = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(family, WidthParameter);
                            var tHBParam = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(family, HeightParameter);
                            var insWParam = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(familySymbol, WidthParameter);
                            var insHParam = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(familySymbol, HeightParameter);
                            // Symbols lacking either the width or the height parameter are
                            // skipped.
                            if (insWParam == null || insHParam == null)
                            {
                                continue;
                            }

                            var insW = insWParam.AsDouble();
                            var insH = insHParam.AsDouble();
                            // Example: width 0 and height 3.0 pass this check; width 0.00005 and
                            // height 0.00003 are both below 0.0001, so the symbol is skipped.
                            if (Math.Abs(insW) < 0.0001 && Math.Abs(insH) < 0.0001)
                            {
                                continue;
                            }

                            if (insWParam != null && insHParam != null)
                            {
                                // Several symbols of one family add the same family id; the
                                // HashSet keeps it once.
                                resultList.Add(family.Id);
                            }
                        }
                    }
                }
            }

            return resultList;
        }
    }
}
