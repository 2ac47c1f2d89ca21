/*
 * Holds one sort-mark configuration for a category and target parameter: the group, number,
 * sub-number, sort and mark parameter lists, element filters, flags and a length tolerance. The
 * configuration is saved to and loaded from XML with XmlSerializer, under a file name built from
 * the category and parameter, and Load can copy a per-category default file into place. The class
 * builds the parameter lists each tab may offer from the element's parameters plus predefined
 * ones. Sorting along model curves needs SetData first; PickSortCurves then records a mark per
 * element, which GetPickSortCurvesDataMark and CorrectTableData use later. SMConfigMark copies its
 * mark parts into a row of WinForms controls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Repository.Configuration.Interfaces;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Controls;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using Ac.Mui;
using Ac.ProgressBar;
using Control = System.Windows.Forms.Control;
using Element = Autodesk.Revit.DB.Element;
using TextBox = System.Windows.Forms.TextBox;
using static BelveTra.Utilities.CollectionUtils;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config
{
    /// <summary>
    /// XmlSerializer writes the public read/write fields and properties of this class and skips the
    /// members marked XmlIgnore, so those members come back with their initializer values after
    /// loading.
    /// </summary>
    [Serializable]
    public class SMConfig : IConfiguration
    {
        private SmConfigType _type = SmConfigType.Marking;

        public SmConfigType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// The default name stays in use until it is set, and GetConfigurationFileName adds ".xml"
        /// to it.
        /// </summary>
        private string _configurationName = "WEEE";
        private string _configurationGUID = "";

        /// <summary>
        /// ConfigurationGUID and GUID read and write the same field, so setting either one changes
        /// both. XmlSerializer writes both, and on reading each setter stores into that one field.
        /// </summary>
        public string ConfigurationGUID
        {
            get { return _configurationGUID; }
            set { _configurationGUID = value; }
        }

        public string GUID
        {
            get { return _configurationGUID; }
            set { _configurationGUID = value; }
        }

        public string ConfigurationName
        {
            get { return _configurationName; }
            set { _configurationName = value; }
        }

        private bool _descendingSort;

        public bool DescendingSort
        {
            get { return _descendingSort; }
            set { _descendingSort = value; }
        }

        /// <summary>
        /// Mark has no field initializer and is assigned in the parameterless constructor, which
        /// XmlSerializer also calls, so code that reads Mark, such as AvailableParametersForMark,
        /// finds an instance.
        /// </summary>
        public SMMark Mark;

        /// <summary>
        /// Each tab has its own list. FixAndRemoveNonAvailableParams prunes them against the
        /// available lists, and AddAllTabsParameters merges all four.
        /// </summary>
        public SMParameters ParamsGroupBy = new SMParameters();

        public SMParameters ParamsNumberBy = new SMParameters();

        public SMParameters ParamsSubNumberBy = new SMParameters();

        public SMParameters ParamsSortBy = new SMParameters();

        public string CategoryName = "Unknown";

        /// <summary>
        /// Stays -1 unless the category constructor runs. GetBuildInParameters compares it with
        /// built-in category values to decide whether to offer instance length.
        /// </summary>
        public int CategoryId = -1;

        private SMParameter _configurationParameter;

        public SMParameter ConfigurationParameter
        {
            get { return _configurationParameter; }
            set { _configurationParameter = value; }
        }

        private bool _excludeVoidElements;

        public bool ExcludeVoidElements
        {
            get { return _excludeVoidElements; }
            set { _excludeVoidElements = value; }
        }

        /// <summary>
        /// The constructor replaces this instance with one created with the owning configuration.
        /// </summary>
        public SMEnums Enums = new SMEnums();

        public bool DoNotNumberTheOnlyItemInGroup = false;

        public bool DoNotSubNumberTheOnlyItemInGroup = true;

        public bool NonCompactSorting = false;

        public bool UseProjectUnitRounding = false;

        public bool ClearSortingDataForElements = false;

        public bool KeepMarkValue = false;

        private List<SMFilter> _elementsFilter;

        /// <summary>
        /// Reading this property changes the list. Each read removes entries whose FilterByGuid and
        /// FilterCriteriaGuid are both blank. If more than three entries remain, the whole list is
        /// emptied rather than trimmed. Example: five filled entries are cleared and become three
        /// new SMFilter slots, while two filled entries plus one blank entry keep the two and add
        /// one new slot.
        /// </summary>
        public List<SMFilter> ElementsFilter
        {
            get
            {
                if (!_elementsFilter.IsNullOrEmptyIList())
                {
                    _elementsFilter.RemoveAll(x => string.IsNullOrWhiteSpace(x.FilterByGuid) && string.IsNullOrWhiteSpace(x.FilterCriteriaGuid));
                }
                // On a null list the null-conditional comparison is false, so only a real list
                // with more than three entries is cleared.
                if (_elementsFilter?.Count > 3)
                {
                    _elementsFilter.Clear();
                }
                // The getter always returns exactly three slots. A null, empty or short list is
                // padded with new SMFilter instances, and any entries that were kept stay first.
                if (_elementsFilter.IsNullOrEmptyIList() || _elementsFilter.Count < 3)
                {
                    _elementsFilter = (_elementsFilter ?? new List<SMFilter>()).Concat(new List<SMFilter>()
                    {
                        new SMFilter(),
                        new SMFilter(),
                        new SMFilter()
                    }).Take(3).ToList();
                }
                return _elementsFilter;
            }
            set
            {
                // The value is stored as given; the trimming and padding happen on the next read.
                _elementsFilter = value;
            }
        }

        /// <summary>
        /// PredefinedParameters is not serialized, so a loaded configuration gets a fresh instance.
        /// DeSerialize and Load therefore set ParameterSortMark.InternalName again after reading.
        /// </summary>
        [XmlIgnore]
        public SMPredefinedParameters PredefinedParameters = new SMPredefinedParameters();

        [XmlIgnore]
        public SMNumberingType NumberingType = SMNumberingType.Standard;

        /// <summary>
        /// Maximum distance between an element's location point and its projection on a sort curve
        /// for the element to belong to that curve. The value is in API length units, and SetData
        /// raises it to at least 10 mm.
        /// </summary>
        public double Toleration;

        [XmlIgnore]
        public static string ElementDataParameterName = "BID_SortMark_Data";

        /// <summary>
        /// Stays null until PickSortCurves runs. GetElementFromRvt and CorrectTableData check for
        /// null, and the lookup methods catch the exception a null list raises.
        /// </summary>
        [XmlIgnore]
        public List<SortCurvesData> SortCurves;

        /// <summary>
        /// Only read by AvailableParametersForSortBy, where it decides whether the model-lines
        /// parameter is offered.
        /// </summary>
        [XmlIgnore]
        private bool _setSortByLines = false;

        /// <summary>
        /// Set by SetData. Until then GetElementFromRvt, SetTolerationText and SetToleration fail
        /// inside their catch blocks and do nothing useful.
        /// </summary>
        [XmlIgnore]
        private DocumentContainer _docH;

        public SMConfig()
        {
            this.Enums = new SMEnums(this);

            Mark = new SMMark();

            // Each new configuration gets a fresh GUID. During deserialization this value is
            // replaced by the stored GUID if the XML contains one.
            _configurationGUID = Guid.NewGuid().ToString();
        }


        /// <summary>
        /// The parameter name set here is what GetName uses to build the file name. Example:
        /// category "Walls" and parameter "Mark" lead to the file name ending
        /// "SMConfig-Walls-Mark.xml".
        /// </summary>
        public SMConfig(Category category, string parameterName) : this()
        {
            PredefinedParameters.ParameterSortMark.InternalName
                = parameterName;

            CategoryName = category.Name;
            CategoryId = category.Id.IntegerValue;
        }

        public string GetConfigurationFileName()
        {
            return GetConfigurationFileName(ConfigurationName);
        }

        /// <summary>
        /// The name is used as given, with ".xml" appended, so "Set A" becomes "Set A.xml".
        /// </summary>
        public string GetConfigurationFileName(string configName)
        {
            return configName + ".xml";
        }

        /// <summary>
        /// The pattern is not anchored and its dots are unescaped, so they match any character. The
        /// greedy Category group puts the split at the last hyphen before ".xml". Example:
        /// "CCS.Compact.SortMark.Config.SMConfig-Walls-Mark.xml" gives "Mark", while a parameter
        /// "Mark-A" would yield only "A". A name that does not match, or any regex exception,
        /// returns "".
        /// </summary>
        public static string GetParameterNameFormFileName(string fileName)
        {
            var parameterName = "";

            try
            {
                try
                {
                    var regex = new Regex("CCS.(?<CompactMode>.*).SortMark.Config.SMConfig-(?<Category>.*)-(?<ParameterName>.*)\\.xml");
                    var matches = regex.Matches(fileName);

                    // Only the first match is used, because the loop returns on its first pass.
                    foreach (Match nextMatch in matches)
                    {
                        return nextMatch.Groups["ParameterName"].Value;
                    }
                }
                catch
                {
                     // ignored
                }

            }
            catch
            {
                 // ignored
            }

            return parameterName;
        }

        /// <summary>
        /// Three patterns are tried in order and the first match wins. The first expects category,
        /// parameter and extra text, so "...SMConfig-Walls-Mark-Extra.xml" gives "Mark". The second
        /// expects category and parameter, so "...SMConfig-Walls-Mark.xml" gives "Mark". The last
        /// takes everything after the first hyphen of the bare file name, so "x-Walls-Mark.xml"
        /// gives "Walls-Mark".
        /// </summary>
        public static string GetParameterNameFormFileNameWAllPlus(string fileName)
        {
            var parameterName = "";

            try
            {
                try
                {
                    // With only one hyphen after "SMConfig-", this three-group pattern cannot
                    // match, and the second pattern handles that case.
                    var regex = new Regex("PelreLia.Revit.BID.SortMark.Config.SMConfig-(?<Category>.*)-(?<ParameterName>.*)-(?<AdditionalText>.*)\\.xml");
                    var matches = regex.Matches(fileName);

                    foreach (Match nextMatch in matches)
                    {
                        return nextMatch.Groups["ParameterName"].Value;
                    }

                    regex = new Regex("PelreLia.Revit.BID.SortMark.Config.SMConfig-(?<Category>.*)-(?<ParameterName>.*)\\.xml");
                    matches = regex.Matches(fileName);

                    foreach (Match nextMatch in matches)
                    {
                        return nextMatch.Groups["ParameterName"].Value;
                    }
                }
                catch
                {
                    // ignored
                }

                try //old version
                {
                    // This pattern runs on Path.GetFileName, unlike the earlier ones, so hyphens
                    // in folder names cannot be captured.
                    var regex = new Regex("-(?<ParameterName>.*)\\.xml");
                    var matches = regex.Matches(Path.GetFileName(fileName));

                    foreach (Match nextMatch in matches)
                    {
                        return nextMatch.Groups["ParameterName"].Value;
                    }
                }
                catch
                {
                    // ignored
                }
            }
            catch
            {
                // ignored
            }

            return parameterName;
        }

        /// <summary>
        /// FileMode.Create overwrites an existing file. The empty namespace mapping keeps xmlns
        /// attributes off the root element, the same as Serialize.
        /// </summary>
        public void Save(string fullPath)
        {
            var xmlNameSpace = new XmlSerializerNamespaces();
            xmlNameSpace.Add("", "");
            var s = new XmlSerializer(typeof(SMConfig));

            var stream = new FileStream(fullPath, FileMode.Create);

            s.Serialize(stream, this, xmlNameSpace);

            stream.Close();
        }

        /// <summary>
        /// The group-by list is checked against the number-by list, which holds the same entries as
        /// AvailableParametersForGroupBy. Mark is checked against the full list (onlyUsedParams
        /// false), so mark parameters that no tab uses are kept if the element has them.
        /// </summary>
        public void FixAndRemoveNonAvailableParams(SMParameters smParams)
        {
            ParamsGroupBy.FixAndRemoveNonAvailable(AvailableParametersForNumberBy(smParams));
            ParamsNumberBy.FixAndRemoveNonAvailable(AvailableParametersForNumberBy(smParams));
            ParamsSubNumberBy.FixAndRemoveNonAvailable(AvailableParametersForNumberBy(smParams));
            ParamsSortBy.FixAndRemoveNonAvailable(AvailableParametersForSortBy(smParams));
            Mark.FixAndRemoveNonAvailable(AvailableParametersForMark(smParams, false));
        }

        public SMParameters AvailableParametersForGroupBy(SMParameters elementParams)
        {
            var ret = new SMParameters();

            ret.AddRange(elementParams);

            ret.Add(PredefinedParameters.ParameterLevelName);
            ret.Add(PredefinedParameters.ParameterLevelNumber);
            ret.Add(PredefinedParameters.ParameterLevelElevation);
            ret.Add(PredefinedParameters.ParameterHostLevel);

            return ret;
        }

        public SMParameters AvailableParametersForNumberBy(SMParameters elementParams)
        {
            var ret = new SMParameters();

            ret.AddRange(elementParams);

            ret.Add(PredefinedParameters.ParameterLevelName);
            ret.Add(PredefinedParameters.ParameterLevelNumber);
            ret.Add(PredefinedParameters.ParameterLevelElevation);
            ret.Add(PredefinedParameters.ParameterHostLevel);

            return ret;
        }

        /// <summary>
        /// Beyond the number-by set, this adds positive and negative X, Y and Z positions, and the
        /// model-lines entry only after SetSortByLines(true).
        /// </summary>
        public SMParameters AvailableParametersForSortBy(SMParameters elementParams)
        {
            var ret = new SMParameters();

            ret.AddRange(elementParams);

            ret.Add(PredefinedParameters.ParameterLevelName);
            ret.Add(PredefinedParameters.ParameterLevelNumber);
            ret.Add(PredefinedParameters.ParameterLevelElevation);

            ret.Add(PredefinedParameters.ParameterPositionX);
            ret.Add(PredefinedParameters.ParameterPositionMinusX);

            ret.Add(PredefinedParameters.ParameterPositionY);
            ret.Add(PredefinedParameters.ParameterPositionMinusY);

            ret.Add(PredefinedParameters.ParameterPositionZ);
            ret.Add(PredefinedParameters.ParameterPositionMinusZ);

            if (_setSortByLines)
            {
                ret.Add(PredefinedParameters.ParameterByModelLines);
            }

            ret.Add(PredefinedParameters.ParameterHostLevel);

            return ret;
        }

        /// <summary>
        /// With onlyUsedParams the result holds the sort-mark number and every parameter used on
        /// the four tabs. Without it, the result holds the element parameters, the level entries,
        /// the number and the host level. In both cases the sub-number is added for structural
        /// sub-numbering. If any mark part is calculated, the tab parameters are merged in at the
        /// end, and entries already present are not added twice.
        /// </summary>
        public SMParameters AvailableParametersForMark(SMParameters elementParams, bool onlyUsedParams)
        {
            var ret = new SMParameters();
            if (onlyUsedParams)
            {
                ret.Add(PredefinedParameters.ParameterSortMarkNumber);

                ret = AddAllTabsParameters(ret);

                if (NumberingType == SMNumberingType.StructuralSubnumberingAndMarking)
                {
                    ret.Add(PredefinedParameters.ParameterSortMarkSubNumber);
                }
            }
            else
            {
                ret.AddRange(elementParams);

                ret.Add(PredefinedParameters.ParameterLevelName);
                ret.Add(PredefinedParameters.ParameterLevelNumber);
                ret.Add(PredefinedParameters.ParameterLevelElevation);

                ret.Add(PredefinedParameters.ParameterSortMarkNumber);

                ret.Add(PredefinedParameters.ParameterHostLevel);

                if (NumberingType == SMNumberingType.StructuralSubnumberingAndMarking)
                {
                    ret.Add(PredefinedParameters.ParameterSortMarkSubNumber);
                }
            }

            if (Mark.Any(x => x.Parameter.Type == SMParameter.ParameterType.Calculated))
            {
                ret = AddAllTabsParameters(ret);
            }

            return ret;
        }

        /// <summary>
        /// Changes the passed list and returns that same instance. AddRangeIfNotContains skips
        /// entries already present, so order runs group, number, sub-number, then sort.
        /// </summary>
        private SMParameters AddAllTabsParameters(SMParameters smParameters)
        {
            smParameters.AddRangeIfNotContains(ParamsGroupBy);
            smParameters.AddRangeIfNotContains(ParamsNumberBy);
            smParameters.AddRangeIfNotContains(ParamsSubNumberBy);
            smParameters.AddRangeIfNotContains(ParamsSortBy);
            return smParameters;
        }

        /// <summary>
        /// Function and structural usage count as configurable only when they carry a display-name
        /// postfix. Every other parameter is configurable when Enums holds a key for its ID.
        /// </summary>
        public bool IsConfigurableParameter(SMParameter param)
        {
            if (param.ID() == PredefinedParameters.ParameterFunction.ID()
                || param.ID() == PredefinedParameters.ParameterStructuralUsage.ID())
            {
                return !string.IsNullOrWhiteSpace(param.DisplayNamePostfix);
            }

            return Enums.ContainsKey(param.ID());
        }

        /// <summary>
        /// The set depends on numbering type and category. Example: a structural column configured
        /// for StructuralMarking gets material type and usage, the family, type, id, host and space
        /// entries, and instance length. A wall sub-numbering configuration gets Function plus the
        /// common entries.
        /// </summary>
        public SMParameters GetBuildInParameters()
        {
            var ret = new SMParameters();

            if (NumberingType == SMNumberingType.StructuralSubnumberingAndMarking || NumberingType == SMNumberingType.StructuralMarking)
            {
                ret.Add(PredefinedParameters.ParameterStructuralMaterialType);
                ret.Add(PredefinedParameters.ParameterStructuralUsage);
            }

            if (NumberingType == SMNumberingType.WallSubnumberingAndMarking)
            {
                ret.Add(PredefinedParameters.ParameterFunction);
            }

            ret.Add(PredefinedParameters.ParameterFamilyName);
            ret.Add(PredefinedParameters.ParameterTypeName);
            ret.Add(PredefinedParameters.ParameterElementId);
            ret.Add(PredefinedParameters.ParameterElementUniqueId);

            ret.Add(PredefinedParameters.ParameterHostFamilyName);
            ret.Add(PredefinedParameters.ParameterHostTypeName);
            ret.Add(PredefinedParameters.ParameterHostMark);
            ret.Add(PredefinedParameters.ParameterHostOffset);
            ret.Add(PredefinedParameters.ParameterHostElementId);

            ret.Add(PredefinedParameters.ParameterSpaceName);
            ret.Add(PredefinedParameters.ParameterSpaceNumber);
            ret.Add(PredefinedParameters.ParameterSpaceZoneName);

            if (CategoryId == (int)BuiltInCategory.OST_Columns ||
                CategoryId == (int)BuiltInCategory.OST_StructuralColumns)
            {
                ret.Add(PredefinedParameters.ParameterInstanceLenght);
            }

            return ret;
        }


        /// <summary>
        /// Earlier picks are discarded, then the user picks curves until GetElementFromRvt returns
        /// something other than a ModelCurve, which ends the loop. A curve picked twice is ignored.
        /// For each new curve, elements whose projection lies within Toleration are ordered by the
        /// distance from the curve's start point to their projection. An element near several
        /// curves gets an entry under each of them.
        /// </summary>
        public void PickSortCurves(List<Element> elements)
        {
            Progress.Hide();

            SortCurves = new List<SortCurvesData>();

            while (true)
            {
                if (GetElementFromRvt() is not ModelCurve curveElement)
                {
                    break;
                }

                var existingResult = SortCurves.Where(item => item.CurveElement.UniqueId == curveElement.UniqueId);
                if (existingResult.Count() == 0)
                {
                    var curve = curveElement.GetLocationCurveCurve();

                    var item = new SortCurvesData(curveElement, null);
                    SortCurves.Add(item);
                    // The item was just appended, so its index is Count - 1. The third curve
                    // picked gets 2.
                    var curveSortId = SortCurves.IndexOf(item);

                    item.Elements = new List<ElementData>();
                    var startPoint = CurveUtils.GetEndPoint(curve, 0);
                    var childElements = elements
                        .Select(item => new
                        {
                            item,
                            lp = item.GetLocationPointPoint()
                        })
                        .Select(a => new
                        {
                            a,
                            pp = curve.GetPointProjected(a.lp)
                        })
                        .Select(a => new
                        {
                            a,
                            dist = a.a.lp != null && a.pp != null
                                ? a.a.lp.DistanceTo(a.pp)
                                : Toleration * 2
                        })
                        .Select(a => new
                        {
                            a,
                            distFromStart = startPoint != null && a.a.pp != null
                                ? startPoint.DistanceTo(a.a.pp)
                                : Toleration * 2
                        })
                        .OrderBy(a => a.distFromStart)
                        .Where(a => a.a.dist <= Toleration)
                        .Select(a => a.a.a.a.item);
                    // Starts at -1 so the first element along the curve gets 0.
                    var grN = -1;
                    foreach (var el in childElements)
                    {
                        grN++;
                        var ed = new ElementData();
                        ed.Element = el;
                        ed.ElementUID = el.UniqueId;
                        // Curve 2, seventh element (index 6) gives "00002-00006". The fixed
                        // five-digit width keeps string order equal to numeric order up to 99999.
                        ed.SMmark = curveSortId.ToString("00000") + "-" + grN.ToString("00000");
                        // The ordering mark is padded the same way, without the separator.
                        ed.OrderingMark = $"{curveSortId:00000}{grN:00000}";
                        item.Elements.Add(ed);
                    }
                }
            }

            Progress.Show(false);
        }

        /// <summary>
        /// Clears the selection, then selects the curves already picked so the user can see them.
        /// The view is refreshed before prompting with a filter built from this configuration. Any
        /// exception, or a pick that is not a ModelCurve, returns null, which ends the loop in
        /// PickSortCurves.
        /// </summary>
        public Element GetElementFromRvt()
        {
            try
            {
                _docH.ActiveUiDocument.ClearSelection();
                if (SortCurves != null)
                {
                    var elementIds = new List<ElementId>();
                    foreach (var scItem in SortCurves)
                    {
                        if (scItem?.CurveElement != null)
                        {
                            elementIds.Add(scItem.CurveElement.Id);
                        }
                    }

                    _docH.ActiveUiDocument.SelectElements(elementIds, false);
                }

                _docH.ActiveUiDocument.RegenerateWithRefreshActiveView();

                var element = _docH.ActiveUiDocument.PromptUserToSelectInModel(ObjectType.Element,
                    new SMModelCurvesFilter(this),
                    Localization.GetString("messageSelectModelCurveMany"), false);

                if (element != null && element is ModelCurve)
                {
                    return element;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Must run before picking curves or editing the tolerance, because those steps use the
        /// stored document container. A fresh configuration with Toleration 0 is raised to 10 mm
        /// converted to API units; larger values are kept.
        /// </summary>
        public void SetData(DocumentContainer docH)
        {
            _docH = docH;
            var minToleration = 10d.DUT_MILLIMETERS_ToApi();
            if (Toleration <= minToleration)
            {
                Toleration = minToleration;
            }
        }

        /// <summary>
        /// Searches every curve's element list by UniqueId. The curves are searched in pick order,
        /// so an element recorded on several curves gets the mark from the earliest picked curve.
        /// It returns null when the element is not found or SortCurves is null.
        /// </summary>
        public string GetPickSortCurvesDataMark
            (Element element, bool forOrdering)
        {
            try
            {
                var elData = SortCurves.SelectMany(item => item.Elements, (item, item1) => new {item, item1})
                    .Where(a => a.item1.ElementUID == element.UniqueId).Select(a => a.item1);
                var elementData = elData.FirstOrDefault();
                if (elementData != null)
                {
                    return forOrdering
                        ? elementData.OrderingMark
                        : elementData.SMmark;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return null;
        }


        /// <summary>
        /// Matches by UniqueId and returns null when no entry matches or SortCurves is null.
        /// </summary>
        public SortCurvesData GetPickSortCurvesDataItem
            (Element modelCurve)
        {
            try
            {
                var curveData = SortCurves.Where(item => item.CurveElement.UniqueId == modelCurve.UniqueId);

                var curveDataItem = curveData.FirstOrDefault();
                if (curveDataItem != null)
                {
                    return curveDataItem;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Runs only after curves were picked and when exactly one parameter is passed. It deletes
        /// the table rows whose column for that parameter, named by its ID, is null.
        /// </summary>
        public void CorrectTableData(ref DataTable table, SMParameters smParameters)
        {
            try
            {
                if (SortCurves != null && smParameters.Count == 1)
                {
                    var filterExpression = "[" + smParameters[0].ID().Value + "] IS NULL";
                    var dataView = new DataView(table, filterExpression, "",
                        DataViewRowState.CurrentRows);

                    var rowsCount = dataView.Count;
                    // Deleted rows leave the filtered view, so deleting index 0 Count times, with
                    // Count read beforehand, removes every matching row.
                    for (var rowI = 0; rowI < rowsCount; rowI++)
                    {
                        dataView.Delete(0);
                    }

                    // Commits the deletions so the rows are removed from the table itself, not
                    // just marked as deleted.
                    table.AcceptChanges();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows Toleration in the document's display units. Nothing is shown if SetData has not
        /// been called, because the exception is swallowed.
        /// </summary>
        public void SetTolerationText(ref SMParameterCollector smParameterCollector)
        {
            try
            {
                smParameterCollector.tbTolerance.Text
                    = MyUnit.ConvertLengthFromApiToVisibleStringValue
                        (Toleration, _docH.Doc, false, null, -1d);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// If the text cannot be converted, Toleration keeps its previous value. No minimum is
        /// applied here; only SetData enforces the 10 mm floor.
        /// </summary>
        public void SetToleration(TextBox ctrl)
        {
            try
            {
                Toleration = MyUnit.ConvertLengthToApiFromVisibleStringValue(ctrl.Text, _docH.Doc);
            }
            catch (Exception)
            {
            }
        }

        public void SetSortByLines(bool setSortByLines)
        {
            _setSortByLines = setSortByLines;
        }

        /// <summary>
        /// Must stay in step with the patterns that parse names back. For example, category "Walls"
        /// and parameter "Mark" give "PelreLia.Revit.BID.SortMark.Config.SMConfig-Walls-Mark.xml".
        /// </summary>
        public static string GetName(string categoryName, string parameterName)
        {
            return $"PelreLia.Revit.BID.SortMark.Config.SMConfig-{categoryName}-{parameterName}.xml";
        }

        /// <summary>
        /// The file name depends on ParameterSortMark.InternalName, so that name must be set first,
        /// as the category constructor, DeSerialize and Load do.
        /// </summary>
        public string GetName()
        {
            return GetName(CategoryName, PredefinedParameters.ParameterSortMark.InternalName);
        }

        /// <summary>
        /// Uses the same pattern as GetParameterNameFormFileName but returns the first group.
        /// Example: "CCS.Compact.SortMark.Config.SMConfig-Walls-Mark.xml" gives "Compact", and a
        /// name that does not match gives "".
        /// </summary>
        public static string GetCompactModeFromFileName(string fileName)
        {
            var parameterName = "";

            try
            {
                try
                {
                    var regex = new Regex("CCS.(?<CompactMode>.*).SortMark.Config.SMConfig-(?<Category>.*)-(?<ParameterName>.*)\\.xml");
                    var matches = regex.Matches(fileName);

                    foreach (Match nextMatch in matches)
                    {
                        return nextMatch.Groups["CompactMode"].Value;
                    }
                }
                catch
                {
                    // ignored
                }

            }
            catch
            {
                 // ignored
            }

            return parameterName;
        }

        /// <summary>
        /// Unlike Load, nothing is caught here, so malformed XML raises an exception to the caller.
        /// The parameter name is restored because PredefinedParameters is not serialized.
        /// </summary>
        public static SMConfig DeSerialize(string content, string parameterName)
        {
            SMConfig d = null;

            var ser = new XmlSerializer(typeof(SMConfig));

            var reader = new StringReader(content);

            d = ser.Deserialize(reader) as SMConfig;

            d.PredefinedParameters.ParameterSortMark.InternalName = parameterName;

            return d;
        }

        public string Serialize()
        {
            string content = null;

            var xmlNameSpace = new XmlSerializerNamespaces();
            xmlNameSpace.Add("", "");
            var ser = new XmlSerializer(typeof(SMConfig));

            var writer = new StringWriter();

            // Uses the same empty namespace mapping as Save, so the string matches what Save
            // writes to a file.
            ser.Serialize(writer, this, xmlNameSpace);

            content = writer.ToString();

            return content;
        }

        public void Save()
        {
            var filePath
                = BelveTra.Utilities.AppDomainUtils.ApplicationData.GetFileName(this.GetName(), true);
            Save(filePath);
        }

        /// <summary>
        /// The loop runs at most twice. The first pass reads the stored file. If nothing was read
        /// and a default path is given, Check4Default is tried once, and a successful copy leads to
        /// a second read. If both fail, d stays null: the exception raised when setting the
        /// parameter name is caught and null is returned.
        /// </summary>
        public static SMConfig Load(string categoryName, string parameterName,
            string defaultConfigurationPath = null, BuiltInCategory builtInCategory = BuiltInCategory.INVALID)
        {
            SMConfig d = null;

            try
            {
                var useDefaultConfigurationPath = false;

                var name = GetName(categoryName, parameterName);
                
                while (true)
                {
                    d = BelveTra.Utilities.AppDomainUtils.ApplicationData.DeserializeXml(typeof(SMConfig), name)
                        as SMConfig;

                    if (d == null && !string.IsNullOrEmpty(defaultConfigurationPath) && !useDefaultConfigurationPath)
                    {
                        useDefaultConfigurationPath = true;
                        if (Check4Default(defaultConfigurationPath, name, builtInCategory))
                        {
                            continue;
                        }
                    }

                    break;
                }

                d.PredefinedParameters.ParameterSortMark.InternalName = parameterName;
            }
            catch (Exception)
            {
            }

            return d;
        }

        /// <summary>
        /// The default file is named after the built-in category enum, so OST_Walls looks for
        /// "&lt;defaultConfigurationPath&gt;/OST_Walls.xml". File.Copy does not overwrite, so an
        /// existing target file raises an exception, which is caught, and the method returns false.
        /// </summary>
        private static bool Check4Default(string defaultConfigurationPath, string name, BuiltInCategory builtInCategory)
        {
            try
            {
                if (builtInCategory == BuiltInCategory.INVALID)
                {
                    return false;
                }

                var filterName = builtInCategory.ToString();

                var filePath = Path.Combine(defaultConfigurationPath, filterName) + ".xml";

                if (!File.Exists(filePath))
                {
                    return false;
                }

                var configFilePath =
                    BelveTra.Utilities.AppDomainUtils.ApplicationData.GetFileName(name, true);

                File.Copy(filePath, configFilePath);

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }
    }

    /// <summary>
    /// A list of mark parts, plus the parameter the mark belongs to.
    /// </summary>
    [Serializable]
    public class SMConfigMark : List<SMConfigMarkPart>
    {
        public SMParameter Parameter = null;

        public SMConfigMark()
        {
        }


        public SMConfigMark(SMParameter param) : this()
        {
            Parameter = param;
        }

        /// <summary>
        /// Controls are paired with parts by index, and controls beyond the part count are left
        /// unchanged. A text box is filled only from a Text part and a combo box only from a
        /// Parameter part, so a control paired with a part of the other kind keeps its value.
        /// </summary>
        public void ToControls(List<Control> controls)
        {
            for (var j = 0; j <= controls.Count - 1; j++)
            {
                var control = controls[j];

                if (j < this.Count)
                {
                    SMConfigMarkPart part = this[j];

                    if (control is TextBox)
                    {
                        if (part.Type == SMConfigMarkPart.PartType.Text)
                        {
                            var text = control as TextBox;

                            // Both branches assign part.Text, so a null or empty text clears the
                            // box.
                            if (part.Text != null && !string.IsNullOrEmpty(part.Text))
                            {
                                text.Text = part.Text;
                            }
                            else
                            {
                                text.Text = part.Text;
                            }
                        }
                    }
                    else if (control is System.Windows.Forms.ComboBox)
                    {
                        if (part.Type == SMConfigMarkPart.PartType.Parameter)
                        {
                            var cbParameter = control as System.Windows.Forms.ComboBox;

                            if (part.Parameter != null)
                            {
                                // The combo box selects the returned item only if its list holds a
                                // matching item.
                                cbParameter.SelectedItem = part.Parameter.ToListBoxItem();
                            }
                            else
                            {
                                cbParameter.SelectedItem = null;
                            }
                        }
                    }
                }
            }
        }
    }
}
