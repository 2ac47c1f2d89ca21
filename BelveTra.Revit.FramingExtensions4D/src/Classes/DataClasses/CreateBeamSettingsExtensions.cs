using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    public static class CreateBeamSettingsExtensions
    {
        /// <summary>
        /// Turns the beam to face the given direction with these settings (reversed when
        /// rotate180, after the member's flip setting): CommonTypeInfoBase.RotateBeamRevit.
        /// </summary>
        public static void RotateBeamRevit(this TotalFrame.CreateBeamSettings settings, FamilyInstance fi, XYZ direction, bool rotate180 = false, FramingBeam fb = null)
        {
            CommonTypeInfoBase.RotateBeamRevit(settings, fi, direction, rotate180, fb);
        }
    }
}
