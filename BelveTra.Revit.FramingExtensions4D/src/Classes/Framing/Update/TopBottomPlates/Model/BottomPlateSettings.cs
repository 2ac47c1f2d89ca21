namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Model
{
    /// <summary>
    /// The joint block and the additional settings of a bottom plate or a bottom pad.
    /// </summary>
    public class BottomPlateSettings : PlateSettings
    {
        public BottomPlateSettings()
        {
        }
    }
}
