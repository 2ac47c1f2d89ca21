namespace BelveTra.Revit.Extentions.Common.Serializations.RuleParameters
{
    /// <summary>
    /// A width and height in pixels that can be kept in the rule XML.
    /// </summary>
    public class SizeAc
    {
        public int Width;
        public int Height;
    }
}
