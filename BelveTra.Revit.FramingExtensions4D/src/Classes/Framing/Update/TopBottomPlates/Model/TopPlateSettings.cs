namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Model
{
    /// <summary>
    /// The joint block and the additional settings of a top plate or a top cover.
    /// </summary>
    public class TopPlateSettings : PlateSettings
    {
        public TopPlateSettings()
        {
        }
    }
}
