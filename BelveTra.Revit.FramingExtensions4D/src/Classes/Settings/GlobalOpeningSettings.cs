/*
 * Decides which Revit elements and categories count as openings that framing must go around, and
 * builds default opening configuration names. Category checks share the FramingOpeningCategories
 * list, with walls treated specially. Windows and doors are told apart from other opening kinds.
 * Names are built from a caller's prefix plus a fixed suffix chosen by bearing type and opening
 * type.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities;
using Autodesk.Revit.DB.Structure;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.SystemOpeningUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Settings
{
    public static class GlobalOpeningSettings
    {
        /// <summary>
        /// Builds a new list on every access, so a caller that changes the returned list does not
        /// affect later callers.
        /// </summary>
        public static List<BuiltInCategory> FramingOpeningCategories => new List<BuiltInCategory>
        {
            BuiltInCategory.OST_Windows,
            BuiltInCategory.OST_Doors,
            BuiltInCategory.OST_GenericModel,
            BuiltInCategory.OST_SWallRectOpening,
            BuiltInCategory.OST_RoofOpening,
            BuiltInCategory.OST_ShaftOpening,
            BuiltInCategory.OST_FloorOpening,
            BuiltInCategory.OST_Walls,
            BuiltInCategory.OST_ElectricalEquipment,
            BuiltInCategory.OST_SpecialityEquipment,
            BuiltInCategory.OST_MechanicalEquipment
        };

        /// <summary>
        /// Returns true for a listed category. A wall passes only as a curtain wall. A null
        /// element, a null category or any exception gives false.
        /// </summary>
        public static bool IsValidOpeningCategory(Element el)
        {
            try
            {
                if (el?.Category != null)
                {
                    // The category's integer id is compared as a BuiltInCategory value, so only
                    // built-in categories can match the list.
                    var bic = (BuiltInCategory)el.Category.Id.IntegerValue;
                    if (bic == BuiltInCategory.OST_Walls)
                    {
                        // Walls are in the list, but an ordinary wall is not an opening, so the
                        // result depends on the curtain-wall check alone.
                        return HostObjectUtilities.IsCurtainWall(el as HostObject);
                    }
                    return FramingOpeningCategories.Any(x => x == bic);
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Works from the category alone with no wall check. For example, OST_FloorOpening and
        /// OST_Walls give true, while OST_Doors and OST_Windows give false.
        /// </summary>
        public static bool IsNonDoorWindowOpening(BuiltInCategory bic)
        {
            if (bic == BuiltInCategory.OST_Windows ||
                bic == BuiltInCategory.OST_Doors)
            {
                return false;
            }
            return FramingOpeningCategories.Any(x => x == bic);
        }

        /// <summary>
        /// Accepts generic models and the three equipment categories only when the instance has a
        /// nonzero width and a nonzero height. A null element throws inside the try, so the result
        /// is false.
        /// </summary>
        public static bool IsGenericModelInsertWithHeightAndWidth(Element el)
        {
            try
            {
                if (el.Category != null &&
                    (CategoryUtils.IsElementOfCategory(el, BuiltInCategory.OST_GenericModel) ||
                    CategoryUtils.IsElementOfCategory(el, BuiltInCategory.OST_ElectricalEquipment) ||
                    CategoryUtils.IsElementOfCategory(el, BuiltInCategory.OST_SpecialityEquipment) ||
                    CategoryUtils.IsElementOfCategory(el, BuiltInCategory.OST_MechanicalEquipment)))
                {
                    // Both start at zero, so if GetWidthAndHeight leaves them unset the element is
                    // rejected.
                    double width = 0;
                    double height = 0;
                    SystemOpeningUtilities.GetWidthAndHeight(el as FamilyInstance, ref width, ref height);
                    return
                        !DoubleUtilities.IsDoublesEqual(width, 0) &&
                        !DoubleUtilities.IsDoublesEqual(height, 0);
                }
            }
            catch { }
            return false;
        }


        /// <summary>
        /// These are settable static fields, so changing one alters every name that
        /// GetDefaultOpeningConfiguration builds afterwards.
        /// </summary>
        public static string BearingWindowFrame = "Window Bearing Framing";
        public static string BearingDoorFrame = "Door Bearing Framing";
        public static string BearingOpeningFrame = "Opening Bearing Framing";
        public static string NonBearingWindowFrame = "Window Non-bearing Framing";
        public static string NonBearingDoorFrame = "Door Non-bearing Framing";
        public static string NonBearingOpeningFrame = "Opening Non-bearing Framing";

        /// <summary>
        /// Any BearingTypeOf other than Bearing is handled as non-bearing, and any opening type
        /// other than Window or Door uses the Opening name. No separator is added, so a prefix of
        /// "Ext " with a non-bearing door gives "Ext Door Non-bearing Framing".
        /// </summary>
        public static string GetDefaultOpeningConfiguration(FrameConfigurationData confData, string Preffix)
        {
            if (confData.BearingTypeOf == BearingType.Bearing)
            {
                if (confData.OpeningType == WallOpeningType.Window)
                {
                    return Preffix + BearingWindowFrame;
                }
                else if (confData.OpeningType == WallOpeningType.Door)
                {
                    return Preffix + BearingDoorFrame;
                }
                else return Preffix + BearingOpeningFrame;
            }
            else if (confData.OpeningType == WallOpeningType.Window)
            {
                return Preffix + NonBearingWindowFrame;
            }
            else if (confData.OpeningType == WallOpeningType.Door)
            {
                return Preffix + NonBearingDoorFrame;
            }
            else return Preffix + NonBearingOpeningFrame;
        }
    }
}
