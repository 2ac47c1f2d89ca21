/*
 * Builds the list of parameters that a sort-mark configuration can offer for a set of Revit
 * elements. CollectParameters first reduces the input to one representative per family/category
 * key (plus extra rebar shapes and assembly or group members) through
 * GetElementsWithUniqueObjectTypes. It then reads the instance and type parameters of each
 * representative through CollectElementPublicParameters and marks the configuration's predefined
 * entries as present through CollectCheckPredefinedParams. It finally appends category-specific
 * entries for family instances, parts and rebar. The predefined SMParameter objects belong to the
 * passed SMConfig and are changed in place: their Exists flags, display names and value providers
 * are set during a call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Common.ValueProviders.Implementations.ElementProperties;
using BelveTra.Common.ValueProviders.Implementations.Parameters;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.ExtensionMethods;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;
using BelveTra.Revit.UnitUtilities.HelperUtilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using ParameterSource = BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config.SMParameter.ParameterSource;
using ParameterType = BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config.SMParameter.ParameterType;
using ParameterStorageType = BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config.SMParameter.ParameterStorageType;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Controllers
{
    /// <summary>
    /// Stateless helper: every member is static and all state lives in the SMConfig and element
    /// lists passed in.
    /// </summary>
    public class SMParameterAnalizer
    {
        /// <summary>
        /// Keeps the first element for each key from ElementInfoUtils, so parameters are read once
        /// per object type rather than once per element. For rebar that has a shape, a later bar
        /// with an already seen key is still kept when its shape is new. For example, bars A (key
        /// K, shape S1), B (K, S1) and C (K, S2) keep A (new key) and C (new shape), and B is
        /// skipped.
        /// </summary>
        public static List<Element> GetElementsWithUniqueObjectTypes(List<Element> elements)
        {
            List<Element> uniqueElements = new List<Element>();

            // Keys already represented in uniqueElements; both the rebar and the non-rebar
            // branches share it.
            HashSet<string> uniqueIds = new HashSet<string>();
            // Rebar shapes already represented; it is filled only in the rebar branch, so shapes
            // are compared across all keys.
            ElementSet existingShapes = new ElementSet();
            foreach (var element in elements)
            {
                // This key is computed for every element, rebar or not, and decides whether the
                // element is the first of its kind.
                string id = ElementInfoUtils.GetElementUniqueSpecificIdByFamilyNameAndCategory(element);

                if ((element is Rebar))
                {
                    Rebar rebar = (element as Rebar);
                    RebarShape rebarShape = RebarUtils.GetRebarShape(rebar);
                    // Rebar without a shape falls through to the plain key check below, like any
                    // other element.
                    if (rebarShape != null)
                    {
                        // A new key records both the key and its shape, so a later bar with the
                        // same key and shape is skipped.
                        if (!uniqueIds.Contains(id))
                        {
                            uniqueElements.Add(element);
                            uniqueIds.Add(id);
                            if (!existingShapes.Contains(rebarShape))
                            {
                                existingShapes.Insert(rebarShape);
                            }
                        }
                        else
                        {
                            // A key seen before still admits this bar when its shape has not yet
                            // appeared, which is how one rebar type with several shapes keeps one
                            // sample per shape.
                            if (!existingShapes.Contains(rebarShape))
                            {
                                uniqueElements.Add(element);
                                existingShapes.Insert(rebarShape);
                            }
                        }
                    }
                    else
                    {
                        if (!uniqueIds.Contains(id))
                        {
                            uniqueElements.Add(element);
                            uniqueIds.Add(id);
                        }
                    }
                }
                else
                {
                    if (!uniqueIds.Contains(id))
                    {
                        uniqueElements.Add(element);
                        uniqueIds.Add(id);
                    }
                }
            }

            // The first element inside an assembly and the first inside a group are appended as
            // well, whether or not the loop above already kept them. Any exception from these
            // lookups is swallowed, so the list built so far is still returned.
            try
            {
                var insideAssembly = elements.FirstOrDefault(x => x.AssemblyInstanceId != ElementId.InvalidElementId);
                if (insideAssembly != null)
                {
                    uniqueElements.Add(insideAssembly);
                }
                var insideGroup = elements.FirstOrDefault(x => x.GetGroupID() != ElementId.InvalidElementId);
                if (insideGroup != null)
                {
                    uniqueElements.Add(insideGroup);
                }
            }
            catch { }

            return uniqueElements;
        }

        /// <summary>
        /// Returns the parameters available for sorting the given elements. It starts from the
        /// configuration's built-in entries, adds every instance and type parameter read from the
        /// representative elements, and keeps only those flagged as existing. It then appends
        /// entries that are built by code rather than read from a parameter: structural material
        /// type, host mark and two rebar length parts. The elements list must not be null, because
        /// it is enumerated before any null check.
        /// </summary>
        public static SMParameters CollectParameters(SMConfig config, List<Element> elements)
        {
            // Prefixes are looked up once per call and passed down to both helpers, so every
            // display name in one result uses the same localized texts.
            string prefixInstance = Ac.Mui.Localization.GetString("SortMark_ParameterPrefix_Instance", "Instance");
            string prefixType = Ac.Mui.Localization.GetString("SortMark_ParameterPrefix_Type", "Type");
            string prefixFamily = Ac.Mui.Localization.GetString("SortMark_ParameterPrefix_Family", "Family");
            string prefixHost = Ac.Mui.Localization.GetString("SortMark_ParameterPrefix_Host", "Host");
            string prefixSpace = Ac.Mui.Localization.GetString("SortMark_ParameterPrefix_Space", "Space");
            string prefixInstanceShared = Ac.Mui.Localization.GetString("SortMark_ParameterPrefix_InstanceShared", "Instance Shared");
            string prefixTypeShared = Ac.Mui.Localization.GetString("SortMark_ParameterPrefix_TypeShared", "Type Shared");

            // Later steps use only the representatives; a large selection of identical elements
            // therefore costs one parameter scan per distinct key.
            var uniqueObjectElements = GetElementsWithUniqueObjectTypes(elements);
            // These built-in entries are added to the result at once, but only
            // CollectCheckPredefinedParams marks them as existing on some element.
            SMParameters parametersToCheck = config.GetBuildInParameters();
            SMParameters parametersToAddToList = new SMParameters();
            // A separate set holding only the sort-mark parameter, so that its display name and
            // Exists flag are refreshed by the same check as the built-in entries.
            parametersToAddToList.Add(config.PredefinedParameters.ParameterSortMark);
            SMParameters parametersCollected = new SMParameters();
            parametersCollected.AddRangeIfNotContains(parametersToCheck);
            foreach (var element in uniqueObjectElements)
            {
                // Instance parameters of the element; shared ones come back with source
                // InstanceShared. Entries already in the result are not added again, so the first
                // element to show a parameter decides its entry.
                parametersCollected.AddRangeIfNotContains(CollectElementPublicParameters(config, element,
                    ParameterSource.Instance,
                    prefixInstance, prefixType, prefixFamily, prefixHost, prefixSpace, prefixInstanceShared, prefixTypeShared));
                // Type parameters are read from the element's type when it has one; an element
                // without a type contributes instance parameters only.
                Element elementObjectType = ElementInfoUtils.GetObjectTypeAsElement(element);
                if (elementObjectType != null)
                {
                    parametersCollected.AddRangeIfNotContains(CollectElementPublicParameters(config, elementObjectType,
                        ParameterSource.Type,
                        prefixInstance, prefixType, prefixFamily, prefixHost, prefixSpace, prefixInstanceShared, prefixTypeShared));
                }
                // The check only ever sets Exists to true, so an entry counts as present when at
                // least one representative has it with a matching storage type.
                CollectCheckPredefinedParams(element, parametersToCheck, prefixInstance, prefixType, prefixFamily, prefixHost, prefixSpace);
                CollectCheckPredefinedParams(element, parametersToAddToList, prefixInstance, prefixType, prefixFamily, prefixHost, prefixSpace);

                // The room entries are marked as existing for any non-empty selection, without
                // reading them from the element.
                config.PredefinedParameters.ParameterRoomNumber.Exists = true;
                parametersCollected.AddIfNotContains(config.PredefinedParameters.ParameterRoomNumber);
                config.PredefinedParameters.ParameterRoomName.Exists = true;
                parametersCollected.AddIfNotContains(config.PredefinedParameters.ParameterRoomName);
                config.PredefinedParameters.ParameterRoomId.Exists = true;
                parametersCollected.AddIfNotContains(config.PredefinedParameters.ParameterRoomId);
                
                // From/to room entries are offered only when at least one representative is a
                // FamilyInstance.
                if (element is FamilyInstance)
                {
                    config.PredefinedParameters.ParameterFromRoomNumber.Exists = true;
                    parametersCollected.AddIfNotContains(config.PredefinedParameters.ParameterFromRoomNumber);
                    config.PredefinedParameters.ParameterFromRoomName.Exists = true;
                    parametersCollected.AddIfNotContains(config.PredefinedParameters.ParameterFromRoomName);
                    config.PredefinedParameters.ParameterToRoomNumber.Exists = true;
                    parametersCollected.AddIfNotContains(config.PredefinedParameters.ParameterToRoomNumber);
                    config.PredefinedParameters.ParameterToRoomName.Exists = true;
                    parametersCollected.AddIfNotContains(config.PredefinedParameters.ParameterToRoomName);
                }
            }
            // Called after every representative has been checked, so the Exists flags set above
            // are in place before entries are dropped.
            parametersCollected.RemoveNotExisting();

            // On an empty list All returns true, so the structural material entry is still
            // considered.
            if (elements?.All(x => x is FamilyInstance) ?? false)
            {
                // A family-sourced built-in STRUCTURAL_MATERIAL_TYPE entry already read from an
                // element takes priority; the calculated one below is built only in its absence.
                var structuralMaterialTypeParameter = parametersCollected.Find(x => x.Source == ParameterSource.Family && x.Type == ParameterType.BuildInParameter && x.InternalName == BuiltInParameter.STRUCTURAL_MATERIAL_TYPE.ToString());
                if (structuralMaterialTypeParameter == null)
                {
                    structuralMaterialTypeParameter = config.PredefinedParameters.ParameterStructuralMaterialType;
                    if (structuralMaterialTypeParameter != null)
                    {
                        // The entry takes its value from
                        // FamilyInstanceStructuralMaterialTypeValueProvider instead of a parameter
                        // lookup and carries a "*" postfix. It is added after the
                        // RemoveNotExisting call, so that call never sees it.
                        structuralMaterialTypeParameter.Exists = false;
                        structuralMaterialTypeParameter.ValueProvider = new FamilyInstanceStructuralMaterialTypeValueProvider();
                        structuralMaterialTypeParameter.DisplayNamePostfix = "*";
                        structuralMaterialTypeParameter.DisplayName = Ac.Mui.Localization.GetString("SortMark_ParameterPrefix_Family", "Family") + ": " + LabelUtils.GetLabelFor(BuiltInParameter.STRUCTURAL_MATERIAL_TYPE);
                        parametersCollected.Add(structuralMaterialTypeParameter);
                    }
                }
            }
            // For parts, a built-in host-mark entry read from the host's type is appended unless
            // the check below finds one already.
            if (config.CategoryId == (int)BuiltInCategory.OST_Parts)
            {
                if (!parametersCollected.Any(x => x.Source == ParameterSource.Host && x.Type == ParameterType.BuildInParameter && x.InternalName == BuiltInParameter.HOST_MARK.ToString()))
                {
                    // The display name joins the instance prefix, the host prefix and Revit's
                    // label, giving for example "Instance: Host - " followed by the label.
                    SMParameter hostMarkParameter = new SMParameter(SpecTypeId.Custom,
                        ParameterType.BuildInParameter,
                        ParameterSource.HostType,
                        ParameterStorageType.Integer, ParameterStorageType.String, BuiltInParameter.HOST_MARK.ToString(),
                        prefixInstance + ": " + prefixHost + " - " + LabelUtils.GetLabelFor(BuiltInParameter.HOST_MARK), true);
                    parametersCollected.Add(hostMarkParameter);
                }
            }
            // The rebar entries need a document for unit formatting; it is taken from the first
            // element, so an empty list adds no rebar entries.
            Document doc = elements.FirstOrDefault()?.Document;
            if (doc != null)
            {
                var p = new ParameterByBuiltInProvider(BuiltInParameter.RBS_PIPE_SLOPE);
                // Two calculated entries split one length value into a feet part and an inches
                // part. Both share the built-in provider p and the same threshold and rounding,
                // and differ only in the part extractor.
                if (config.CategoryId == (int)BuiltInCategory.OST_Rebar)
                {
                    // The internal name is the enum name with "Feet" appended, and it serves as
                    // the key that stops a second copy being added.
                    if (!parametersCollected.Any(x => x.Source == ParameterSource.Instance && x.Type == ParameterType.Calculated && x.InternalName == (BuiltInParameter.RBS_PIPE_SLOPE + "Feet")))
                    {
                        double distanceMmTreshold = 0.083333333333328;
                        SMParameter hostMarkParameter = new SMParameter(SpecTypeId.Custom,
                            ParameterType.Calculated,
                            ParameterSource.Instance,
                            ParameterStorageType.Double, ParameterStorageType.String, BuiltInParameter.RBS_PIPE_SLOPE + "Feet",
                            prefixInstance + ": " + LabelUtils.GetLabelFor(BuiltInParameter.RBS_PIPE_SLOPE) + " " + Ac.Mui.Localization.GetString("globalConstantFeet"), true);
                        // The value is formatted as feet and fractional inches in the imperial
                        // system and rounded to nearest with distanceMmTreshold.
                        // GetFeetsPartFromFeetFractionalInches then keeps only the feet part of
                        // that text.
                        DoubleValueAsVisibleString pp1 = new DoubleValueAsVisibleString(p,
                            doc,
                            SpecTypeId.Length,
                            UnitSystem.Imperial,
                            UnitTypeId.FeetFractionalInches,
                            RoundingMethod.Nearest, distanceMmTreshold, UnitsHelperUtils.GetFeetsPartFromFeetFractionalInches);
                        hostMarkParameter.ValueProvider = pp1;
                        hostMarkParameter.ValueToIntConverter = UnitsHelperUtils.RemoveInchFeetSymbol;
                        hostMarkParameter.ModifyOption = SMParameter.ParameterModificationOption.EnableLettersAndDigits;
                        parametersCollected.Add(hostMarkParameter);
                    }
                    // Same construction as the feet entry, keyed by the "Inches" suffix so that
                    // both entries can exist side by side.
                    if (!parametersCollected.Any(x => x.Source == ParameterSource.Instance && x.Type == ParameterType.Calculated && x.InternalName == (BuiltInParameter.RBS_PIPE_SLOPE + "Inches")))
                    {
                        double distanceMmTreshold = 0.083333333333328;
                        SMParameter hostMarkParameter = new SMParameter(SpecTypeId.Custom,
                            ParameterType.Calculated,
                            ParameterSource.Instance,
                            ParameterStorageType.Double, ParameterStorageType.String, BuiltInParameter.RBS_PIPE_SLOPE + "Inches",
                            prefixInstance + ": " + LabelUtils.GetLabelFor(BuiltInParameter.RBS_PIPE_SLOPE) + " " + Ac.Mui.Localization.GetString("globalConstantInches"), true);
                        // Only the extractor differs: GetInchesPartFromFeetFractionalInches keeps
                        // the inches part of the same formatted text. RemoveInchFeetSymbol below
                        // turns either part into a number for sorting.
                        DoubleValueAsVisibleString inchesValueProvider = new DoubleValueAsVisibleString(p,
                            doc,
                            SpecTypeId.Length,
                            UnitSystem.Imperial,
                            UnitTypeId.FeetFractionalInches,
                            RoundingMethod.Nearest, distanceMmTreshold, UnitsHelperUtils.GetInchesPartFromFeetFractionalInches);
                        hostMarkParameter.ValueProvider = inchesValueProvider;
                        hostMarkParameter.ValueToIntConverter = UnitsHelperUtils.RemoveInchFeetSymbol;
                        hostMarkParameter.ModifyOption = SMParameter.ParameterModificationOption.EnableLettersAndDigits;
                        parametersCollected.Add(hostMarkParameter);
                    }
                }
            }

            return parametersCollected;
        }

        /// <summary>
        /// Turns every readable parameter of one element into an SMParameter flagged as existing.
        /// CollectParameters calls it only with source Instance or Type, so within this file the
        /// Family, Host, HostType and Space branches are not reached. For example, a shared type
        /// parameter named "Weight" that is not built-in yields internal name "Weight", type
        /// Parameter, source TypeShared and display name "Type Shared: Weight".
        /// </summary>
        private static SMParameters CollectElementPublicParameters(SMConfig config, Element element, SMParameter.ParameterSource source,
            string prefixInstance, string prefixType, string prefixFamily, string prefixHost, string prefixSpace, string prefixInstanceShared, string prefixTypeShared)
        {
            SMParameters parameters = new SMParameters();
            var instanceParameters = element.ParametersSet();
            foreach (Parameter parameter in instanceParameters)
            {
                // Only Integer, Double, String and ElementId storage is accepted, so parameters
                // with no stored value are skipped.
                if (parameter.StorageType == StorageType.Integer | parameter.StorageType == StorageType.Double | parameter.StorageType == StorageType.String | parameter.StorageType == StorageType.ElementId)
                {
                    // Parameters whose definition name is exactly "Level" are never offered.
                    if (parameter.Definition.Name != "Level")
                    {
                        SMParameter mgconfigParameter = new SMParameter();
                        mgconfigParameter.Type = ParameterType.Parameter;
                        var bip = parameter.GetBuiltInParameter();
                        // Built-in parameters are keyed by their enum name, and others by their
                        // definition name. The same key is what SMParameters compares when merging
                        // entries from different elements.
                        mgconfigParameter.InternalName = bip == BuiltInParameter.INVALID ? parameter.Definition.Name : bip.ToString();
                        mgconfigParameter.Type = bip == BuiltInParameter.INVALID ? ParameterType.Parameter : ParameterType.BuildInParameter;
                        try
                        {
                            mgconfigParameter.ParameterUnitType = parameter.Definition.GetDataType();
                        }
                        catch { }
                        mgconfigParameter.Source = source;
                        // The prefix is chosen from the source given by the caller, and the source
                        // is then narrowed to the shared variant when the parameter is shared.
                        switch (mgconfigParameter.Source)
                        {
                            case ParameterSource.Instance:
                                if (parameter.IsShared)
                                {
                                    mgconfigParameter.DisplayName = prefixInstanceShared + ": " + parameter.Definition.Name;
                                    mgconfigParameter.Source = ParameterSource.InstanceShared;
                                }
                                else
                                {
                                    mgconfigParameter.DisplayName = prefixInstance + ": " + parameter.Definition.Name;
                                }
                                break;
                            case ParameterSource.Type:
                                if (parameter.IsShared)
                                {
                                    mgconfigParameter.DisplayName = prefixTypeShared + ": " + parameter.Definition.Name;
                                    mgconfigParameter.Source = ParameterSource.TypeShared;
                                }
                                else
                                {
                                    mgconfigParameter.DisplayName = prefixType + ": " + parameter.Definition.Name;
                                }
                                break;
                            case ParameterSource.Family:
                                mgconfigParameter.DisplayName = prefixFamily + ": " + parameter.Definition.Name;
                                break;
                            case ParameterSource.Host:
                                mgconfigParameter.DisplayName = prefixInstance + ": " + prefixHost + " - " + parameter.Definition.Name;
                                break;
                            case ParameterSource.HostType:
                                mgconfigParameter.DisplayName = prefixInstance + ": " + prefixHost + " - " + parameter.Definition.Name;
                                break;
                            case ParameterSource.Space:
                                mgconfigParameter.DisplayName = prefixInstance + ": " + prefixSpace + " - " + parameter.Definition.Name;
                                break;
                        }
                        // The stored type is taken over by a direct cast from Revit's StorageType
                        // to ParameterStorageType.
                        mgconfigParameter.StorageType = (ParameterStorageType)parameter.StorageType;
                        try
                        {
                            mgconfigParameter.DefinitionParameterType = parameter.Definition.GetDataType();
                        }
                        catch { }
                        // ElementId values are shown as strings while their storage type stays
                        // ElementId.
                        mgconfigParameter.DisplayType = parameter.StorageType == StorageType.ElementId ? ParameterStorageType.String : (ParameterStorageType)parameter.StorageType;
                        mgconfigParameter.Exists = true;
                        parameters.Add(mgconfigParameter);
                    }
                }
            }

            return parameters;
        }

        /// <summary>
        /// Sets Exists, and when UseDefaultName is set also the display name, on each entry of
        /// parametersToCheck that can be found on the element or one of its related elements. It
        /// never clears a flag, so repeated calls over several elements add up.
        /// </summary>
        private static void CollectCheckPredefinedParams(Element element, SMParameters parametersToCheck,
            string prefixInstance, string prefixType, string prefixFamily, string prefixHost, string prefixSpace)
        {
            foreach (var parameter in parametersToCheck)
            {
                Element elementForCheck = null;

                // Resolves which element holds the value for this source: the element itself, its
                // type, its family, its host, the host's type or its space.
                switch (parameter.Source)
                {
                    case ParameterSource.Instance:
                        elementForCheck = element;
                        break;
                    case ParameterSource.Type:
                        elementForCheck = element.GetObjectTypeAsElement();
                        break;

                    // Family parameters are looked up only on FamilyInstance elements whose Symbol
                    // is set; other elements leave elementForCheck null and the entry is skipped.
                    case ParameterSource.Family:
                        if (element is FamilyInstance)
                        {
                            FamilyInstance fi = element as FamilyInstance;
                            if (fi.Symbol != null)
                            {
                                elementForCheck = fi.Symbol.Family;
                            }
                        }
                        break;

                    case ParameterSource.Host:
                        var hostData = ElementInfoCS.GetHostData(element);
                        elementForCheck = hostData.HostElement;
                        break;

                    // The host's type is read only when a host element exists.
                    case ParameterSource.HostType:
                        var hostData1 = ElementInfoCS.GetHostData(element);
                        if (hostData1.HostElement != null)
                            elementForCheck = hostData1.HostElement.GetObjectTypeAsElement();
                        break;

                    case ParameterSource.Space:
                        elementForCheck = element.GetSpace();
                        break;
                }

                // When no element can be resolved for the source, the entry is left unchanged.
                if (elementForCheck != null)
                {
                    // The entry resolves its own Revit parameter on the chosen element through its
                    // indexer; a null result leaves the entry unchanged.
                    var foundParameter = parameter[elementForCheck, false, false, false];
                    if (foundParameter != null)
                    {
                        // A parameter with the same key but a different storage type does not
                        // count as present.
                        if ((ParameterStorageType)foundParameter.StorageType == parameter.StorageType)
                        {
                            switch (parameter.Source)
                            {
                                case ParameterSource.Instance:
                                    // Entries with UseDefaultName get Revit's definition name
                                    // behind the source prefix, for example "Type: " followed by
                                    // the name; other entries keep their configured display name.
                                    if (parameter.UseDefaultName)
                                    {
                                        parameter.DisplayName = prefixInstance + ": " + foundParameter.Definition.Name;
                                    }
                                    break;
                                case ParameterSource.Type:
                                    if (parameter.UseDefaultName)
                                    {
                                        parameter.DisplayName = prefixType + ": " + foundParameter.Definition.Name;
                                    }
                                    break;
                                case ParameterSource.Family:
                                    if (parameter.UseDefaultName)
                                    {
                                        parameter.DisplayName = prefixFamily + ": " + foundParameter.Definition.Name;
                                    }
                                    break;
                                case ParameterSource.Host:
                                    if (parameter.UseDefaultName)
                                    {
                                        parameter.DisplayName = prefixInstance + ": " + prefixHost + " - " + foundParameter.Definition.Name;
                                    }
                                    break;
                                case ParameterSource.HostType:
                                    if (parameter.UseDefaultName)
                                    {
                                        parameter.DisplayName = prefixInstance + ": " + prefixHost + " - " + foundParameter.Definition.Name;
                                    }
                                    break;
                                case ParameterSource.Space:
                                    if (parameter.UseDefaultName)
                                    {
                                        parameter.DisplayName = prefixInstance + ": " + prefixSpace + " - " + foundParameter.Definition.Name;
                                    }
                                    break;
                            }
                            // Set after the renaming switch, so it is marked for every source once
                            // the storage type matches.
                            parameter.Exists = true;
                        }
                    }
                }
            }
        }
    }
}
