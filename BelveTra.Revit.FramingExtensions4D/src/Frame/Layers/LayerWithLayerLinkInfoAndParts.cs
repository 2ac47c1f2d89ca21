using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Frame.Layers
{
    /// <summary>
    /// A layer with its link settings and the Revit parts made from it.
    /// </summary>
    public class LayerWithLayerLinkInfoAndParts
    {
        public LayerAndLayersLinkInfo LayerWithLinkInfo { get; set; }

        public List<Part> Parts { get; set; } = new List<Part>();
    }
}
