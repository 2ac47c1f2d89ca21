/*
 * User control with one filter group whose Filter button, or a replayed SearchRequestManager, runs
 * SearchManager over a pool of element ids and reports the outcome to a caller-supplied delegate.
 * Before searching, the caller supplies the UIApplication, the callback and, for family mode, the
 * family id set through the Set methods, and fills the combo boxes through the Initialize methods.
 * FilterAssemblys chooses the pool. When false, searches use the stored family ids. When true,
 * each search rebuilds a pool of window families from the active document. The callback receives
 * the resulting id set and the request that produced it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;


using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;

using Ac.Mui;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    public partial class FamilySearchControl1 : UserControl
    {
        #region Contructor


        public FamilySearchControl1()
        {
            InitializeComponent(); ;
            // Localized texts are applied only outside design mode, so the designer keeps the
            // texts set in InitializeComponent.
            if (!this.DesignMode) Localization.SetControlsText(this);
        }

        #endregion
    //prop
        #region
        public HashSet<string> SearchTypes
        {
            get { return _searchTypes; }
            set { _searchTypes = value; }
        }
        private HashSet<string> _searchTypes;

        public HashSet<string> SearchCondition
        {
            get { return _searchCondition; }
            set { _searchCondition = value; }
        }
        private HashSet<string> _searchCondition;

        public bool FilterAssemblys
        {
            get { return _filterAssemblys; }
            set { _filterAssemblys = value; }
        }
        private bool _filterAssemblys = false;

        /// <summary>
        /// Pool for family-mode searches. When the search text is blank, the click handler passes
        /// this very set to the callback rather than a search result.
        /// </summary>
        private HashSet<ElementId> _familyIdHash = null;
        /// <summary>
        /// Called through DynamicInvoke with a HashSet&lt;ElementId&gt; and then a
        /// SearchRequestManager, so the delegate's parameters must accept those two types in that
        /// order. Every search path invokes it, so it must be set first.
        /// </summary>
        private Delegate _returnCallback;
        private ElementId _assemblyCategoryId = null;

        private UIApplication _uiApp = null;

        #endregion

    //public
        #region
        public void InitializeDefaultSearchTypes()
        {
            _searchTypes = new HashSet<string>();
            _searchTypes.Add(Localization.GetString("comboBoxItemSearchControlSearchFamilyName"));
            _searchTypes.Add(Localization.GetString("comboBoxItemSearchControlSearchFamilyTypeName"));

            this.comboBoxSearchType.DataSource = _searchTypes.ToList();
            // The family-name entry is selected explicitly rather than relying on the set's
            // enumeration order.
            this.comboBoxSearchType.SelectedItem = Localization.GetString("comboBoxItemSearchControlSearchFamilyName");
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


        public void InitializeDefaultSearchCondition()
        {
            _searchCondition = new HashSet<string>()
            {
                Localization.GetString("comboBoxItemSearchEquals"),
                Localization.GetString("comboBoxItemSearchDoesNotEqual"),
                Localization.GetString("comboBoxItemSearchContains"),
                Localization.GetString("comboBoxItemSearchDoesNotContain"),
                Localization.GetString("comboBoxItemSearchBeginsWith"),
                Localization.GetString("comboBoxItemSearchDoesNotBeginWith"),
                Localization.GetString("comboBoxItemSearchEndsWith"),
                Localization.GetString("comboBoxItemSearchDoesNotEndWith")
            };

            this.comboBoxFilterTerm.DataSource = _searchCondition.ToList();
            // Contains is preselected as the default condition. As in the other search control,
            // duplicate localized texts collapse into a single entry.
            this.comboBoxFilterTerm.SelectedItem = Localization.GetString("comboBoxItemSearchContains");
        }

        /// <summary>
        /// Reads the three inputs into a request. In family mode, blank or whitespace-only text
        /// skips SearchManager and hands back _familyIdHash as is, so clearing the box returns the
        /// whole pool. Otherwise the search result, or an empty set when Search returns null, goes
        /// to the callback. Assembly mode searches even when the text is blank.
        /// </summary>
        private void buttonSearch_Click(object sender, EventArgs e)
        {
            SearchRequestManager searchRequest = new SearchRequestManager();

            // Both combo boxes need a selected item here; the Initialize methods supply the lists
            // and the default selections.
            searchRequest.SearchType = this.comboBoxSearchType.SelectedItem.ToString();
            searchRequest.SearchCondition = this.comboBoxFilterTerm.SelectedItem.ToString();
            searchRequest.SearchText = this.textBoxSearch.Text;

            if(_filterAssemblys == false)
            {
                if (string.IsNullOrWhiteSpace(searchRequest.SearchText) == false)
                {
                    SearchManager searchManager = new SearchManager(_familyIdHash, searchRequest, _uiApp);

                    //fiter familys
                    HashSet<ElementId> hash = searchManager.Search();

                    if (hash != null)
                    {
                        _returnCallback.DynamicInvoke(hash, searchRequest);
                    }
                    else
                    {
                        hash = new HashSet<ElementId>();
                        _returnCallback.DynamicInvoke(hash, searchRequest);
                    }
                }
                else
                {
                    _returnCallback.DynamicInvoke(_familyIdHash, searchRequest);
                }

            }
            else
            {
                // The pool is rebuilt from the document on every click, so window types changed
                // since the previous search are taken into account.
                HashSet<ElementId> assemblyId = GetAssembliesForReplace(_assemblyCategoryId);

                //search
                SearchManager searchManager = new SearchManager(assemblyId, searchRequest, _uiApp);

                //fiter familys
                HashSet<ElementId> hash = searchManager.Search();

                if (hash != null)
                {

                    _returnCallback.DynamicInvoke(hash, searchRequest);
                }
                else
                {
                    hash = new HashSet<ElementId>();
                    _returnCallback.DynamicInvoke(hash, searchRequest);
                }
            }


        }


        /// <summary>
        /// Replays a stored request with the same mode split as the click handler, but without the
        /// blank-text shortcut, so family mode always calls SearchManager. It then writes the
        /// request's type, condition and text back into the controls, after the callback has
        /// already run.
        /// </summary>
        public void SearchBySearchRequest(SearchRequestManager searchRequest)
        {
            if (_filterAssemblys == false)
            {
                    SearchManager searchManager = new SearchManager(_familyIdHash, searchRequest, _uiApp);

                    //fiter familys
                    HashSet<ElementId> hashID = searchManager.Search();

                    if (hashID != null)
                    {
                        _returnCallback.DynamicInvoke(hashID, searchRequest);
                    }
                    else
                    {
                        hashID = new HashSet<ElementId>();
                        _returnCallback.DynamicInvoke(hashID, searchRequest);
                    }


                    // Selections are matched by value, so a request whose strings are not in the
                    // current localized lists matches no item.
                    comboBoxSearchType.SelectedItem = searchRequest.SearchType;
                    comboBoxFilterTerm.SelectedItem = searchRequest.SearchCondition;
                    textBoxSearch.Text = searchRequest.SearchText;

            }
            else
            {
                HashSet<ElementId> assemblyId = GetAssembliesForReplace(_assemblyCategoryId);

                //search
                SearchManager searchManager = new SearchManager(assemblyId, searchRequest, _uiApp);

                //fiter familys
                HashSet<ElementId> hash = searchManager.Search();

                if (hash != null)
                {

                    _returnCallback.DynamicInvoke(hash, searchRequest);
                }
                else
                {
                    hash = new HashSet<ElementId>();
                    _returnCallback.DynamicInvoke(hash, searchRequest);
                }
                comboBoxSearchType.SelectedItem = searchRequest.SearchType;
                comboBoxFilterTerm.SelectedItem = searchRequest.SearchCondition;
                textBoxSearch.Text = searchRequest.SearchText;
            }


        }
        public void SetSearchCallback(Delegate d)
        {
            // Replaces any earlier delegate. Every later search reports through this one.
            _returnCallback = d;
        }
        #endregion

        #region private
        /// <summary>
        /// Returns the names of the families whose ids are in _familyIdHash. Null ids and
        /// non-family elements are skipped, and a null set gives an empty list. When the set is
        /// non-null, it needs _uiApp set through SetuiApp.
        /// </summary>
        public List<string> FormatFamilyNameList()
        {
            List<string> fSymbolFullyDefinedList = new List<string>();

            if (_familyIdHash != null)
            {
                Document doc = _uiApp.ActiveUIDocument.Document;

                foreach (ElementId id in _familyIdHash)
                {
                    if (id != null)
                    {
                        Element element = CollectorUtils.GetElement(doc, id);
                        if (element != null && element is Family)
                        {
                            Family family = element as Family;

                            fSymbolFullyDefinedList.Add(family.Name);
                        }
                    }
                }
            }

            return fSymbolFullyDefinedList;
        }

        /// <summary>
        /// Builds the assembly-mode pool from window element types. A FamilySymbol qualifies when
        /// its family reports 0 for FAMILY_ALLOW_CUT_WITH_VOIDS and the symbol has both
        /// GENERIC_WIDTH and GENERIC_HEIGHT, with at least one of them at 0.0001 or more in
        /// magnitude. Family ids go into a set, so several symbols of one family add that family
        /// only once.
        /// </summary>
        private HashSet<ElementId> GetAssembliesForReplace(ElementId categoryId)
        {
            HashSet<ElementId> hash = new HashSet<ElementId>();

            FilteredElementCollector collector = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
            // Only element types are collected, so entries are types such as FamilySymbol rather
            // than placed instances.
            IList<Element> allSymbollSamilies = collector.OfCategory(BuiltInCategory.OST_Windows).WhereElementIsElementType().ToElements();

            foreach (Element element in allSymbollSamilies)
            {
                if (element != null && element is FamilySymbol)
                {
                    var famSymb = element as FamilySymbol;
                    Family family = famSymb.Family;

                    // Families that lack this parameter are skipped, as are those that report a
                    // nonzero value.
                    Parameter paramSys = ParameterUtilsAc.GetParameter(family, BuiltInParameter.FAMILY_ALLOW_CUT_WITH_VOIDS);

                    if (paramSys != null)
                    {
                        int sys = paramSys.AsInteger();

                        if (sys == 0)
                        {
                            Parameter paramAFam = ParameterUtilsAc.GetParameter(famSymb, BuiltInParameter.GENERIC_WIDTH);
                            Parameter paramHFam = ParameterUtilsAc.GetParameter(famSymb, BuiltInParameter.GENERIC_HEIGHT);

                            // A missing parameter counts as 0 here. For example, width 3.0 with no
                            // height parameter passes the test below but then fails the null
                            // check. Width and height both at 0 are skipped.
                            double a = paramAFam != null ? paramAFam.AsDouble() : 0.0;
                            double h = paramHFam != null ? paramHFam.AsDouble() : 0.0;

                            if (Math.Abs(a) < 0.0001 && Math.Abs(h) < 0.0001)
                            {//not parametric family
                                continue;
                            }

                            if (paramAFam != null && paramHFam != null)
                            {
                                hash.Add(family.Id);
                            }

                        }
                    }

                }
            }

            return hash;
        }


        #endregion

        //event
        #region event
        #endregion
    }
}
