namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile.CurtainWallModel.Classes
{
    /// <summary>
    /// A level of the project the curtain wall's facade is laid out against.
    /// </summary>
    public class LevelsObject
    {
    }
}
