/*
 * Builds the beam and detail family types of a document, grouped by structural material, and looks
 * up per-type dimensions by UniqueId. MaterialClassAndTypesCahce fills both groupings on first use
 * and wraps each in a BeamTypesCahce. DefaultSettingsUtilities keeps one instance in the global
 * cache, so later calls reuse the same groupings until ResetThenInitMaterialClassTypes removes it.
 * The other helpers pass filtering on to BeamTypesCahce and fill a material rule's choices from
 * the materials found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using GlobalCache = BelveTra.Revit.FramingExtensions4D.Classes.Cache.GlobalCache;
using BelveTra.Revit.FramingExtensions4D.Classes.Cache;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util
{
    public class MaterialClassAndTypesCahce
    {
        /// <summary>
        /// Null until first built; once filled, the list stays for the life of this instance.
        /// </summary>
        private List<MaterialClassAndTypes> _allTypesOfDetails = null;
        private List<MaterialClassAndTypes> _allTypesOfBeams = null;
        public BeamTypesCahce BeamTypeCache;
        public BeamTypesCahce DetailTypeCache;

        /// <summary>
        /// Both groupings are built on the first call, whichever one onlyLineBased asks for. The
        /// doc of that first call therefore decides the cached types, and later calls ignore doc.
        /// Line-based types go to BeamTypeCache and the rest of the valid types to DetailTypeCache.
        /// </summary>
        public BeamTypesCahce GetMaterialClassTypes(Document doc, bool onlyLineBased = true)
        {
            if (_allTypesOfBeams == null)
            {
                _allTypesOfBeams = InitMaterialClassTypes(doc, true);
                BeamTypeCache = new BeamTypesCahce(_allTypesOfBeams);
            }
            if (_allTypesOfDetails == null)
            {
                _allTypesOfDetails = InitMaterialClassTypes(doc, false);
                DetailTypeCache = new BeamTypesCahce(_allTypesOfDetails);
            }

            return onlyLineBased ? BeamTypeCache : DetailTypeCache;
        }

        private List<MaterialClassAndTypes> InitMaterialClassTypes(Document doc, bool onlyLineBased)
        {
            var validBeamTypes = BeamUtils.GetValidBeamTypes(doc, GLOBAL_SETTINGS.ALLOW_GENERIC_MODEL, onlyLineBased);

            var typesSteel = new List<FamilySymbol>();
            var typesWood = new List<FamilySymbol>();
            var typesConcrete = new List<FamilySymbol>();
            var typesMetal = new List<FamilySymbol>();

            for (int i = 0; i < validBeamTypes.Count; i++)
            {
                try
                {
                    var beamType = validBeamTypes[i];
                    // If reading the family throws for a type, the empty catch leaves that type
                    // out of every group.
                    var mt = beamType.Family.StructuralMaterialType;
                    // Steel, Wood and PrecastConcrete get their own lists; every other material,
                    // Undefined included, goes to the metal list.
                    if (mt == StructuralMaterialType.Steel)
                        typesSteel.Add(beamType);
                    else if (mt == StructuralMaterialType.Wood)
                        typesWood.Add(beamType);
                    else if (mt == StructuralMaterialType.PrecastConcrete)
                        typesConcrete.Add(beamType);
                    else
                        typesMetal.Add(beamType);
                }
                catch
                {
                }
            }

            // Groups are added in the fixed order Wood, Steel, PrecastConcrete, then the rest
            // under Undefined. An empty group is left out, so the result holds zero to four
            // entries.
            var resultList = new List<MaterialClassAndTypes>();

            if (typesWood.Count > 0)
                resultList.Add(new MaterialClassAndTypes(StructuralMaterialType.Wood, typesWood));

            if (typesSteel.Count > 0)
                resultList.Add(new MaterialClassAndTypes(StructuralMaterialType.Steel, typesSteel));

            if (typesConcrete.Count > 0)
                resultList.Add(new MaterialClassAndTypes(StructuralMaterialType.PrecastConcrete, typesConcrete));

            if (typesMetal.Count > 0)
                resultList.Add(new MaterialClassAndTypes(StructuralMaterialType.Undefined, typesMetal));

            return resultList;
        }

        /// <summary>
        /// Returns false with b = 0 when the type is in neither cache; otherwise it reads B, which
        /// may compute the value on first access. TryGetH and TryGetTf work the same way.
        /// </summary>
        internal bool TryGetB(string typeUniqueId, out double b)
        {
            b = 0;
            var familySymbolAndDimensions = TryGetSymbolData(typeUniqueId);
            if (familySymbolAndDimensions != null)
            {
                b = familySymbolAndDimensions.B;
                return true;
            }

            return false;
        }



        internal bool TryGetH(string typeUniqueId, out double h)
        {
            h = 0;
            var familySymbolAndDimensions = TryGetSymbolData(typeUniqueId);
            if (familySymbolAndDimensions != null)
            {
                h = familySymbolAndDimensions.H;
                return true;
            }

            return false;
        }

        internal bool TryGetTf(string typeUniqueId, out double tf)
        {
            tf = 0;
            var familySymbolAndDimensions = TryGetSymbolData(typeUniqueId);
            if (familySymbolAndDimensions != null)
            {
                tf = familySymbolAndDimensions.Tf;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Custom is the not-found value here, the same value FamilySymbolAndDimensions uses for
        /// "not read yet".
        /// </summary>
        internal bool TryGetBUnitType(string typeUniqueId, out ForgeTypeId b)
        {
            b = SpecTypeId.Custom;
            var familySymbolAndDimensions = TryGetSymbolData(typeUniqueId);
            if (familySymbolAndDimensions != null)
            {
                b = familySymbolAndDimensions.BParameterUnitType;
                return true;
            }

            return false;
        }

        internal bool TryGetHUnitType(string typeUniqueId, out ForgeTypeId h)
        {
            h = SpecTypeId.Custom;
            var familySymbolAndDimensions = TryGetSymbolData(typeUniqueId);
            if (familySymbolAndDimensions != null)
            {
                h = familySymbolAndDimensions.HParameterUnitType;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The beam cache is checked before the detail cache, so a type found in both returns the
        /// beam entry. Both caches stay null until GetMaterialClassTypes has run, and until then
        /// every lookup returns null.
        /// </summary>
        internal FamilySymbolAndDimensions TryGetSymbolData(string typeUniqueId)
        {
            FamilySymbolAndDimensions result;

            if (this.BeamTypeCache != null)
            {
                if (this.BeamTypeCache.TypeUniqueIdToSymbolDataMap.TryGetValue(typeUniqueId, out result))
                {
                    return result;
                }
            }

            if (this.DetailTypeCache != null)
            {
                if (this.DetailTypeCache.TypeUniqueIdToSymbolDataMap.TryGetValue(typeUniqueId, out result))
                {
                    return result;
                }
            }

            return null;
        }
    }

    public static class DefaultSettingsUtilities
    {
        /// <summary>
        /// Gets all types separated by Material Class
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="getBeamsByRealMaterial"></param>
        /// <returns></returns>
        public static BeamTypesCahce InitMaterialClassTypes(Document doc, bool getBeamsByRealMaterial = true, bool onlyLineBased = true)
        {
            var cache = GlobalCache.CacheManager.Get(() => new MaterialClassAndTypesCahce());

            return cache.GetMaterialClassTypes(doc, onlyLineBased);
        }

        /// <summary>
        /// Removing the cached instance makes the following InitMaterialClassTypes build both
        /// groupings anew from doc.
        /// </summary>
        public static BeamTypesCahce ResetThenInitMaterialClassTypes(Document doc, bool getBeamsByRealMaterial = true, bool onlyLineBased = true)
        {
            GlobalCache.CacheManager.Remove<MaterialClassAndTypesCahce>();
            return InitMaterialClassTypes(doc, getBeamsByRealMaterial, onlyLineBased);
        }

        /// <summary>
        /// Applies TypeFilter to all acquired types and sorts then in the new BeamTypesCahce.
        /// </summary>
        /// <param name="materialClassTypes"></param>
        /// <param name="typesFilter"></param>
        /// <param name="materialClass"></param>
        /// <param name="ruleDefaultBeamType"></param>
        /// <param name="familyNameFilter"></param>
        /// <param name="ct"></param>
        /// <param name="useTypeFilterStrict"></param>
        /// <param name="brace"></param>
        /// <param name="allowMetalAndWoodPlusFilter"></param>
        public static void FillBeamTypes(Document doc, TypesFilter typesFilter, BeamTypesCahce materialClassTypes, StructuralMaterialType materialClass, RuleParameterExtended ruleDefaultBeamType, List<string> familyNameFilter, ConfigurationType ct, bool useTypeFilterStrict = false, bool brace = false, bool allowMetalAndWoodPlusFilter = false)
        {
            materialClassTypes.FillBeamTypes(materialClass, typesFilter, ct, ruleDefaultBeamType, familyNameFilter, useTypeFilterStrict, brace, allowMetalAndWoodPlusFilter);
        }

        /// <summary>
        /// Lists the types by UniqueId; without useTypeUIDInsteadOfTypeName by name (FillBeamTypes).
        /// The list holds only types of the document, so checkExists needs no further test.
        /// </summary>
        public static void FillBeamTypesWithFamilySymbols(Document doc, TypesFilter typesFilter, BeamTypesCahce materialClassTypes, StructuralMaterialType materialClass, RuleParameterExtended ruleDefaultBeamType, List<string> familyNameFilter, ConfigurationType ct, bool useTypeFilterStrict = false, bool brace = false, bool allowMetalAndWoodPlusFilter = false,
            bool useTypeUIDInsteadOfTypeName = true, bool checkExists = false)
        {
            if (!useTypeUIDInsteadOfTypeName)
                materialClassTypes.FillBeamTypes(materialClass, typesFilter, ct, ruleDefaultBeamType, familyNameFilter, useTypeFilterStrict, brace, allowMetalAndWoodPlusFilter);
            else
                materialClassTypes.FillBeamTypesWithFamilySymbols(materialClass, typesFilter, ct, ruleDefaultBeamType, familyNameFilter, useTypeFilterStrict, brace, allowMetalAndWoodPlusFilter);
        }

        /// <summary>
        /// Adds one key per material in the cache except Undefined, and for the wood tool also
        /// skips Steel. The value then becomes materialClass if it is among the keys, otherwise the
        /// first key. Example: the cache has Wood and Steel, the wood tool is active and
        /// materialClass is Steel, so only Wood is added and ValueString becomes "Wood". If
        /// KeyValues is empty, First throws and the catch leaves ValueString unchanged.
        /// </summary>
        public static void FillMaterialClass(RuleParameterExtended ruleMaterial, BeamTypesCahce materialClassTypes, StructuralMaterialType materialClass)
        {
            try
            {
                var keys = materialClassTypes.TypeUniqueIdToSymbolDataMapp.Keys;
                foreach (var it in keys)
                {
                    if (it != StructuralMaterialType.Undefined)
                    {
                        if (GLOBAL_STATE.IsWoodTool() && it == StructuralMaterialType.Steel)
                            continue;

                        // The enum name serves as both key and display text, which is what
                        // materialClass.ToString() is compared against below.
                        string tip = Enum.GetName(typeof(StructuralMaterialType), it);
                        ruleMaterial.AddKeyValue(tip, tip, "");
                    }

                }

                if (ruleMaterial.KeyValues != null)
                {
                    if (ruleMaterial.KeyValues.Any(x => x.Key == materialClass.ToString()))
                        ruleMaterial.ValueString = materialClass.ToString();
                    else ruleMaterial.ValueString = ruleMaterial.KeyValues.First().Key;
                }
            }
            catch
            {
                //ignore
            }
        }
    }
}
