using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model
{
    /// <summary>
    /// Which tool the smart details dialogs serve: the structural smart details or the MEP hangers.
    /// </summary>
    public enum SmartDetailsToolType
    {
        SmartDetails,
        MepHangers
    }

    public static class SmartDetailsToolTypeExtensions
    {
        public static bool IsMepHanges(this SmartDetailsToolType toolType)
        {
            return toolType == SmartDetailsToolType.MepHangers;
        }

        public static bool IsSmartDetails(this SmartDetailsToolType toolType)
        {
            return toolType == SmartDetailsToolType.SmartDetails;
        }
    }

    /// <summary>
    /// Category policy of the smart details tool: which categories a detail may connect to, which
    /// are searched as intersections, and which point-based elements are treated like line-based
    /// ones when connections and intersections are searched.
    /// </summary>
    public static class SmartDetailsGlobalSettings
    {
        public static SmartDetailsToolType SmartDetailsToolType = SmartDetailsToolType.SmartDetails;

        /// <summary>
        /// When off, a connection element found near the host is accepted without checking that
        /// the search line meets its faces.
        /// </summary>
        public static bool EnableConnectToCheckingWithIntersectingFaces = true;

        /// <summary>
        /// Point-based categories that may be the connection element, as line-based ones are.
        /// </summary>
        public static List<BuiltInCategory> AdditionalPointBasedConnetionCategories = new List<BuiltInCategory>()
        {
            BuiltInCategory.OST_StructConnections,
            BuiltInCategory.OST_GenericModel,
        };

        private static readonly List<BuiltInCategory> ConnectionCategories = new List<BuiltInCategory>()
        {
            BuiltInCategory.OST_StructuralFraming,
            BuiltInCategory.OST_StructuralColumns,
            BuiltInCategory.OST_StructuralFoundation,
            BuiltInCategory.OST_StructConnections,
            BuiltInCategory.OST_GenericModel,
            BuiltInCategory.OST_Walls,
            BuiltInCategory.OST_Parts,
            BuiltInCategory.OST_Floors,
            BuiltInCategory.OST_Roofs,
            BuiltInCategory.OST_Windows,
            BuiltInCategory.OST_PipeCurves,
            BuiltInCategory.OST_DuctCurves,
            BuiltInCategory.OST_CableTray,
            BuiltInCategory.OST_Conduit,
        };

        private static readonly List<BuiltInCategory> IntersectionCategories = new List<BuiltInCategory>()
        {
            BuiltInCategory.OST_StructuralFraming,
            BuiltInCategory.OST_PipeCurves,
            BuiltInCategory.OST_DuctCurves,
            BuiltInCategory.OST_CableTray,
            BuiltInCategory.OST_Conduit,
        };

        private static readonly List<BuiltInCategory> FamilyInstanceCategories = new List<BuiltInCategory>()
        {
            BuiltInCategory.OST_StructuralFraming,
            BuiltInCategory.OST_StructuralColumns,
            BuiltInCategory.OST_StructConnections,
            BuiltInCategory.OST_GenericModel,
            BuiltInCategory.OST_Windows,
        };

        /// <summary>
        /// A new list on each call; callers add to it.
        /// </summary>
        public static List<BuiltInCategory> GetSmartDetailsConnectionCategories()
        {
            return ConnectionCategories.ToList();
        }

        public static List<BuiltInCategory> GetSmartDetailsIntersectionCategories()
        {
            return IntersectionCategories.ToList();
        }

        public static bool FindConnectionsAllowPointBasedStrConnections()
        {
            return AdditionalPointBasedConnetionCategories.Count > 0;
        }

        public static HashSet<int> GetAllowedPointBasedElementsInConnectionIntersectionSearch()
        {
            return new HashSet<int>(AdditionalPointBasedConnetionCategories.Select(x => (int)x));
        }

        /// <summary>
        /// A family instance placed by a point, of an allowed point-based category.
        /// </summary>
        public static bool IsAllowedPointBasedElemenInConnectionIntersectionSearchIsLikeLineBase(Element element)
        {
            return element is FamilyInstance && element.Location is LocationPoint
                   && CategoryUtils.IsElementOfCategory(element, AdditionalPointBasedConnetionCategories);
        }

        public static bool IsFamilyInstanceCategorie(ElementId categoryId)
        {
            return categoryId != null && FamilyInstanceCategories.Any(x => (int)x == categoryId.IntegerValue);
        }

        /// <summary>
        /// Host categories (by caption) whose end and top/bottom captions are exchanged: a column's
        /// ends are its top and bottom.
        /// </summary>
        public static List<string> GetSwapEndTopCategoryNames()
        {
            return new List<string>() { SmartDetailSupportedCategories.GetCategoryNameFromBuiltInCategory(BuiltInCategory.OST_StructuralColumns) };
        }

        public static HashSet<string> GetSwapEndTopCategoryNamesHash()
        {
            return new HashSet<string>(GetSwapEndTopCategoryNames());
        }

        /// <summary>
        /// The language-independent folder name of a host category given by its caption (the
        /// category name without "OST_", e.g. "StructuralFraming"); an unknown caption is returned
        /// unchanged.
        /// </summary>
        public static string ConvertFromCategoryDisplayNameToRepositoryFolderName(string categoryDisplayName)
        {
            var bic = SmartDetailSupportedCategories.GetBuiltInCategoryFromName(categoryDisplayName);
            return bic == BuiltInCategory.INVALID ? categoryDisplayName : bic.ToString().Replace("OST_", "");
        }

        /// <summary>
        /// The caption of a host category given by its folder name; anything else (a caption
        /// already) is returned unchanged.
        /// </summary>
        public static string ConvertFromRepositoryFolderNameToCategoryDisplayName(string repositoryFolderName)
        {
            foreach (var item in SmartDetailSupportedCategories.HostCategoryToNameMapFull)
            {
                if (item.Key.ToString().Replace("OST_", "") == repositoryFolderName)
                    return item.Value;
            }
            return repositoryFolderName;
        }
    }
}
