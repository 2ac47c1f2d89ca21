/*
 * Holds the static category tables and predicates that decide which Revit categories may host
 * smart details and which may be placed as details. There are two host sets, and the choice
 * between them is made on each call from SmartDetailsGlobalSettings.SmartDetailsToolType, so
 * IsCategorySupported and every method built on it follows the current tool type. Host categories
 * and their localized captions are converted in both directions through HostCategoryToNameMapFull.
 * For an Element, category membership is refined further: parts are judged by their host, and
 * roofs by how many faces RoofUtilities returns.
 */
using BelveTra.CollectionExtensions;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.ElementUtils.PartUtilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations
{
    public static class SmartDetailSupportedCategories
    {     
        public static bool EnableMepFittings = false;
        
        /// <summary>
        /// Categories accepted as details; IsSuppordedDetail only checks the keys, so the
        /// SelectCategory values are not read in this class.
        /// </summary>
        public static Dictionary<BuiltInCategory, SelectCategory> DetailCategoryToNameMap =
            new Dictionary<BuiltInCategory, SelectCategory>()
            {
                {BuiltInCategory.OST_StructuralFraming, SelectCategory.structuralframing },
                {BuiltInCategory.OST_StructConnections, SelectCategory.structuralconnections },
                {BuiltInCategory.OST_GenericModel, SelectCategory.genericmodel },
                {BuiltInCategory.OST_MechanicalEquipment, SelectCategory.MechanicalEquipment },
                {BuiltInCategory.OST_ElectricalEquipment, SelectCategory.ElectricalEquipment },
                {BuiltInCategory.OST_DuctAccessory, SelectCategory.DuctAccesories },
                {BuiltInCategory.OST_PipeAccessory, SelectCategory.PipeAccesories },
                {BuiltInCategory.OST_CableTrayFitting, SelectCategory.CableTrayFitting},
                {BuiltInCategory.OST_ConduitFitting, SelectCategory.ConduitFitting},
                {BuiltInCategory.OST_DuctFitting, SelectCategory.DuctFitting},
                {BuiltInCategory.OST_PipeFitting, SelectCategory.PipeFitting},
                {BuiltInCategory.OST_FabricationHangers, SelectCategory.FabricationDuctwork},
            };

        /// <summary>
        /// Captions are fetched once, when the static fields are initialized, so they reflect the
        /// localization active at that moment. Reverse lookup returns the first category whose
        /// caption matches.
        /// </summary>
        public static Dictionary<BuiltInCategory, string> HostCategoryToNameMapFull =
            new Dictionary<BuiltInCategory, string>()
            {
                {BuiltInCategory.OST_Walls ,Ac.Mui.Localization.GetString("globalCaptionWalls")},
                {BuiltInCategory.OST_Parts ,Ac.Mui.Localization.GetString("globalCaptionParts")},
                {BuiltInCategory.OST_StructuralFraming ,Ac.Mui.Localization.GetString("globalCaptionStructuralFraming")},
                {BuiltInCategory.OST_GenericModel ,Ac.Mui.Localization.GetString("globalCaptionLineBasedGenericModel")},
                {BuiltInCategory.OST_CurtainWallPanels,Ac.Mui.Localization.GetString("globalCaptionCurtainPanels") },
                {BuiltInCategory.OST_StructuralColumns,Ac.Mui.Localization.GetString("globalCaptionStructuralColumns") },
                {BuiltInCategory.OST_StructuralFoundation,Ac.Mui.Localization.GetString("globalCaptionStructuralFoundations") },
                {BuiltInCategory.OST_Floors,Ac.Mui.Localization.GetString("globalCaptionFloors") },
                {BuiltInCategory.OST_Roofs,Ac.Mui.Localization.GetString("globalCaptionRoofs") },
                {BuiltInCategory.OST_DuctCurves,Ac.Mui.Localization.GetString("globalCaptionDucts") },
                {BuiltInCategory.OST_PipeCurves,Ac.Mui.Localization.GetString("globalCaptionPipes") },
                {BuiltInCategory.OST_CableTray,Ac.Mui.Localization.GetString("globalCaptionCableTrays") },
                {BuiltInCategory.OST_Conduit,Ac.Mui.Localization.GetString("globalCaptionConduits") },
                { BuiltInCategory.OST_CableTrayFitting, Ac.Mui.Localization.GetString("globalCaptionCableTrayFittings")},
                { BuiltInCategory.OST_ConduitFitting, Ac.Mui.Localization.GetString("globalCaptionConduitFittings")},
                { BuiltInCategory.OST_DuctFitting, Ac.Mui.Localization.GetString("globalCaptionDuctFittings")},
                { BuiltInCategory.OST_PipeFitting, Ac.Mui.Localization.GetString("globalCaptionPipeFittings")},
                { BuiltInCategory.OST_FabricationDuctwork, Ac.Mui.Localization.GetString("globalCaptionFabricationDuctwork")},
                { BuiltInCategory.OST_FabricationPipework, Ac.Mui.Localization.GetString("globalCaptionFabricationPipework")},
                { BuiltInCategory.OST_FabricationContainment, Ac.Mui.Localization.GetString("globalCaptionFabricationContainment")}
            };

        /// <summary>
        /// Host set used when the tool type is not the MEP hangers variant.
        /// </summary>
        private static HashSet<BuiltInCategory> StandartSmartDetailsSupportedCategories = new HashSet<BuiltInCategory>()
        {
            BuiltInCategory.OST_Walls,
            BuiltInCategory.OST_Parts,
            BuiltInCategory.OST_StructuralFraming,
            BuiltInCategory.OST_GenericModel,
            BuiltInCategory.OST_CurtainWallPanels,
            BuiltInCategory.OST_StructuralColumns,
            BuiltInCategory.OST_StructuralFoundation,
            BuiltInCategory.OST_Floors,
            BuiltInCategory.OST_Roofs,
        };

        /// <summary>
        /// The standard host categories plus the MEP curve and fabrication categories, used for the
        /// MEP hangers tool type.
        /// </summary>
        private static HashSet<BuiltInCategory> FullSmartDetailsSupportedCategories = new HashSet<BuiltInCategory>()
        {
            //CommonSmartDetailsSupportedHostCategories
            BuiltInCategory.OST_Walls,
            BuiltInCategory.OST_Parts,
            BuiltInCategory.OST_StructuralFraming,
            BuiltInCategory.OST_GenericModel,
            BuiltInCategory.OST_CurtainWallPanels,
            BuiltInCategory.OST_StructuralColumns,
            BuiltInCategory.OST_StructuralFoundation,
            BuiltInCategory.OST_Floors,
            BuiltInCategory.OST_Roofs,
            //MEPC categories
            BuiltInCategory.OST_DuctCurves,
            BuiltInCategory.OST_PipeCurves,
            BuiltInCategory.OST_CableTray,
            BuiltInCategory.OST_Conduit,
            BuiltInCategory.OST_FabricationDuctwork,
            BuiltInCategory.OST_FabricationPipework,		
            BuiltInCategory.OST_FabricationContainment,
            BuiltInCategory.OST_FabricationContainment
        };


        /// <summary>
        /// Maps an MEP host to the fitting category searched for it; all three fabrication hosts
        /// map to duct fittings.
        /// </summary>
        public static Dictionary<BuiltInCategory, BuiltInCategory> MepHostToAvailableMepFittings = new Dictionary<BuiltInCategory, BuiltInCategory>()
        {
            {BuiltInCategory.OST_CableTray, BuiltInCategory.OST_CableTrayFitting },
            {BuiltInCategory.OST_Conduit, BuiltInCategory.OST_ConduitFitting},
            {BuiltInCategory.OST_DuctCurves, BuiltInCategory.OST_DuctFitting},
            {BuiltInCategory.OST_PipeCurves, BuiltInCategory.OST_PipeFitting},
            {BuiltInCategory.OST_FabricationDuctwork, BuiltInCategory.OST_DuctFitting},
            {BuiltInCategory.OST_FabricationPipework, BuiltInCategory.OST_DuctFitting},
            {BuiltInCategory.OST_FabricationContainment, BuiltInCategory.OST_DuctFitting},
        };
        /// <summary>
        /// Fitting part types accepted by IsValidFittingPartType.
        /// </summary>
        private static List<PartType> ValidFittingsPartTypes = new List<PartType>() { PartType.Elbow, PartType.Transition, PartType.Tee };

        /// <summary>
        /// Returns the stored set instance itself rather than a copy, so any change a caller makes
        /// to it alters the shared configuration.
        /// </summary>
        public static HashSet<BuiltInCategory> GetSmartDetailBasedToolSupportedHostCategories()
        {
            if (SmartDetailsGlobalSettings.SmartDetailsToolType.IsMepHanges())
            {
                return FullSmartDetailsSupportedCategories;
            }
            else
            {
                return StandartSmartDetailsSupportedCategories;
            }
        }

        public static bool IfFabricationParts(this BuiltInCategory bic)
        {
            return bic == BuiltInCategory.OST_FabricationDuctwork || bic == BuiltInCategory.OST_FabricationPipework
                                                                  || bic == BuiltInCategory.OST_FabricationContainment;

        }

        public static bool IsMep(this BuiltInCategory bic)
        {
            // True for a mapped MEP host or for any fitting category it maps to; the Values check
            // is a linear scan.
            return MepHostToAvailableMepFittings.ContainsKey(bic) || MepHostToAvailableMepFittings.Values.Contains(bic);
        }
        public static bool IsFamilyBasedCategory(BuiltInCategory bic)
        {
            // Requires support by the current tool first, so for example StructuralFraming yields
            // true in either mode while Walls always yields false.
            if (IsCategorySupported(bic))
            {
                return bic == BuiltInCategory.OST_StructuralFraming || bic == BuiltInCategory.OST_GenericModel
                       || bic == BuiltInCategory.OST_StructuralColumns;
            }

            return false;
        }
        /// <summary>
        /// A caption resolves to a host category and then to its fitting; for example the Ducts
        /// caption gives OST_DuctCurves and then OST_DuctFitting, and an unknown caption gives
        /// INVALID.
        /// </summary>
        public static BuiltInCategory GetFittingCategoryFromMepCategory(string hostCatagory)
        {
            BuiltInCategory hostBic = SmartDetailSupportedCategories.GetBuiltInCategoryFromName(hostCatagory);

            if (MepHostToAvailableMepFittings.ContainsKey(hostBic))
            {
                return MepHostToAvailableMepFittings[hostBic];
            }
            else
            {
                return BuiltInCategory.INVALID;
            }
        }
        public static bool IsValidFittingPartType(PartType partType)
        {
            return ValidFittingsPartTypes.Contains(partType);
        }
        /// <summary>
        /// Always uses the full host set, whatever the tool type, converted to integer category
        /// ids.
        /// </summary>
        public static List<int> GetAllowedDeleteUpdateGravityPointCategories()
        {
            return FullSmartDetailsSupportedCategories.Select(x => (int)x).ToList();
        }

        public static bool IsSuppordedDetail(BuiltInCategory bic)
        {
            return DetailCategoryToNameMap.ContainsKey(bic);
        }
        /// <summary>
        /// Null or invalid elements are rejected before their category is read.
        /// </summary>
        public static bool IsSuppordedDetail(Element detail)
        {
            if (detail != null && detail.IsValidObject)
            {
                BuiltInCategory bic = CategoryUtils.GetBuiltInCategory(detail.Category);
                return IsSuppordedDetail(bic);
            }
            return false;
        }

        public static bool IsCategorySupported(Element host)
        {
            // Null or invalid elements are rejected before their category is read.
            if (host != null && host.IsValidObject)
            {
                BuiltInCategory bic = CategoryUtils.GetBuiltInCategory(host.Category);
                bool isSupported = IsCategorySupported(bic);
                
                // For parts, the category result is replaced by the host-based check, not combined
                // with it.
                if (CategoryUtils.IsElementOfCategory(host, BuiltInCategory.OST_Parts))
                {
                    isSupported = IsPartSupportedForDetails(host);
                }
                // For roofs, the face check is combined with the earlier result, so an unsupported
                // category stays unsupported.
                if (host is RoofBase)
                {
                    isSupported = IsRoofSupportedForDetailsHost(host as RoofBase, isSupported);
                }

                return isSupported;
            }

            return false;
        }

        public static bool IsRoofSupportedForDetailsHost(RoofBase host, bool isSupported)
        {
            // A roof is rejected when more than one face comes back; for example isSupported true
            // with 2 faces gives false, and with 1 face it stays true.
            isSupported = isSupported && !(RoofUtilities.GetTopOrBottomFaces(host, true).Size > 1);
            return isSupported;
        }
        public static BuiltInCategory GetBuiltInCategoryFromName(string name)
        {
            // Captions are compared with ordinal, case-sensitive equality, and INVALID comes back
            // when none matches.
            foreach (var item in HostCategoryToNameMapFull)
            {
                if (item.Value == name)
                {
                    return item.Key;
                }
            }

            return BuiltInCategory.INVALID;
        }

        public static string GetCategoryNameFromBuiltInCategory(BuiltInCategory bic)
        {
            if (HostCategoryToNameMapFull.ContainsKey(bic))
            {
                return HostCategoryToNameMapFull[bic];
            }
            // Unmapped categories give an empty string rather than throwing.
            return string.Empty;
        }

        public static bool IsElementCategoryMatchingCategoryName(Element element, string categoryName)
        {
            // Unlike IsCategorySupported(Element), this ignores the tool type and the roof face
            // check; it only tests the element against the captioned category.
            BuiltInCategory bic = GetBuiltInCategoryFromName(categoryName);

            if (bic != BuiltInCategory.INVALID)
            {
                bool isMatching = CategoryUtils.IsElementOfCategory(element, bic);
                // A matching part is accepted only if its host qualifies.
                if (isMatching && CategoryUtils.IsElementOfCategory(element, BuiltInCategory.OST_Parts))
                {
                    isMatching = IsPartSupportedForDetails(element);
                }
                return isMatching;
            }

            return false;
        }

        public static bool IsPartSupportedForDetails(Element element)
        {
            // A part qualifies through its host: walls must pass IsWallSupportedForDetails, floors
            // and roofs qualify by type alone, and any other host is rejected.
            Element host = PartUtilities.GetPartsHost(element as Part);
            if (host is Wall)
            {
                return IsWallSupportedForDetails(host as Wall);
            }
            else return host is Floor || host is RoofBase;
        }

        public static bool IsWallSupportedForDetails(Wall wall)
        {
            // Only basic walls whose recalculated location curve is a straight Line are accepted;
            // other wall kinds and curved walls return false.
            if (wall!= null && wall.WallType.Kind == WallKind.Basic)
            {
                Curve curve = LocationExtensionUtils.GetLocationCurveCurveRecalculated(wall);
                if (curve is Line)
                {
                    return true;
                }
            }
            return false;
        }
        public static bool IsCategorySupported(BuiltInCategory bic)
        {
            // The set is chosen at call time, so the same category can be supported in one tool
            // mode and not in another.
            return GetSmartDetailBasedToolSupportedHostCategories().Contains(bic);
        }

        public static HashSet<int> GetAllowedHostCategoryHashSet()
        {
            // Integer form of the current host set, for comparisons against raw category ids.
            return SmartDetailSupportedCategories.GetSmartDetailBasedToolSupportedHostCategories()
                .Select(x => (int)x).ToHashSetExt();
        }
    }
}
