/*
 * Classifies a Revit host object as bearing or non-bearing via HostObjectUtilities.IsBearing, and
 * turns either value into a display caption.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    public static class BearingTypeUtilities
    {
        public static BearingType GetBearingType(this HostObject frameHost)
        {
            if (HostObjectUtilities.IsBearing(frameHost))
            {
                return BearingType.Bearing;
            }

            return BearingType.NonBearing;
        }

        public static string GetCaption(BearingType bt)
        {
            // Any value other than Bearing gets the non-bearing caption.
            return bt == BearingType.Bearing ? "Bearing" : "Non-bearing";
        }
    }
}
