namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel
{
    /// <summary>
    /// Kind of Top bottom plate on face plane rotation (members as the framing code uses them).
    /// </summary>
    public enum TopBottomPlateOnFacePlaneRotation
    {
        TopAndBottomPlate,
        BottomPlate,
        TopPlate
    }
}
