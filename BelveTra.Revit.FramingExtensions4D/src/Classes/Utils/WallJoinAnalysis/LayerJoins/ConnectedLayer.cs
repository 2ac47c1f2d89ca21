using BelveTra.CompoundStructureExtensions.Classes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils.WallJoinAnalysis.LayerJoins
{
    /// <summary>
    /// A layer of the current wall and the layer of the joined wall it meets at the corner (null
    /// when none is found).
    /// </summary>
    public class ConnectedLayer
    {
        public CompoundStructureLayerInfo Layer { get; }
        public CompoundStructureLayerInfo ConnectedTo { get; }

        public ConnectedLayer(CompoundStructureLayerInfo layer, CompoundStructureLayerInfo connectedTo)
        {
            Layer = layer;
            ConnectedTo = connectedTo;
        }
    }
}
