using BelveTra.CompoundStructureExtensions.Classes;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils.WallJoinAnalysis.LayerJoins
{
    /// <summary>
    /// Pairs layers of one function of the current wall with the layers of the same function of
    /// the connected wall at a corner (both lists in order from the core outwards).
    /// </summary>
    public static class SameFunctionManyLayersConnectionHelperExternalCorner
    {
        /// <summary>
        /// At an L join the layers wrap round the corner: each layer meets the connected wall's
        /// layer in the same place (the current wall's surplus layers meet its last one). At a
        /// butt join the current wall's layers all stop at the connected wall's last layer.
        /// </summary>
        public static List<ConnectedLayer> ConnectOnOuterCorner(List<CompoundStructureLayerInfo> currentWallLayers,
            List<CompoundStructureLayerInfo> connectedWallLayers, bool currentWallIsLNotButt)
        {
            var result = new List<ConnectedLayer>();
            for (int i = 0; i < currentWallLayers.Count; i++)
            {
                var connectedTo = currentWallIsLNotButt && i < connectedWallLayers.Count ? connectedWallLayers[i] : connectedWallLayers.LastOrDefault();
                result.Add(new ConnectedLayer(currentWallLayers[i], connectedTo));
            }
            return result;
        }
    }
}
