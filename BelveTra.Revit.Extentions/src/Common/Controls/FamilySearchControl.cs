/*
 * User control that gathers up to two filter criteria for families and passes them to
 * SearchManager together with a stored pool of family ids. The Initialize methods bind localized
 * option lists to the first group's combo boxes. The Filter button click then reads the selections
 * into a SearchRequestManager. The property setters store whatever set object the caller passes,
 * so the caller and this control share that same set.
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
    public partial class FamilySearchControl : UserControl
    {
        #region Contructor


        /// <summary>
        /// Creates the designer controls through InitializeComponent.
        /// </summary>
        public FamilySearchControl()
        {
            InitializeComponent();
        }

        #endregion
    //prop
        #region
        public HashSet<string> SearchTypes
        {
            get { return _searchTypes; }
            set { _searchTypes = value; }
        }
        private HashSet<string> _searchTypes = null;

        public HashSet<string> SearchCondition
        {
            get { return _searchCondition; }
            set { _searchCondition = value; }
        }
        private HashSet<string> _searchCondition = null;

        /// <summary>
        /// Pool of ids that the click handler hands to SearchManager and that FormatFamilyNameList
        /// reads; null until a caller assigns it.
        /// </summary>
        public HashSet<ElementId> FamilyIdHash
        {
            get { return _familyIdHash; }
            set { _familyIdHash = value; }
        }
        private HashSet<ElementId> _familyIdHash = null;

        private UIApplication _uiApp = null;

        #endregion

    //public
        #region
        public void InitializeDefaultSearchTypes()
        {
            // This replaces any set assigned through SearchTypes. The combo box is bound to a new
            // list made by ToList, so later changes to the set do not show in it.
            _searchTypes = new HashSet<string>();
            _searchTypes.Add(Localization.GetString("comboBoxItemSearchControlSearchFamilyName"));

            this.comboBoxSearchType.DataSource = _searchTypes.ToList();
        }

        public void InitializeDefaultSearchCondition()
        {
            // If two keys resolve to the same text, the set keeps only one of them, and the combo
            // box shows fewer than eight conditions.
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
        }

        private void buttonSearch_Click(object sender, EventArgs e)
        {
            // SelectedItem.ToString() is called on both first-group combo boxes, so each must have
            // a selection; binding the lists in the Initialize methods provides one.
            SearchRequestManager searchRequest = new SearchRequestManager();

            searchRequest.SearchType = this.comboBoxSearchType.SelectedItem.ToString();
            searchRequest.SearchCondition = this.comboBoxFilterTerm.SelectedItem.ToString();
            searchRequest.SearchText = this.textBoxSearch.Text;

            // The And values are copied only when the second text box holds at least one
            // character; otherwise the And properties stay null.
            if (this.textBoxSearchAnd.Text.Length > 0)
            {
                searchRequest.SearchTypeAnd = this.comboBoxSearchTypeAnd.SelectedItem.ToString();
                searchRequest.SearchConditionAnd = this.comboBoxFilterTermAnd.SelectedItem.ToString();
                searchRequest.SearchTextAnd = this.textBoxSearchAnd.Text;
            }


            SearchManager searchManager = new SearchManager(_familyIdHash, searchRequest, _uiApp);

            //fiter familys
            HashSet<ElementId> hash = searchManager.Search();

            // A null result from Search is replaced by an empty set.
            if (hash != null)
            {
            }
            else
            {
                hash = new HashSet<ElementId>();
            }
        }

        public void SetSearchCallback(Delegate d)
        {
        }
        #endregion

        #region private
        /// <summary>
        /// Returns the names of the families whose ids are in _familyIdHash, in set order. Null
        /// ids, and ids that do not resolve to a Family, are skipped. A null set gives an empty
        /// list. When the set is non-null, the document is read from _uiApp's active UI document.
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
        #endregion

        //event
        #region event
        #endregion
    }
}
