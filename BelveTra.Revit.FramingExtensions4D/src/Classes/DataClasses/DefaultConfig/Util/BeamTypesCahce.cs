/*
 * Holds beam family symbols grouped by structural material and builds lookup tables over them:
 * sorted key-value lists for choice lists, and maps by unique id, by family name plus type name,
 * and by family name alone. Filtered copies of these tables are built on first use for each filter
 * uid and kept, so later calls with the same filter reuse them. FillBeamTypes and
 * FillBeamTypesWithFamilySymbols put choices into a rule parameter, while the FindType overloads
 * turn stored type references back into symbols. Only the constructor that takes a material list
 * builds the tables. Fill and find calls that take a TypesFilter record it in LastSeenTypesFilter.
 */
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.FilterTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System.Collections.Generic;
using System.Linq;
using TypesFilterInstance = BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.FilterTypes.TypesFilterInstance;
using SerializedType = BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes.SerializedType;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util
{
    /// <summary>
    /// This class never clears the tables keyed by filter uid, so a uid seen once keeps returning
    /// the subset computed on its first call.
    /// </summary>
    public class BeamTypesCahce
    {
        /// <summary>
		/// Types loaded by material type
		/// </summary>
        public Dictionary<StructuralMaterialType, List<FamilySymbol>> BeamTypesByStrMaterial;
        /// <summary>
        /// Pairs each symbol with its key-value (unique id, family-and-type display name), sorted
        /// by display name, so filters can test the element while callers get the key-value.
        /// </summary>
        private Dictionary<StructuralMaterialType, List<ElementAndKeyValue>> _beamKeyValueAndElementByStrMaterial;
        /// <summary>
        /// The same key-values as the paired lists, in the same sorted order; used when no filter
        /// uid applies.
        /// </summary>
        private Dictionary<StructuralMaterialType, List<KeyValue>> _beamKeyValueByStrMaterial;
        /// <summary>
        /// Filtered key-value lists per material, computed once per filter uid by FillBeamTypes.
        /// </summary>
        private Dictionary<string, Dictionary<StructuralMaterialType, List<KeyValue>>> _filterUidToBeamKeyValueByStrMaterial;
        /// <summary>
        /// Filtered symbol lists per material, computed once per filter uid by
        /// FillBeamTypesWithFamilySymbols; unlike the key-value lists they keep the input order
        /// rather than being sorted.
        /// </summary>
        public Dictionary<string, Dictionary<StructuralMaterialType, List<FamilySymbol>>> _filterUidToBeamSymbolsByStrMaterial;
        /// <summary>
        /// All materials merged into one map by unique id; building it assumes a unique id appears
        /// under only one material, as a repeat makes Add throw outside any try.
        /// </summary>
        public Dictionary<string, FamilySymbolAndDimensions>
            TypeUniqueIdToSymbolDataMap;
        /// <summary>
        /// Per-material unique id map, read by FindType when lookup by id is switched on.
        /// </summary>
        public Dictionary<StructuralMaterialType, Dictionary<string, FamilySymbolAndDimensions>>
             TypeUniqueIdToSymbolDataMapp;
        /// <summary>
        /// Keys are FamilyName and Name joined with no separator, so "AB"+"C" and "A"+"BC" both
        /// give "ABC"; the second such symbol fails its Add and is left out of this map.
        /// </summary>
        private Dictionary<StructuralMaterialType, Dictionary<string, FamilySymbolAndDimensions>>
            _familyAndTypeNameToSymbolDataMap;

        private Dictionary<string, Dictionary<StructuralMaterialType, Dictionary<string, FamilySymbolAndDimensions>>>
            _filterUidToFamilyAndTypeNameToSymbolDataMap;

        /// <summary>
        /// Holds one representative symbol per family name: the first one met in the material's
        /// list.
        /// </summary>
        private Dictionary<StructuralMaterialType, Dictionary<string, FamilySymbolAndDimensions>>
            _familyNameToSymbolDataMap;

        private Dictionary<string, Dictionary<StructuralMaterialType, Dictionary<string, FamilySymbolAndDimensions>>>
            _filterUidToFamilyNameToSymbolDataMap;

        /// <summary>
        /// Set by the fill and find methods before they filter, so it holds the filter of the
        /// latest such call.
        /// </summary>
        public TypesFilter LastSeenTypesFilter = null;

		/// <summary>
		/// Leaves every table null; FindTypeByFamilyName checks for that and returns null.
		/// </summary>
		public BeamTypesCahce()
        {

        }

		public BeamTypesCahce(List<MaterialClassAndTypes> materialClassTypes)
        {
            ConstructCache(materialClassTypes);
        }

		/// <summary>
		/// Builds every unfiltered table from the material list and resets the per-filter memo
		/// tables to empty.
		/// </summary>
		private void ConstructCache(List<MaterialClassAndTypes> materialClassTypes)
        {
            _filterUidToBeamKeyValueByStrMaterial = new Dictionary<string, Dictionary<StructuralMaterialType, List<KeyValue>>>();
            _filterUidToBeamSymbolsByStrMaterial = new Dictionary<string, Dictionary<StructuralMaterialType, List<FamilySymbol>>>();
            _filterUidToFamilyNameToSymbolDataMap = new Dictionary<string, Dictionary<StructuralMaterialType, Dictionary<string, FamilySymbolAndDimensions>>>();
            _filterUidToFamilyAndTypeNameToSymbolDataMap = new Dictionary<string, Dictionary<StructuralMaterialType, Dictionary<string, FamilySymbolAndDimensions>>>();
            BeamTypesByStrMaterial = new Dictionary<StructuralMaterialType, List<FamilySymbol>>();

            foreach (MaterialClassAndTypes mat in materialClassTypes)
            {
                // The material's list is stored as given, not copied; a material listed twice
                // makes Add throw.
                BeamTypesByStrMaterial.Add(mat.MaterialClass, mat.MaterialTypes);
            }

            _beamKeyValueByStrMaterial = new Dictionary<StructuralMaterialType, List<KeyValue>>();
            _beamKeyValueAndElementByStrMaterial = new Dictionary<StructuralMaterialType, List<ElementAndKeyValue>>();
            TypeUniqueIdToSymbolDataMapp = new Dictionary<StructuralMaterialType, Dictionary<string, FamilySymbolAndDimensions>>();
            _familyAndTypeNameToSymbolDataMap = new Dictionary<StructuralMaterialType, Dictionary<string, FamilySymbolAndDimensions>>();
            _familyNameToSymbolDataMap = new Dictionary<StructuralMaterialType, Dictionary<string, FamilySymbolAndDimensions>>();

            //populate key-value-types
            foreach (KeyValuePair<StructuralMaterialType, List<FamilySymbol>> pair in BeamTypesByStrMaterial)
            {
                // Per-material tables are filled locally and attached to the fields after the loop
                // over that material's symbols.
                List<ElementAndKeyValue> beamKeyValueAndElement = new List<ElementAndKeyValue>();
                var typeUniqueIdToSymbolDataMap = new Dictionary<string, FamilySymbolAndDimensions>();
                var familyAndTypeNameToSymbolDataMap = new Dictionary<string, FamilySymbolAndDimensions>();
                var familyNameToSymbolDataMap = new Dictionary<string, FamilySymbolAndDimensions>();

                for (int i = 0; i < pair.Value.Count; i++)
                {
                    // Each symbol is added in its own try, so one failing symbol doesn't stop the
                    // rest; a failure midway leaves it partly added, e.g. a repeated unique id
                    // throws after its key-value entry was added, so it is listed but missing from
                    // all three maps.
                    try
                    {
                        beamKeyValueAndElement.Add(new ElementAndKeyValue(pair.Value[i],
                          new KeyValue(pair.Value[i].UniqueId, ElementInfoUtils.GetFamilyAndTypeName(pair.Value[i]))));

                        FamilySymbolAndDimensions familySymbolAndDimensions = new FamilySymbolAndDimensions(pair.Value[i]);
                        typeUniqueIdToSymbolDataMap.Add(pair.Value[i].UniqueId, familySymbolAndDimensions);
                        familyAndTypeNameToSymbolDataMap.Add(pair.Value[i].FamilyName + pair.Value[i].Name, familySymbolAndDimensions);
                        // Only the first symbol of each family is kept, so later types of the same
                        // family don't replace it.
                        if (!familyNameToSymbolDataMap.ContainsKey(pair.Value[i].FamilyName))
                        {
                            familyNameToSymbolDataMap.Add(pair.Value[i].FamilyName, familySymbolAndDimensions);
                        }
                    }
                    catch { }
                }

                // Both lists are sorted by display name; the filtered variants built later keep
                // this order because Where does not reorder.
                _beamKeyValueByStrMaterial.Add(pair.Key,
                  beamKeyValueAndElement.Select(x => x.KeyValue).OrderBy(x => x.Value).ToList());
                _beamKeyValueAndElementByStrMaterial.Add(pair.Key,
                  beamKeyValueAndElement.OrderBy(x => x.KeyValue.Value).ToList());

                TypeUniqueIdToSymbolDataMapp.Add(pair.Key, typeUniqueIdToSymbolDataMap);
                _familyAndTypeNameToSymbolDataMap.Add(pair.Key, familyAndTypeNameToSymbolDataMap);
                _familyNameToSymbolDataMap.Add(pair.Key, familyNameToSymbolDataMap);
            }

            // Flattens the per-material id maps after they are complete.
            TypeUniqueIdToSymbolDataMap = new Dictionary<string, FamilySymbolAndDimensions>();
            foreach (KeyValuePair<StructuralMaterialType, Dictionary<string, FamilySymbolAndDimensions>> mat in TypeUniqueIdToSymbolDataMapp)
            {
                foreach (KeyValuePair<string, FamilySymbolAndDimensions> pair in mat.Value)
                {
                    TypeUniqueIdToSymbolDataMap.Add(pair.Key, pair.Value);
                }
            }
        }

        /// <summary>
		/// Префильтрация по классу материала и фильтру семейств 
		/// осуществляется в первую очередь
		/// 
		/// Затем второй фильтр по семействам или типам осуществляется 
		/// в методе Filter
		/// </summary>
		/// <param name="materialClass"></param>
		/// <param name="typesFilter"></param>
		/// <param name="ct"></param>
		/// <param name="ruleDefaultBeamType"></param>
		/// <param name="familyNameFilter"></param>
		public void FillBeamTypes(StructuralMaterialType materialClass, TypesFilter typesFilter,
            ConfigurationType ct, RuleParameterExtended ruleDefaultBeamType, List<string>
             familyNameFilter, bool useTypeFilterStrict = false, bool brace = false, bool
              allowMetalAndWoodPlusFilter = false
            )
        {
            // Recorded first so it is set even if the lookup below throws.
            LastSeenTypesFilter = typesFilter;
            TypesFilterInstance filter = TypesFilterInstance.GetTypesFilterInstance(typesFilter, GLOBAL_SETTINGS.DocumentStatic);

            // An empty uid means "use the unfiltered lists"; see GetFilterUid for when that
            // happens.
            string filterUid = GetFilterUid(filter, brace, allowMetalAndWoodPlusFilter);

            Dictionary<StructuralMaterialType, List<KeyValue>> beamKeyValueByStrMaterial = _beamKeyValueByStrMaterial;
            if (!string.IsNullOrWhiteSpace(filterUid))
            {
                // First call for this uid runs the filter over every element of every material and
                // stores the result; later calls reuse it.
                if (!_filterUidToBeamKeyValueByStrMaterial.ContainsKey(filterUid))
                {
                    var objects = new Dictionary<StructuralMaterialType, List<KeyValue>>();

                    foreach (KeyValuePair<StructuralMaterialType, List<ElementAndKeyValue>> pair in _beamKeyValueAndElementByStrMaterial)
                    {
                        // The filter tests the element held beside each key-value, which is why
                        // the paired lists are kept.
                        objects.Add(pair.Key, pair.Value.Where(x => filter.AllowElement(x.Element)).Select(x => x.KeyValue).ToList());
                    }

                    _filterUidToBeamKeyValueByStrMaterial.Add(filterUid, objects);
                }
                beamKeyValueByStrMaterial = _filterUidToBeamKeyValueByStrMaterial[filterUid];
            }

            // With && binding tighter than ||, this reads as: all materials allowed, or (no
            // per-material filtering and brace), or a siding configuration; any of these merges
            // every material's list.
            if (GLOBAL_SETTINGS.ALLOW_ALL_MATERIAL_TYPES_IN_TYPE_LIST ||
                      !GLOBAL_SETTINGS.DETAILS_FILTER_TYPES_BY_MATERIAL && brace ||
                      ConfigurationTypeUtils.IsSidingConfiguration(ct)
                     )
            {
                // Starts from a fresh list, so earlier choices on the rule parameter are replaced.
                ruleDefaultBeamType.KeyValues = new List<KeyValue>();
                foreach (KeyValuePair<StructuralMaterialType, List<KeyValue>> pair in beamKeyValueByStrMaterial)
                {
                    // Filter returns a lazy sequence; AddRange runs it here against the
                    // family-name prefixes.
                    ruleDefaultBeamType.KeyValues.AddRange(Filter(pair.Value, familyNameFilter));
                }
                // Re-sorted because each material's list is sorted only within itself, e.g. wood
                // "A","C" plus steel "B" would otherwise give "A","C","B".
                ruleDefaultBeamType.KeyValues = ruleDefaultBeamType.KeyValues.OrderBy(x => x.Value).ToList();
            }
            else
            if (brace && materialClass == StructuralMaterialType.Wood)
            {
                ruleDefaultBeamType.KeyValues = new List<KeyValue>();
                // Checking keys on BeamTypesByStrMaterial is enough because every derived table,
                // filtered or not, is built by iterating its keys.
                if (BeamTypesByStrMaterial.ContainsKey(StructuralMaterialType.Wood)) { ruleDefaultBeamType.KeyValues.AddRange(Filter(beamKeyValueByStrMaterial[StructuralMaterialType.Wood], familyNameFilter)); }
                if (BeamTypesByStrMaterial.ContainsKey(StructuralMaterialType.Steel)) { ruleDefaultBeamType.KeyValues.AddRange(Filter(beamKeyValueByStrMaterial[StructuralMaterialType.Steel], familyNameFilter)); }
            }
            else
            if (BeamTypesByStrMaterial.ContainsKey(materialClass))
            {
                // Copied into a new list so the rule parameter doesn't hold the cached list.
                ruleDefaultBeamType.KeyValues = new List<KeyValue>(Filter(beamKeyValueByStrMaterial[materialClass], familyNameFilter));
            }
        }

        /// <summary>
		/// Префильтрация по классу материала и фильтру семейств 
		/// осуществляется в первую очередь
		/// 
		/// Затем второй фильтр по семействам или типам осуществляется 
		/// в методе Filter
		/// </summary>
		/// <param name="materialClass"></param>
		/// <param name="typesFilter"></param>
		/// <param name="ct"></param>
		/// <param name="ruleDefaultBeamType"></param>
		/// <param name="familyNameFilter"></param>
		public void FillBeamTypesWithFamilySymbols(StructuralMaterialType materialClass,
            TypesFilter typesFilter, ConfigurationType ct, RuleParameterExtended ruleDefaultBeamType,
             List<string> familyNameFilter, bool useTypeFilterStrict = false, bool brace = false
             , bool allowMetalAndWoodPlusFilter = false)
        {
            // Mirrors FillBeamTypes but works on FamilySymbol lists and hands them to the
            // parameter's combo-box data context instead of KeyValues.
            LastSeenTypesFilter = typesFilter;
            TypesFilterInstance filter = TypesFilterInstance.GetTypesFilterInstance(typesFilter, GLOBAL_SETTINGS.DocumentStatic);

            string filterUid = GetFilterUid(filter, brace, allowMetalAndWoodPlusFilter);

            // Unfiltered symbol lists are in the order of the input lists, not sorted by name.
            Dictionary<StructuralMaterialType, List<FamilySymbol>> beamWithFamilySymbolsMaterial = BeamTypesByStrMaterial;
            if (!string.IsNullOrWhiteSpace(filterUid))
            {
                if (!_filterUidToBeamSymbolsByStrMaterial.ContainsKey(filterUid))
                {
                    var objects = new Dictionary<StructuralMaterialType, List<FamilySymbol>>();
                    foreach (KeyValuePair<StructuralMaterialType, List<FamilySymbol>> pair in BeamTypesByStrMaterial)
                    {
                        // Filtering tests each symbol directly, since these lists hold symbols
                        // rather than key-values.
                        objects.Add(pair.Key, pair.Value.Where(x => filter.AllowElement(x)).ToList());
                    }
                    _filterUidToBeamSymbolsByStrMaterial.Add(filterUid, objects);
                }
                beamWithFamilySymbolsMaterial = _filterUidToBeamSymbolsByStrMaterial[filterUid];
            }
            // Same three conditions as in FillBeamTypes; the non-short-circuit & gives the same
            // result on bools.
            if (GLOBAL_SETTINGS.ALLOW_ALL_MATERIAL_TYPES_IN_TYPE_LIST
                     ||
                     !GLOBAL_SETTINGS.DETAILS_FILTER_TYPES_BY_MATERIAL & brace ||
                     ConfigurationTypeUtils.IsSidingConfiguration(ct)
                )
            {
                // KeyValues is emptied in every branch that sets combo-box items, so only the
                // combo-box list carries the choices.
                ruleDefaultBeamType.KeyValues = new List<KeyValue>();
                List<FamilySymbol> fsList = new List<FamilySymbol>();
                foreach (KeyValuePair<StructuralMaterialType, List<FamilySymbol>> pair in beamWithFamilySymbolsMaterial)
                {
                    // The family-name prefix filter is not applied in this method; only the types
                    // filter narrows the symbols.
                    fsList.AddRange(pair.Value);
                }
                // Distinct drops a symbol that appears in more than one material's list, using the
                // default equality of FamilySymbol.
                ruleDefaultBeamType.ComboBoxRevitVMDataContext.SetItems(fsList.Distinct().ToList(),
                       GLOBAL_SETTINGS.DocumentStatic);
            }
            else
            if (brace && materialClass == StructuralMaterialType.Wood)
            {
                ruleDefaultBeamType.KeyValues = new List<KeyValue>();
                // Wood and steel go to SetItems in two separate calls; what the second does to the
                // first call's items depends on SetItems.
                if (BeamTypesByStrMaterial.ContainsKey(StructuralMaterialType.Wood))
                {
                    ruleDefaultBeamType.ComboBoxRevitVMDataContext.SetItems(
                        new List<FamilySymbol>(beamWithFamilySymbolsMaterial[StructuralMaterialType.Wood]),
                            GLOBAL_SETTINGS.DocumentStatic);
                }
                if (BeamTypesByStrMaterial.ContainsKey(StructuralMaterialType.Steel))
                {
                    ruleDefaultBeamType.ComboBoxRevitVMDataContext.SetItems(
                            new List<FamilySymbol>(beamWithFamilySymbolsMaterial[StructuralMaterialType.Steel]),
                                 GLOBAL_SETTINGS.DocumentStatic);
                }
            }
            else
            if (BeamTypesByStrMaterial.ContainsKey(materialClass))
            {
                ruleDefaultBeamType.ComboBoxRevitVMDataContext.SetItems(
                      new List<FamilySymbol>(beamWithFamilySymbolsMaterial[materialClass]),
                          GLOBAL_SETTINGS.DocumentStatic);
            }
        }

        /// <summary>
        /// Returns the filter's uid, or an empty string meaning "don't filter". For a brace the uid
        /// is kept only if metal-and-wood filtering is allowed or the filter has an additional
        /// filter; e.g. ActivateTypesFilter on, brace true, allowMetalAndWoodPlusFilter false and a
        /// plain filter gives "".
        /// </summary>
        private static string GetFilterUid(TypesFilterInstance filter, bool brace = false, bool allowMetalAndWoodPlusFilter = false)
        {
            string filterUid = filter.GetUid();
            if (brace)
            {
                if (!allowMetalAndWoodPlusFilter && !(filter is TypesFilterInstanceWithAdditionalFilter))
                {
                    filterUid = string.Empty;
                }
            }
            // With the global types filter switched off, only filters with an additional filter
            // still apply.
            if (!GLOBAL_SETTINGS.ActivateTypesFilter && !(filter is TypesFilterInstanceWithAdditionalFilter))
            {
                filterUid = string.Empty;
            }

            return filterUid;
        }

        /// <summary>
		/// Второй фильтр по семействам или типам осуществляется в методе Filter
		/// </summary>
		/// <param name="keyValues"></param>
		/// <param name="familyNameFilter"></param>
		/// <returns></returns>
		private IEnumerable<KeyValue> Filter(List<KeyValue> keyValues, List<string> familyNameFilter)
        {
            // A null or empty prefix list returns the input unchanged.
            if (familyNameFilter?.Any() == true)
            {
                // A key-value passes when its display name begins with any listed prefix;
                // StartsWith(string) compares using the current culture.
                return keyValues.Where(x => familyNameFilter.Any(filter => x.Value.StartsWith(filter)));
            }
            else
            {
                return keyValues;
            }
        }

        /// <summary>
        /// Resolves a type either by unique id or by family name plus type name, depending on a
        /// global setting; returns null when nothing matches or when a lookup throws.
        /// </summary>
        public FamilySymbol FindType(string typeUid, string familyName, string typeName, StructuralMaterialType mt,
            TypesFilter typesFilter)
        {
            FamilySymbol symbol = null;
            try
            {
                // In id mode the names and typesFilter are ignored and LastSeenTypesFilter is not
                // updated.
                if (GLOBAL_SETTINGS.TEMPORARY_FIND_TYPES_BY_ID)
                {
                    if (TypeUniqueIdToSymbolDataMapp.TryGetValue(mt, out Dictionary<string, FamilySymbolAndDimensions> outMap))
                    {
                        if (outMap.TryGetValue(typeUid, out FamilySymbolAndDimensions outSymbol))
                        {
                            symbol = outSymbol.Symbol;
                        }
                    }
                }
                else
                {
                    LastSeenTypesFilter = typesFilter;
                    TypesFilterInstance filter = TypesFilterInstance.GetTypesFilterInstance(typesFilter, GLOBAL_SETTINGS.DocumentStatic);

                    // Called with default arguments, so the brace rule in GetFilterUid never
                    // applies here.
                    string filterUid = GetFilterUid(filter);

                    Dictionary<StructuralMaterialType,
                            Dictionary<string, FamilySymbolAndDimensions>> symbolDataMap = _familyAndTypeNameToSymbolDataMap;
                    if (!string.IsNullOrWhiteSpace(filterUid))
                    {
                        if (!_filterUidToFamilyAndTypeNameToSymbolDataMap.ContainsKey(filterUid))
                        {
                            var objects = new Dictionary<StructuralMaterialType,
                                Dictionary<string, FamilySymbolAndDimensions>>();
                            // Builds a filtered copy of every material's name map for this uid and
                            // stores it, as the fill methods do for their lists.
                            foreach (KeyValuePair<StructuralMaterialType, Dictionary<string, FamilySymbolAndDimensions>> matPair in _familyAndTypeNameToSymbolDataMap)
                            {
                                // ToDictionary cannot hit duplicate keys here because it copies
                                // keys from an existing dictionary.
                                Dictionary<string, FamilySymbolAndDimensions> dictinteral =
                                        matPair.Value.Where(pair => filter.AllowElement(pair.Value.Symbol)).
                                            ToDictionary(pair => pair.Key, pair => pair.Value);
                                objects.Add(matPair.Key, dictinteral);
                            }

                            _filterUidToFamilyAndTypeNameToSymbolDataMap.Add(filterUid, objects);
                        }
                        symbolDataMap = _filterUidToFamilyAndTypeNameToSymbolDataMap[filterUid];
                    }
                    if (symbolDataMap.TryGetValue(mt, out Dictionary<string, FamilySymbolAndDimensions> _outMap))
                    {
                        // The key is built the same way as in ConstructCache, family name followed
                        // directly by type name.
                        if (_outMap.TryGetValue(familyName + typeName, out FamilySymbolAndDimensions outSymbol))
                        {
                            symbol = outSymbol.Symbol;
                        }
                    }
                }
            }
            catch { }

            return symbol;
        }

        /// <summary>
        /// Looks up by the stored uid and names, then passes the result, which may be null, to
        /// CheckTypeUtils.SetType with the type info.
        /// </summary>
        public FamilySymbol FindType(SerializedType commonTypeInfo,
            StructuralMaterialType mt, TypesFilter typesFilter)
        {
            FamilySymbol symbol = null;
            try
            {
                if (commonTypeInfo != null)
                {
                    // A null commonTypeInfo skips the lookup and SetType, returning null.
                    symbol = FindType(commonTypeInfo.TypeUID, commonTypeInfo.TypeFamilyName,
                                             commonTypeInfo.TypeName, mt, typesFilter);
                    CheckTypeUtils.SetType(commonTypeInfo, symbol, true);
                }
            }
            catch { }

            return symbol;
        }

        /// <summary>
        /// Same as the SerializedType overload, for a CommonTypeInfoBase.
        /// </summary>
        public FamilySymbol FindType(CommonTypeInfoBase commonTypeInfo,
            StructuralMaterialType mt, TypesFilter typesFilter)
        {
            FamilySymbol symbol = null;
            try
            {
                if (commonTypeInfo != null)
                {
                    symbol = FindType(commonTypeInfo.TypeUID, commonTypeInfo.TypeFamilyName,
                                             commonTypeInfo.TypeName, mt, typesFilter);
                    CheckTypeUtils.SetType(commonTypeInfo, symbol, true);
                }
            }
            catch { }

            return symbol;
        }

        /// <summary>
        /// Unlike the FindType overloads there is no try here, so exceptions from the lookup or
        /// from SetType reach the caller.
        /// </summary>
        public FamilySymbol FindTypeByFamilyName(SerializedType commonTypeInfo,
            StructuralMaterialType mt, TypesFilter typesFilter)
        {
            if (commonTypeInfo != null)
            {
                FamilySymbol symbol = FindTypeByFamilyName(commonTypeInfo.TypeFamilyName, mt, typesFilter);
                CheckTypeUtils.SetType(commonTypeInfo, symbol, true);
                return symbol;
            }
            return null;
        }

        public FamilySymbol FindTypeByFamilyName(CommonTypeInfoBase commonTypeInfo,
            StructuralMaterialType mt, TypesFilter typesFilter)
        {
            if (commonTypeInfo != null)
            {
                FamilySymbol symbol = FindTypeByFamilyName(commonTypeInfo.TypeFamilyName, mt, typesFilter);
                CheckTypeUtils.SetType(commonTypeInfo, symbol, true);
                return symbol;
            }
            return null;
        }

		/// <summary>
		/// Returns the family's representative symbol (the first of that family in the material's
		/// list) after applying the types filter; null when the family, the material or the tables
		/// are missing.
		/// </summary>
		public FamilySymbol FindTypeByFamilyName(string familyName, StructuralMaterialType mt, TypesFilter typesFilter)
        {
            FamilySymbol symbol = null;

            // Null only when the parameterless constructor was used, as ConstructCache always
            // assigns this map.
            if (_familyNameToSymbolDataMap != null)
            {
                LastSeenTypesFilter = typesFilter;
                TypesFilterInstance filter = TypesFilterInstance.GetTypesFilterInstance(typesFilter, GLOBAL_SETTINGS.DocumentStatic);

                string filterUid = GetFilterUid(filter);

                Dictionary<StructuralMaterialType,
                            Dictionary<string, FamilySymbolAndDimensions>> symbolDataMap = _familyNameToSymbolDataMap;

                if (!string.IsNullOrWhiteSpace(filterUid))
                {
                    if (!_filterUidToFamilyNameToSymbolDataMap.ContainsKey(filterUid))
                    {
                        var objects = new Dictionary<StructuralMaterialType,
                            Dictionary<string, FamilySymbolAndDimensions>>();
                        foreach (KeyValuePair<StructuralMaterialType, Dictionary<string,
                                FamilySymbolAndDimensions>> matPair in _familyNameToSymbolDataMap)
                        {
                            // Filtering the representative map means that if a family's first
                            // symbol is rejected, the family is absent even if its other types
                            // would pass.
                            Dictionary<string, FamilySymbolAndDimensions> dictinteral =
                                    matPair.Value.Where(pair => filter.AllowElement(pair.Value.Symbol)).
                                        ToDictionary(pair => pair.Key, pair => pair.Value);
                            objects.Add(matPair.Key, dictinteral);
                        }

                        _filterUidToFamilyNameToSymbolDataMap.Add(filterUid, objects);
                    }
                    symbolDataMap = _filterUidToFamilyNameToSymbolDataMap[filterUid];
                }
                if (symbolDataMap.TryGetValue(mt, out Dictionary<string, FamilySymbolAndDimensions> map))
                {
                    if (map.TryGetValue(familyName, out FamilySymbolAndDimensions outSymbol))
                    {
                        symbol = outSymbol.Symbol;
                    }
                }
            }

            return symbol;
        }

        /// <summary>
		/// Только для BeamTypesCahce
		/// </summary>
		/// <returns></returns>
		public List<Parameter> GetAllTypeParameters()
        {
            // Goes through the global cache under a fixed key, with GetAllTypeParametersInner as
            // the producer; the key does not include this instance or its materials.
            return Cache.GlobalCache.CacheManager.Get("AllTypeParameters", GetAllTypeParametersInner);
        }

        /// <summary>
        /// Collects one parameter per definition name across the representative symbols of every
        /// family and material; the first parameter met with a name is kept.
        /// </summary>
        private List<Parameter> GetAllTypeParametersInner()
        {
            // Used only as a set of names seen; the stored values are unused.
            Dictionary<string, string> cache = new Dictionary<string, string>();

            List<Parameter> retList = new List<Parameter>();
            try
            {
                // Only the family-name map is read, so just one symbol per family contributes its
                // parameters.
                foreach (KeyValuePair<StructuralMaterialType, Dictionary<string, FamilySymbolAndDimensions>> pair in _familyNameToSymbolDataMap)
                {
                    foreach (KeyValuePair<string, FamilySymbolAndDimensions> p in pair.Value)
                    {
                        foreach (Parameter par in p.Value.Symbol.Parameters)
                        {
                            if (!cache.ContainsKey(par.Definition.Name))
                            {
                                retList.Add(par);
                                cache.Add(par.Definition.Name, "");
                            }
                        }
                    }
                }
            }
            catch { }

            return retList;
        }

        /// <summary>
		/// Получить список доступных типов
		/// </summary>
		/// <param name="isDetails">Детали. Там тип материала определяется в начале ручного скрипта</param>
		/// <returns></returns>
		public List<ElementAndKeyValue> GetCurrentToolValidTypes(bool isDetails = false)
        {
            StructuralMaterialType mt = GLOBAL_STATE.GetCurrentStructuralMaterialType();
            // This list is replaced by TryGetValue, which sets it to null when the material is
            // missing, so the result can be null.
            List<ElementAndKeyValue> retList = new List<ElementAndKeyValue>();

            _beamKeyValueAndElementByStrMaterial.TryGetValue(mt, out retList);
            // In details mode steel types are appended to the current material's; e.g. current
            // Wood gives wood entries then steel entries, while current Steel gets no second copy.
            if (isDetails && mt != StructuralMaterialType.Steel)
            {
                mt = StructuralMaterialType.Steel;

                List<ElementAndKeyValue> retListForSteel = new List<ElementAndKeyValue>();
                _beamKeyValueAndElementByStrMaterial.TryGetValue(mt, out retListForSteel);
                if (retListForSteel != null)
                {
                    if (retList != null)
                    {
                        // Concat builds a new list; in the other paths the returned list is the
                        // cached one itself, so changing it changes the cache.
                        retList = retList.Concat(retListForSteel).ToList();
                    }
                    else
                    {
                        retList = retListForSteel;
                    }
                }
            }

            return retList;
        }
    }
}
