/*
 * Builds a text name for a Revit element from an ordered list of parameter-backed parts, each
 * wrapped in its own prefix and suffix. Parts is the list kept by XML serialization.
 * PartsWithParam is skipped by XML and holds the wrappers that can read values, so it must be
 * filled, for example by AssignNamingPartParamInfo, before GenerateName can return anything but
 * the default. InitNamigRulesViewModel and FillNamingPartsFromSelectedVm copy the choice of parts
 * to and from a list-selection view model. Exceptions are written to Debug output, and the method
 * then falls back to the default name or to the rule it was given.
 */
using BelveTra.BimCore.Models.NamingPartInfo;
using BelveTra.BimCore.Models.Parameters;
using BelveTra.CommonControls.DTO;
using BelveTra.CommonControls.UI.ItemsSelection;
using BelveTra.ElementExtentions;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.MarkingConfig.NamingRules
{
    public class NamingRuleByParameter
    {
        private List<NamingPart> _parts = new List<NamingPart>();
        private List<NamingPartParamInfo> _partsWithParam = new List<NamingPartParamInfo>();
        

        /// <summary>
        /// The getter recreates the list when it is null, for example after null was assigned, so
        /// callers can add to it without a null check.
        /// </summary>
        public List<NamingPart> Parts
        {
            get
            {
                if (_parts == null) 
                    _parts = new List<NamingPart>();
                return _parts;
            }
            set
            {
                _parts = value;
            }
        }

        /// <summary>
        /// Excluded from XML, so after loading this list is empty until it is rebuilt from the
        /// saved Parts and the available ParamInfo objects; the getter also replaces a null list
        /// with an empty one.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<NamingPartParamInfo> PartsWithParam
        {
            get
            {
                if (_partsWithParam == null)
                    _partsWithParam = new List<NamingPartParamInfo>();
                return _partsWithParam;
            }
            set
            {
                _partsWithParam = value;
            }
        }

        public TextPositionRule TextPositioningRule { get; set; }

        /// <summary>
        /// Concatenates prefix + value + suffix for every part in order, then trims the result. For
        /// example, part one with prefix "W-" and value "12" and part two with prefix "/" and an
        /// empty value give "W-12/". A blank result, no parts, or an exception in any part all
        /// return defaultName, and a partly built name is discarded.
        /// </summary>
        public string GenerateName(Element element, DocumentContainer docH, string defaultName = "")
        {
            try
            {
                if (PartsWithParam.Count > 0)
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    foreach (NamingPartParamInfo part in PartsWithParam)
                        sb.Append(part.Prefix + GetValueByNamingPart(element, part, docH, "") + part.Suffix);
                    var n = sb.ToString().Trim();
                    if (!string.IsNullOrWhiteSpace(n))
                        return n;
                }
            }
            catch (Exception e) 
            {
                Debug.WriteLine(e);
            }
            return defaultName;
        }

        /// <summary>
        /// Returns the display text of one part's value for element e, or defaultName when that
        /// text is blank or reading fails.
        /// </summary>
        public string GetValueByNamingPart(Element e, NamingPartParamInfo part, DocumentContainer docH, string defaultName = "")
        {
            try
            {
                string n = "";

                // Reads the value through the part's indexer for element e, with both flags set to
                // true.
                object v = part.P[e, true, true];

                try 
                {
                    // When the value is blank and the parameter's own source element is in the
                    // Project Information category, the value is read again from project
                    // information. Without a DocumentContainer it uses that source element, and
                    // otherwise it uses the document's ProjectInformation. A failure here is
                    // caught locally, so the original value is kept.
                    if ( string.IsNullOrWhiteSpace(v?.ToString()) && part.P.P.Element.Category?.Id.IntegerValue == (int) BuiltInCategory.OST_ProjectInformation)
                    {
                        if (docH == null)
                        {
                            v = part.P[part.P.P.Element, true, true];
                        }
                        else
                        {
                            v = part.P[docH.Doc.ProjectInformation, true, true];
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex);
                }

                // Element and Category values are shown by their Name. Any other value uses
                // ToString, and null gives null, which then falls through to defaultName.
                if (v is Element) 
                    n = (v as Element).Name;
                else if (v is Category)
                    n = (v as Category).Name;
                else 
                    n = v?.ToString();

                if (!string.IsNullOrWhiteSpace(n))
                    return n;
            }
            catch (Exception ex) 
            {
                Debug.WriteLine(ex);
            }
            return defaultName;
        }

        /// <summary>
        /// Adds ParamInfo-backed parts to rule.PartsWithParam without clearing existing entries,
        /// and creates the rule if it is null. Nothing is added when paramInfos is null or empty.
        /// </summary>
        public static NamingRuleByParameter AssignNamingPartParamInfo
            (NamingRuleByParameter rule
            , List<ParamInfo> paramInfos
            , List<string> defaultPartsIds
            , List<string> defaultNameOrContains
            , bool lookForMaterialParam)
        {

            try
            {
                if (rule == null)
                    rule = new NamingRuleByParameter();

                if (!CollectionUtils.IsNullOrEmptyIList(paramInfos))
                {
                    // Saved parts are matched to parameters by Guid. Parts with no matching
                    // ParamInfo are skipped, and Parts itself is not changed.
                    if (!CollectionUtils.IsNullOrEmptyIList(rule.Parts))
                    {
                        foreach (var part in rule.Parts)
                        {
                            var paramInfo = paramInfos.Find(x => x.Guid == part.Guid);
                            if (paramInfo != null)
                            {
                                // The wrapper reuses the saved part as its Item instead of
                                // creating a new one.
                                NamingPartParamInfo namingPart = new NamingPartParamInfo(paramInfo) { Item = part };
                                rule.PartsWithParam.Add(namingPart);
                            }
                        }
                    }
                    else
                    {
                        // Without saved parts, a single default part is chosen and the method
                        // returns at the first match. The order tried is: Guids in
                        // defaultPartsIds, then exact name matches, then a Material-valued
                        // parameter, then name substrings, and finally the first parameter.
                        if (!CollectionUtils.IsNullOrEmptyIList(defaultPartsIds))
                        {
                            foreach (string defaultId in defaultPartsIds)
                            {
                                var paramInfo = paramInfos.Find(x => x.Guid == defaultId);
                                if (paramInfo != null)
                                {
                                    NamingPartParamInfo namingPart = new NamingPartParamInfo(paramInfo)
                                        ;
                                    rule.PartsWithParam.Add(namingPart);
                                    rule.Parts.Add(namingPart.Item);
                                    return rule;
                                }
                            }
                        }
                        if (!CollectionUtils.IsNullOrEmptyIList(defaultNameOrContains))
                        {
                            foreach (string defaultName in defaultNameOrContains)
                            {
                                // Only the parameter name is lowercased, so defaultNameOrContains
                                // entries match only if they are written in lowercase.
                                var paramInfo = paramInfos.Find(x => x.Name.ToLower() == defaultName);
                                if (paramInfo != null)
                                {
                                    NamingPartParamInfo namingPart 
                                        = new NamingPartParamInfo(paramInfo);
                                    rule.PartsWithParam.Add(namingPart);
                                    rule.Parts.Add(namingPart.Item);
                                    return rule;
                                }
                            }
                            // The Material check and the substring search run only when
                            // defaultNameOrContains is non-empty.
                            if (lookForMaterialParam)
                            {
                                try
                                {
                                    // Probes each parameter's value on its own source element. An
                                    // exception stops only this Material search, and the substring
                                    // search still follows.
                                    var paramInfo = paramInfos.Find(pi => pi[pi.P.Element, true, true] is Material);
                                    if (paramInfo != null)
                                    {
                                        NamingPartParamInfo namingPart = new NamingPartParamInfo(paramInfo);
                                        rule.PartsWithParam.Add(namingPart);
                                        rule.Parts.Add(namingPart.Item);
                                        return rule;
                                    }
                                }
                                catch(Exception ex)
                                {
                                    Debug.WriteLine(ex);

                                }
                            }
                            foreach (string defaultName in defaultNameOrContains)
                            {
                                var paramInfo = paramInfos.Find(x => x.Name.ToLower().Contains(defaultName));
                                if (paramInfo != null)
                                {
                                    NamingPartParamInfo namingPart = new NamingPartParamInfo(paramInfo);
                                    rule.PartsWithParam.Add(namingPart);
                                    rule.Parts.Add(namingPart.Item);
                                    return rule;
                                }
                            }
                        }
                        // Last resort: the first parameter is used. paramInfos is known to be
                        // non-empty here because of the earlier check.
                        if (CollectionUtils.IsNullOrEmptyIList(rule.Parts))
                        {
                            NamingPartParamInfo namingPart = new NamingPartParamInfo(paramInfos.FirstOrDefault());
                            rule.PartsWithParam.Add(namingPart);
                            rule.Parts.Add(namingPart.Item);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Debug.WriteLine(ex);
            }
            return rule;
        }

        /// <summary>
        /// Builds a selection view model that lists every available parameter, with its Guid as Id
        /// and NameSource as the display text. The current parts are preselected in rule order, and
        /// their prefixes and suffixes are copied onto the listed items. Any exception, including a
        /// null rule, returns null.
        /// </summary>
        public static ListViewItemSelectionViewModel<NamingPartParamInfo> InitNamigRulesViewModel
            (NamingRuleByParameter namingRules
            , List<ParamInfo> namingPartsParameters)
        {
            ListViewItemSelectionViewModel<NamingPartParamInfo> ret = null;

            try
            {
                var prodParams = namingPartsParameters
                    .Select(x => new BelveTra.Common.Model.DisplayModel<NamingPartParamInfo>(x.Guid, x.NameSource, new NamingPartParamInfo(x))).ToList();

                var selected = new List<BelveTra.Common.Model.DisplayModel<NamingPartParamInfo>>();

                // Saved Parts take priority. PartsWithParam is used only when Parts is empty, and
                // its items are matched through their parameter's Guid.
                if (!CollectionUtils.IsNullOrEmptyIList(namingRules.Parts))
                {
                    foreach (var part in namingRules.Parts)
                    {
                        var namingPart = prodParams.Find(x => x.Id == part.Guid);
                        if (namingPart != null)
                        {
                            namingPart.Value.Prefix = part.Prefix;
                            namingPart.Value.Suffix = part.Suffix;
                            selected.Add(namingPart);
                        }
                    }
                }
                else if (!CollectionUtils.IsNullOrEmptyIList(namingRules.PartsWithParam))
                {
                    foreach (var part in namingRules.PartsWithParam)
                    {
                        var namingPart = prodParams.Find(x => x.Id == part.P.Guid);
                        if (namingPart != null)
                        {
                            namingPart.Value.Prefix = part.Prefix;
                            namingPart.Value.Suffix = part.Suffix;
                            selected.Add(namingPart);
                        }
                    }
                }
                ret = new ListViewItemSelectionViewModel<NamingPartParamInfo>(prodParams, selected);
            }
            catch { }

            return ret;
        }

        /// <summary>
        /// Replaces namingRule.Parts with the Item of each selected entry, in selection order. An
        /// empty or null selection leaves the existing Parts unchanged, and PartsWithParam is never
        /// changed here.
        /// </summary>
        public static NamingRuleByParameter FillNamingPartsFromSelectedVm
            (ListViewItemSelectionViewModel<NamingPartParamInfo> namingPartsVm
            , NamingRuleByParameter namingRule)
        {
            try
            {
                if (namingRule == null)
                    namingRule = new NamingRuleByParameter();

                if (namingPartsVm != null)
                {
                    if (!CollectionUtils.IsNullOrEmptyIList(namingPartsVm.SelectedItems))
                    {
                        namingRule.Parts.Clear();
                        foreach (var item in namingPartsVm.SelectedItems)
                        {
                            namingRule.Parts.Add(item.Value.Item);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Debug.WriteLine(ex);
            }
            return namingRule;
        }
    }
}
