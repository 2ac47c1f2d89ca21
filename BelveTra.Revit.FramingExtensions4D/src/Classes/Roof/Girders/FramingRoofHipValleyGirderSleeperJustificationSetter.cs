using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders
{
    /// <summary>
    /// Roof members (hip, valley and ridge beams, girders, sleepers) are inserted on lines through the middle of their layer,
    /// so their section is centred on the location line.
    /// </summary>
    public static class FramingRoofHipValleyGirderSleeperJustificationSetter
    {
        public static void SetCenterParameters(FamilyInstance instance)
        {
            BeamCreator.SetCenterParameters(instance, ZJustification.Center);
        }
    }
}
