using Autodesk.Revit.DB;
using BelveTra.CompoundStructureExtensions.Classes;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts
{
    /// <summary>
    /// A layer of the framed host with the parts that lie in it, and how the layer's configuration
    /// treats them (split, hide, sheathing side).
    /// </summary>
    public class LayerAndParts
    {
        public CompoundStructureLayerInfo Layer { get; set; }
        public List<Part> Parts { get; set; } = new List<Part>();
        public bool SplitParts { get; set; }
        public bool IsFromNonSheathingLayer { get; set; }
        public bool HidePart { get; set; }
        public bool IsExternalSheathing { get; set; }
        public bool IsInternalSheathing { get; set; }
    }
}
