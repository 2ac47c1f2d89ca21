using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost
{
    /// <summary>
    /// A problem found in the layers (compound structure) of a host type; FrameHost is the host
    /// whose type properties the report opens.
    /// </summary>
    public class CompoundStructureLayerValidationResult : IValidationResultBase
    {
        public Element Element { get; set; }
        public Element FrameHost { get; set; }
        public string ElementId { get; set; }
        public string ElementName { get; set; }
        public string Message { get; set; }

        public CompoundStructureLayerValidationResult()
        {
        }
    }
}
