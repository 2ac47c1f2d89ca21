namespace BelveTra.Revit.Extentions.InsertElements.VirtualGrid
{
    /// <summary>
    /// Names and values of the virtual-grid family parameters and the grid size limit.
    /// </summary>
    public class GlobalParametersVG
    {
        public const int VirtualGridMaxXYCount = 100;
        public const string VirtualGridClassificationTypeParameter = "VirtualGridClassificationType";
        public const string VirtualGridSubComponentParameter = "VirtualGridSubComponent";
        public const string VirtualGridSubComponentParameterValueSupply = "Supply";
        public const string VirtualGridSubComponentParameterValueReturn = "Return";
        public const string VirtualGridSubComponentParameterValueSprinkler = "Sprinkler";
    }
}
