/*
 * Tells which plates a top/bottom plate rotation setting enables.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel
{
    public static class TopBottomPlateOnFacePlaneRotationExtensions
    {
        //checks
        public static bool AllowBottomPlate(this TopBottomPlateOnFacePlaneRotation enu)
        {
            // TopAndBottomPlate counts for both methods, so it passes this check and
            // AllowTopPlate.
            return enu is TopBottomPlateOnFacePlaneRotation.BottomPlate or TopBottomPlateOnFacePlaneRotation.TopAndBottomPlate;
        }
        public static bool AllowTopPlate(this TopBottomPlateOnFacePlaneRotation enu)
        {
            return enu is TopBottomPlateOnFacePlaneRotation.TopPlate or TopBottomPlateOnFacePlaneRotation.TopAndBottomPlate;
        }
    }
}
