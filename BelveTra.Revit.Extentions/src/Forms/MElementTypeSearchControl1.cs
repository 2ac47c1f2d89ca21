/*
 * A WinForms user control that takes a search field, a match condition and a text from the user,
 * runs a search over a set of element ids in a Revit document, and hands the result to a delegate
 * supplied by the caller. Before the Filter button or SearchBySearchRequest is used, callers must
 * set the callback, the UI application and the document, fill the combo boxes through the two
 * InitializeDefault methods, and supply the id set. FilterAssemblys switches the searched set from
 * that id set to families collected from the document's window types. Every search branch reports
 * through the delegate, and a null search result is replaced by an empty set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.Extentions.Forms
{
    public partial class MElementTypeSearchControl1 : System.Windows.Forms.UserControl
    {
        private HashSet<string> _searchTypes;
        private HashSet<string> _searchCondition;
        private HashSet<ElementId> _familyIdHash;
        /// <summary>
        /// Invoked through DynamicInvoke with three arguments in this order: the result set, the
        /// request and a show-message flag. The delegate's parameter list must accept exactly
        /// these, or DynamicInvoke throws.
        /// </summary>
        private Delegate _returnCallback;
        /// <summary>
        /// Stored for GetAssembliesForReplace, which both search paths call when FilterAssemblys is
        /// true.
        /// </summary>
        private ElementId _assemblyCategoryId;
        private UIApplication _uiApp;
        private Document _document;
        public MElementTypeSearchControl1()
        {
            InitializeComponent();
            if (!DesignMode)
            {
                Ac.Mui.Localization.SetControlsText(this);
            }
        }
        /// <summary>
        /// When true, both search paths ignore _familyIdHash and search the families returned by
        /// GetAssembliesForReplace instead. Defaults to false.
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
        /// Replaces any earlier set with the two localized entries and binds a ToList copy to the
        /// combo box, so later edits to the hash set do not reach the list. The default selection
        /// matches because the same localization key returns a string equal to the bound item.
        /// </summary>
        public void InitializeDefaultSearchTypes()
        {
            _searchTypes = new HashSet<string>();

            _searchTypes.Add(Ac.Mui.Localization.GetString("comboBoxItemSearchControlSearchFamilyName"));
            _searchTypes.Add(Ac.Mui.Localization.GetString("comboBoxItemSearchControlSearchFamilyTypeName"));

            comboBoxSearchType.DataSource = _searchTypes.ToList();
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
            _familyIdHash = fh;
        }

        public void SetAssemblyCategoryId( ElementId categoryId)
        {
            _assemblyCategoryId = categoryId;
        }

        /// <summary>
        /// Same pattern as the search types, with eight conditions and "contains" as the default.
        /// Call it before the Filter button is used, because buttonSearch_Click calls ToString on
        /// SelectedItem.
        /// </summary>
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

            comboBoxFilterTerm.DataSource = _searchCondition.ToList();
            comboBoxFilterTerm.SelectedItem = Ac.Mui.Localization.GetString("comboBoxItemSearchContains");
        }

        /// <summary>
        /// Builds a request from the three inputs, and showMessage is true on every branch. Without
        /// the assembly filter, blank or whitespace text skips the search and returns the whole
        /// _familyIdHash unchanged. Otherwise the text is searched with MElementTypeSearchManager.
        /// The assembly branch searches even blank text, and it uses MSearchManager.
        /// </summary>
        private void buttonSearch_Click(object sender, EventArgs e)
        {
            bool showMessage = true;
            MSearchRequestManager searchRequest = new MSearchRequestManager();
            searchRequest.SearchType = comboBoxSearchType.SelectedItem.ToString();
            searchRequest.SearchCondition = comboBoxFilterTerm.SelectedItem.ToString();
            searchRequest.SearchText = textBoxSearch.Text;

            if (!(FilterAssemblys))
            {
                if (!(string.IsNullOrWhiteSpace(searchRequest.SearchText)))
                {
                    MElementTypeSearchManager searchManager = new MElementTypeSearchManager(_familyIdHash, searchRequest, _uiApp, _document);
                    HashSet<ElementId> searchResult = searchManager.Search();
                    if (searchResult != null)
                    {
                        _returnCallback.DynamicInvoke(searchResult, searchRequest, showMessage);
                    }
                    else
                    {
                        searchResult = new HashSet<ElementId>();
                        _returnCallback.DynamicInvoke(searchResult, searchRequest, showMessage);
                    }
                }
                else
                {
                    _returnCallback.DynamicInvoke(_familyIdHash, searchRequest, showMessage);
                }
            }
            else
            {
                HashSet<ElementId> assembliesCategory = GetAssembliesForReplace(_assemblyCategoryId);
                MSearchManager searchManager = new MSearchManager(assembliesCategory, searchRequest, _uiApp, _document);
                HashSet<ElementId> searchResult = searchManager.Search();
                if (searchResult != null)
                {
                    _returnCallback.DynamicInvoke(searchResult, searchRequest, showMessage);
                }
                else
                {
                    searchResult = new HashSet<ElementId>();
                    _returnCallback.DynamicInvoke(searchResult, searchRequest, showMessage);
                }
            }
        }

        /// <summary>
        /// Runs a request built elsewhere, then copies its type, condition and text into the inputs
        /// so the control shows what was searched. Unlike the button path, blank text is still
        /// searched, and the id hash goes through MSearchManager. The showMessage argument reaches
        /// the callback only when the non-assembly search returns null; every other branch passes
        /// true.
        /// </summary>
        public void SearchBySearchRequest(MSearchRequestManager searchRequest,bool showMessage=true)
        {
            if (!(FilterAssemblys))
            {
                MSearchManager searchManager = new MSearchManager(_familyIdHash, searchRequest, _uiApp, _document);
                HashSet<ElementId> searchResult = searchManager.Search();
                if (searchResult != null)
                {
                    _returnCallback.DynamicInvoke(searchResult, searchRequest, true);
                }
                else
                {
                    searchResult = new HashSet<ElementId>();
                    _returnCallback.DynamicInvoke(searchResult, searchRequest, showMessage);
                }

                // Writing the request back after the callback means the inputs show the request
                // once the results have been delivered.
                comboBoxSearchType.SelectedItem = searchRequest.SearchType;
                comboBoxFilterTerm.SelectedItem = searchRequest.SearchCondition;
                textBoxSearch.Text = searchRequest.SearchText;
            }
            else
            {
                HashSet<ElementId> assembliesCategory = GetAssembliesForReplace(_assemblyCategoryId);
                MSearchManager searchManager = new MSearchManager(assembliesCategory, searchRequest, _uiApp, _document);
                HashSet<ElementId> searchResult = searchManager.Search();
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

        /// <summary>
        /// Must be called before either search path, since both invoke the stored delegate with no
        /// null check.
        /// </summary>
        public void SetSearchCallback(Delegate d)
        {
            _returnCallback = d;
        }

        /// <summary>
        /// Resolves each id in _familyIdHash against the active UI document, not _document, and
        /// collects the names of those that are Family elements. Null ids and ids that resolve to
        /// other element types are skipped. Names follow the hash set's enumeration order, and a
        /// null hash gives an empty list.
        /// </summary>
        public List<string> FormatFamilyNameList()
        {
            List<string> list = new List<string>();
            if (_familyIdHash != null)
            {
                Document document = _uiApp.ActiveUIDocument.Document;

                foreach (ElementId id in _familyIdHash)
                {
                    if (id != null)
                    {
                        Element element = CollectorUtils.GetElement(document, id);
                        if (element != null && element is Family)
                        {
                            Family f = element as Family;
                            list.Add(f.Name);
                        }
                    }

                }

            }
            return list;
        }

        /// <summary>
        /// Scans every window element type in the active document and returns the ids of their
        /// families, not of the types. Several qualifying types of one family add a single id,
        /// because the result is a HashSet.
        /// </summary>
        private HashSet<ElementId> GetAssembliesForReplace(ElementId categoryId)
        {

            HashSet<ElementId> assemblyTypeId = new HashSet<ElementId>();

            FilteredElementCollector collector = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);

            IList<Element> allElement = collector.OfCategory(BuiltInCategory.OST_Windows).WhereElementIsElementType().ToElements();

            Dictionary<ElementId, Family> dictForAssembly = new Dictionary<ElementId, Family>();

            foreach (Element e in allElement)
            {
                if (e != null && e is FamilySymbol)
                {
                    FamilySymbol fs = e as FamilySymbol;
                    Family f = fs.Family;
                    // Only families whose cut-with-voids parameter exists and reads 0 are examined
                    // further.
                    Parameter param = ParameterUtilsAc.GetParameter(f, BuiltInParameter.FAMILY_ALLOW_CUT_WITH_VOIDS);
                    if (param != null)
                    {

                        int val = param.AsInteger();
                        if (val == 0)
                        {
                            Parameter fmLength = ParameterUtilsAc.GetParameter(f, BuiltInParameter.FAMILY_HEIGHT_PARAM);
                            Parameter fmWidth = ParameterUtilsAc.GetParameter(f, BuiltInParameter.FAMILY_WIDTH_PARAM);

                            Parameter fsLength = ParameterUtilsAc.GetParameter(fs, BuiltInParameter.FAMILY_HEIGHT_PARAM);
                            Parameter fsWidth = ParameterUtilsAc.GetParameter(fs, BuiltInParameter.FAMILY_WIDTH_PARAM);

                            // A height or width parameter missing from the type counts as 0 in the
                            // zero test below.
                            double valLength = fsLength != null ? fsLength.AsDouble() : 0;
                            double valWidth = fsWidth != null ? fsWidth.AsDouble() : 0;

                            // A type is skipped only when both sizes are within 0.0001 of zero.
                            // For example, height 0 with width 3 passes this test.
                            if (Math.Abs(valLength) < 0.0001 && Math.Abs(valWidth) < 0.0001)
                            {
                                continue;
                            }

                            // A type that passed the zero test is still left out unless it has
                            // both the height and the width parameter. A missing height with width
                            // 3 therefore adds nothing.
                            if (fsLength != null && fsWidth != null)
                            {
                                assemblyTypeId.Add(f.Id);
                            }

                        }
                    }
                }
            }
            return assemblyTypeId;
        }
    }
}
