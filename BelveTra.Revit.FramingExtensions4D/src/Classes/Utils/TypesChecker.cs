/*
 * Re-links saved type references in framing settings, such as join items, ridge blocks and detail
 * tabs, to family symbols in a BeamTypesCahce. The FindAndSetType overloads walk configuration
 * objects and pass each reference into a tiered lookup: an exact match under the requested
 * material, then under each other material key in the cache, then a family-name fallback. Each
 * outcome is written back through CheckTypeUtils.SetType. The IsAllLayeredTypesValid overloads
 * re-link items in the same way and report whether any item needed the fallback. Exceptions are
 * swallowed at every level, so callers get null results or partial updates instead of errors.
 */
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details.AdditionalDetails;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FaceBasedObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    /// <summary>
    /// Re-links saved type references against a BeamTypesCahce, applying the types filter passed in
    /// unless a caller opts out.
    /// </summary>
    public class TypesChecker
    {
        /// <summary>
        /// Shared by every lookup in the class; only the useFilter = false branch of the
        /// single-material lookup passes no filter to the cache.
        /// </summary>
        private TypesFilter _typesFilter;

        public TypesChecker(TypesFilter typesFilter)
        {
            // Stored as given with no null check, so a null filter reaches the cache calls
            // unchanged.
            _typesFilter = typesFilter;
        }

        /// <summary>
        /// Lookup order: the given material first, then every other material key in the cache, then
        /// a match by family name only. Only the last step marks the reference as not found in the
        /// current project. Returns null if the cache is null or every step fails.
        /// </summary>
        public Autodesk.Revit.DB.FamilySymbol FindAndSetType(BeamTypesCahce beamCache, StructuralMaterialType materialType, CommonTypeInfoBase commonTypeInfo, bool useFilter = true)
        {
            // Stays null when the cache is null or when an exception is thrown before any lookup
            // assigns it.
            Autodesk.Revit.DB.FamilySymbol foundFs = null;
            try
            {
                // With a null cache no lookup runs and nothing is written back into
                // commonTypeInfo.
                if (beamCache != null)
                {
                    // This call already writes back its result, so a miss here records the
                    // original-identity snapshot before any other material is tried.
                    foundFs = FindAndSetType(commonTypeInfo, beamCache, materialType, useFilter);
                    if (foundFs == null)
                    {
                        // The keys are material types, and the loop does not skip materialType, so
                        // that material may be queried a second time.
                        if (beamCache.TypeUniqueIdToSymbolDataMapp != null)
                        {
                            foreach (var otherType in beamCache.TypeUniqueIdToSymbolDataMapp.Keys)
                            {
                                // A miss here writes back again, but the snapshot is created only
                                // while it is absent, so it keeps the first saved identity.
                                foundFs = FindAndSetType(commonTypeInfo, beamCache, otherType, useFilter);
                                if (foundFs != null)
                                {
                                    // The first hit wins, in the map's key enumeration order.
                                    break;
                                }
                            }
                        }
                    }

                    if (foundFs == null)
                    {
                        // The fallback passes _typesFilter even when useFilter is false, so an
                        // unfiltered call can still be narrowed by the filter at this step.
                        foundFs = beamCache.FindTypeByFamilyName(commonTypeInfo, materialType, _typesFilter);
                        // Runs even when the family-name match is null. In that case only the
                        // original-identity snapshot is recorded.
                        CheckTypeUtils.SetType(commonTypeInfo, foundFs, false);
                    }
                }
            }
            catch
            {
            }

            // If SetType throws after a symbol was assigned, the catch still returns that symbol
            // even though the write-back did not finish.
            return foundFs;
        }

        /// <summary>
        /// The items are re-linked as a side effect of the item-collection validation overload,
        /// which rewrites each item that needs the family-name fallback.
        /// </summary>
        public void FindAndSetType(FrameConfigurationInfo configuration, RotatableConnectionBase commonTypeInfo, BeamTypesCahce beamCache, StructuralMaterialType materialType)
        {
            try
            {
                // A null CustomConnection or Definition throws here, and the catch leaves every
                // item untouched.
                bool res = IsAllLayeredTypesValid(commonTypeInfo.CustomConnection.Definition.Items, beamCache, materialType);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The lookup result is written back even when it is null, which records the
        /// original-identity snapshot on a miss.
        /// </summary>
        private Autodesk.Revit.DB.FamilySymbol FindAndSetType(CommonTypeInfoBase commonTypeInfo, BeamTypesCahce beamCache, StructuralMaterialType materialType, bool useFilter = true)
        {
            // Single-material step used by the tiered lookup above.
            Autodesk.Revit.DB.FamilySymbol foundFs = null;
            try
            {
                if (beamCache != null)
                {
                    // With useFilter false the cache gets a null filter, so any type of the
                    // material can match.
                    if (useFilter)
                    {
                        foundFs = beamCache.FindType(commonTypeInfo, materialType, _typesFilter);
                    }
                    else
                    {
                        foundFs = beamCache.FindType(commonTypeInfo, materialType, null);
                    }

                    // foundInCurrentProject defaults to true, so a hit marks the reference as
                    // found and refreshes its name or UniqueId.
                    CheckTypeUtils.SetType(commonTypeInfo, foundFs);
                }
            }
            catch
            {
            }

            return foundFs;
        }

        /// <summary>
        /// The left side is always checked. The right side is checked only when checkRight is true.
        /// Any exception makes the result false.
        /// </summary>
        public bool IsAllLayeredTypesValid(CustomTrimmerType customTrimmerType, BeamTypesCahce beamCache, StructuralMaterialType materialType, bool checkRight = true)
        {
            // Starts true, so a trimmer with neither side defined counts as valid.
            bool res = true;
            try
            {
                if (customTrimmerType?.CustomTypeLeft?.Definition?.Items != null)
                {
                    // The left result is assigned and the right is ANDed in later. For example,
                    // left false and right true give false.
                    res = IsAllLayeredTypesValid(customTrimmerType.CustomTypeLeft.Definition.Items, beamCache, materialType);
                }

                if (customTrimmerType?.CustomTypeRight?.Definition?.Items != null)
                {
                    // With checkRight false the right items are neither validated nor re-linked.
                    if (checkRight)
                    {
                        var rs = IsAllLayeredTypesValid(customTrimmerType.CustomTypeRight.Definition.Items, beamCache, materialType);
                        res &= rs;
                    }
                }
            }
            catch
            {
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Returns false if any item needed the family-name fallback, even when that fallback found
        /// a substitute. Exceptions thrown per item are swallowed and leave the result unchanged.
        /// </summary>
        public bool IsAllLayeredTypesValid(ICollection<CustomJoinItemWithType> layeredTypes, BeamTypesCahce beamCache, StructuralMaterialType materialType)
        {
            // An empty collection leaves this true.
            bool res = true;
            try
            {
                // A null collection throws here, and the outer catch turns the result into false.
                foreach (var customJoinItemTrimmerWithTypes in layeredTypes)
                {
                    try
                    {
                        // A hit does not call SetType, so the item's stored identity is left as
                        // saved.
                        var foundFs = beamCache.FindType(customJoinItemTrimmerWithTypes.TypeDefinition, materialType, _typesFilter);

                        if (foundFs == null)
                        {
                            // Cleared before the fallback runs, so an exception thrown in the
                            // fallback still leaves the result false.
                            res = false;
                            foundFs = beamCache.FindTypeByFamilyName(customJoinItemTrimmerWithTypes.TypeDefinition, materialType, _typesFilter);
                            // Passing false records the original-identity snapshot whether or not
                            // a substitute was found.
                            CheckTypeUtils.SetType(customJoinItemTrimmerWithTypes.TypeDefinition, foundFs, false);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
                res = false;
            }

            return res;
        }

        public bool IsAllLayeredTypesValid(ICollection<Joins.CustomFramingJoins.ViewModel.ItemInJoinVm> layeredTypes, BeamTypesCahce beamCache, StructuralMaterialType materialType)
        {
            // Same rules as the CustomJoinItemWithType overload, applied to view-model items.
            bool res = true;
            try
            {
                foreach (var customJoinItemTrimmerWithTypes in layeredTypes)
                {
                    try
                    {
                        // Null items or items without a definition count as invalid and are
                        // skipped.
                        if (customJoinItemTrimmerWithTypes == null || customJoinItemTrimmerWithTypes.TypeDefinition == null)
                        {
                            res = false;
                            continue;
                        }

                        // Only non-null items with a definition reach the lookup.
                        var foundFs = beamCache.FindType(customJoinItemTrimmerWithTypes.TypeDefinition, materialType, _typesFilter);

                        if (foundFs == null)
                        {
                            res = false;
                            // The fallback result, even when null, is written into the item's own
                            // TypeDefinition.
                            foundFs = beamCache.FindTypeByFamilyName(customJoinItemTrimmerWithTypes.TypeDefinition, materialType, _typesFilter);
                            CheckTypeUtils.SetType(customJoinItemTrimmerWithTypes.TypeDefinition, foundFs, false);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
                res = false;
            }

            return res;
        }

        /// <summary>
        /// On the fallback path the item is passed with foundInCurrentProject = true, so no
        /// OriginallyNotFoundInProject snapshot is taken here.
        /// </summary>
        public bool IsAllLayeredTypesValid<T>(List<T> layeredTypes, BeamTypesCahce beamCache, StructuralMaterialType materialType) where T : SerializedType
        {
            // An empty list gives true, and a null list gives false through the outer catch.
            bool res = true;
            try
            {
                foreach (var customJoinItemTrimmerWithTypes in layeredTypes)
                {
                    try
                    {
                        // The item itself is the saved reference, so a hit leaves it unchanged.
                        var foundFs = beamCache.FindType(customJoinItemTrimmerWithTypes, materialType, _typesFilter);

                        if (foundFs == null)
                        {
                            res = false;
                            foundFs = beamCache.FindTypeByFamilyName(customJoinItemTrimmerWithTypes, materialType, _typesFilter);
                            // Because T is constrained to SerializedType, this binds to the
                            // SerializedType overload, which stores the flag in
                            // FoundInCurrentProject.
                            CheckTypeUtils.SetType(customJoinItemTrimmerWithTypes, foundFs, true);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Updates the three identity strings in place. isAllTypesValid is only ever set to false,
        /// never back to true, so the caller should initialize it.
        /// </summary>
        public void CheckType(BeamTypesCahce materialTypes, StructuralMaterialType mt, ref string TypeUID, ref string TypeFamilyName, ref string TypeName,
            ref bool isAllTypesValid)
        {
            // An exception, such as one from a null materialTypes, leaves all the ref values as
            // they were.
            try
            {
                Autodesk.Revit.DB.FamilySymbol foundFs;

                // In by-id mode a miss leaves every value unchanged and does not clear
                // isAllTypesValid.
                if (GLOBAL_SETTINGS.TEMPORARY_FIND_TYPES_BY_ID)
                {
                    // The same cache query runs in both modes. Only the fields written back
                    // differ.
                    foundFs = materialTypes.FindType(TypeUID, TypeFamilyName, TypeName, mt, _typesFilter);
                    if (foundFs != null)
                    {
                        // In by-id mode the names are refreshed from the hit and TypeUID is kept.
                        TypeFamilyName = foundFs.Family.Name;
                        TypeName = foundFs.Name;
                    }
                }
                else
                {
                    foundFs = materialTypes.FindType(TypeUID, TypeFamilyName, TypeName, mt, _typesFilter);

                    if (foundFs != null)
                    {
                        // An exact hit refreshes only TypeUID and leaves the validity flag
                        // untouched.
                        TypeUID = foundFs.UniqueId;
                    }
                    else
                    {
                        // Only the family name is used here, so any type in that family that
                        // passes the filter can be taken.
                        foundFs = materialTypes.FindTypeByFamilyName(TypeFamilyName, mt, _typesFilter);
                        if (foundFs != null)
                        {
                            // When the fallback also misses, TypeUID keeps its saved value.
                            TypeUID = foundFs.UniqueId;
                        }

                        // Set to false even when the family-name fallback found a substitute.
                        isAllTypesValid = false;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The main configuration is resolved first, then each additional tab, all against the
        /// face-based cache.
        /// </summary>
        public void FindAndSetType(VerticalHolesInfo detailsConfiguration, BeamTypesCahce beamCacheFaceBased, StructuralMaterialType materialType)
        {
            try
            {
                if (detailsConfiguration != null)
                {
                    // With three arguments, overload resolution prefers the private overload that
                    // has no optional parameter, so the filter is always applied here.
                    FindAndSetType(beamCacheFaceBased, materialType, detailsConfiguration);
                    if (detailsConfiguration.AdditionalTabs != null)
                    {
                        // Tabs are resolved in list order after the main configuration.
                        foreach (var additionalTab in detailsConfiguration.AdditionalTabs)
                        {
                            // A null tab is absorbed by the catch in the lookup, and the loop goes
                            // on to the next tab.
                            FindAndSetType(beamCacheFaceBased, materialType, additionalTab);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        public void FindAndSetType(AdditionalDetails additionalDetails, BeamTypesCahce beamCacheFaceBased, StructuralMaterialType materialType)
        {
            try
            {
                if (additionalDetails?.AdditionalTabs != null)
                {
                    foreach (var additionalTab in additionalDetails.AdditionalTabs)
                    {
                        // A null tab throws while TypeInfo is read, outside the lookup's own
                        // catch, so the remaining tabs are skipped.
                        FindAndSetType(beamCacheFaceBased, materialType, additionalTab.TypeInfo);
                    }
                }
            }
            catch
            {
            }
        }

        public void FindAndSetType(FrameRidgeSettings ridgeSettings, BeamTypesCahce beamCache, StructuralMaterialType materialType)
        {
            try
            {
                // Each ridge block is resolved independently. Null settings or null blocks pass
                // null down, where the lookup's catch absorbs them.
                FindAndSetType(ridgeSettings?.SteppedTopPlateRidge?.Block, beamCache, materialType);

                FindAndSetType(ridgeSettings?.SimpleTopPlateRidge?.Block, beamCache, materialType);
                FindAndSetType(ridgeSettings?.CrippleTopPlateRidge?.Block, beamCache, materialType);

                // Bottom plates are resolved after top plates and before the middle stud. Because
                // each call catches its own failures, one failing block does not stop the rest.
                FindAndSetType(ridgeSettings?.SteppedBottomPlateRidge?.Block, beamCache, materialType);
                FindAndSetType(ridgeSettings?.SimpleBottomPlateRidge?.Block, beamCache, materialType);
                FindAndSetType(ridgeSettings?.CrippledBottomPlateRidge?.Block, beamCache, materialType);

                FindAndSetType(ridgeSettings?.MiddleStudRidge?.Block, beamCache, materialType);
            }
            catch
            {
            }
        }

        public void FindAndSetType(CustomConnectionBase customConnection, BeamTypesCahce beamCache, StructuralMaterialType materialType)
        {
            try
            {
                try
                {
                    // A null connection or definition throws here and is caught, so nothing is
                    // re-linked.
                    bool res = IsAllLayeredTypesValid(customConnection.Definition.Items, beamCache, materialType);
                }
                catch
                {
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same lookup order as the public overload, but it always applies the types filter.
        /// </summary>
        private Autodesk.Revit.DB.FamilySymbol FindAndSetType(BeamTypesCahce beamCache, StructuralMaterialType materialType, CommonTypeInfoBase commonTypeInfo)
        {
            // Returns null when the cache is null or every tier misses.
            Autodesk.Revit.DB.FamilySymbol foundFs = null;
            try
            {
                if (beamCache != null)
                {
                    // Uses the single-material step with its default useFilter of true.
                    foundFs = FindAndSetType(commonTypeInfo, beamCache, materialType);
                    // The null check on the map is folded into the same condition, so a null map
                    // skips straight to the family-name fallback.
                    if (foundFs == null && beamCache.TypeUniqueIdToSymbolDataMapp != null)
                    {
                        foreach (var otherType in beamCache.TypeUniqueIdToSymbolDataMapp.Keys)
                        {
                            foundFs = FindAndSetType(commonTypeInfo, beamCache, otherType);
                            if (foundFs != null)
                            {
                                break;
                            }
                        }
                    }

                    if (foundFs == null)
                    {
                        // The fallback uses only the originally requested material, not the
                        // material keys tried in the loop.
                        foundFs = beamCache.FindTypeByFamilyName(commonTypeInfo, materialType, _typesFilter);
                        // Passing false marks a substitute as not found in the current project and
                        // records the snapshot if it is still absent.
                        CheckTypeUtils.SetType(commonTypeInfo, foundFs, false);
                    }
                }
            }
            catch
            {
            }

            // As in the public overload, a symbol assigned before a later exception is still
            // returned.
            return foundFs;
        }
    }
}
