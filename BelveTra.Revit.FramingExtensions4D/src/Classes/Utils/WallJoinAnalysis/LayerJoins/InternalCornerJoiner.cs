/*
 * Pairs each layer on the interior side of the current wall's core with a layer of the connected
 * wall at an internal corner. ConnectInternalCorner keeps only the layers before each wall's first
 * core layer. It then walks the current wall's subset from its start, one function group at a
 * time. Groups whose function also appears on the connected side go to the same outer-corner
 * helper the external joiner uses; each layer of any other group gets one fallback partner chosen
 * by join type.
 */
using BelveTra.CompoundStructureExtensions.Classes;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils.WallJoinAnalysis.LayerJoins
{
    public class InternalCornerJoiner
    {
        private readonly bool _currentWallIsLNotButt;

        private readonly List<CompoundStructureLayerInfo> _currentWallLayers;
        private readonly List<CompoundStructureLayerInfo> _connectedWallLayers;

        /// <summary>
        /// Fallback partner for butt joins when the connected wall has no internal-corner layers.
        /// </summary>
        private readonly CompoundStructureLayerInfo _connectedWallsInternalCornerVirtualLayer;

        public InternalCornerJoiner(List<CompoundStructureLayerInfo> currentWallLayers,
            List<CompoundStructureLayerInfo> connectedWallLayers,
            bool currentWallIsLNotButt,
            CompoundStructureLayerInfo connectedWallsInternalCornerVirtualLayer)
        {
            _currentWallLayers = currentWallLayers;
            _connectedWallLayers = connectedWallLayers;
            _currentWallIsLNotButt = currentWallIsLNotButt;
            _connectedWallsInternalCornerVirtualLayer = connectedWallsInternalCornerVirtualLayer;
        }

        public List<ConnectedLayer> ConnectInternalCorner()
        {
            var internalCornerCurrentWall = GetInternalCornerLayers(_currentWallLayers);
            var internalCornerConnectedWall = GetInternalCornerLayers(_connectedWallLayers);

            // Both subsets are fresh lists, so the removals in the inner method do not touch the
            // constructor's lists.
            return ConnectInternalCornerInner(internalCornerCurrentWall, internalCornerConnectedWall);
        }

        private List<ConnectedLayer> ConnectInternalCornerInner(
            List<CompoundStructureLayerInfo> internalCornerCurrentWall,
            List<CompoundStructureLayerInfo> internalCornerConnectedWall)
        {
            var result = new List<ConnectedLayer>();

            var leftSameFunctionLayersOfCurrentWall = new List<CompoundStructureLayerInfo>();

            // lastLayer holds the first remaining layer, so groups are taken in order from the
            // start of the list; each pass removes that layer's whole function group, so the loop
            // ends.
            while (internalCornerCurrentWall.Any())
            {
                var lastLayer = internalCornerCurrentWall.FirstOrDefault();

                leftSameFunctionLayersOfCurrentWall = internalCornerCurrentWall.FindAll(x => x.Layer.Function == lastLayer.Layer.Function);

                internalCornerCurrentWall.RemoveAll(x => x.Layer.Function == lastLayer.Layer.Function);

                var sameFunctionLayersOfConnectedWall = internalCornerConnectedWall.FindAll(x => x.Layer.Function == lastLayer.Layer.Function);

                CompoundStructureLayerInfo firstFoundCompoundStructureLayerInfoFromAnotherSideOfWall = null;

                if (sameFunctionLayersOfConnectedWall.Any())
                {
                    var connectOnOuterCorner = SameFunctionManyLayersConnectionHelperExternalCorner
                        .ConnectOnOuterCorner(
                            leftSameFunctionLayersOfCurrentWall,
                            sameFunctionLayersOfConnectedWall,
                            _currentWallIsLNotButt);

                    result.AddRange(connectOnOuterCorner);
                }
                else
                {
                    if (_currentWallIsLNotButt)
                    {
                        // L join: takes the last connected internal layer whose function is
                        // greater than or equal to this group's; if there is none, it takes the
                        // connected wall's last core layer, which is null when that wall has no
                        // core layer.
                        firstFoundCompoundStructureLayerInfoFromAnotherSideOfWall = internalCornerConnectedWall
                            .LastOrDefault(x => x.Layer.Function >= lastLayer.Layer.Function);

                        if (firstFoundCompoundStructureLayerInfoFromAnotherSideOfWall == null)
                        {
                            firstFoundCompoundStructureLayerInfoFromAnotherSideOfWall =
                                _connectedWallLayers.LastOrDefault(x => x.IsInCoreBoundary);
                        }
                    }
                    else
                    {
                        // For a butt join, takes the first internal-corner layer of the connected
                        // wall, or the virtual internal-corner layer if it has none.
                        firstFoundCompoundStructureLayerInfoFromAnotherSideOfWall = internalCornerConnectedWall
                            .FirstOrDefault() ?? _connectedWallsInternalCornerVirtualLayer;
                    }

                    // All layers of the group share one partner.
                    foreach (var layer in leftSameFunctionLayersOfCurrentWall)
                    {
                        result.Add(new ConnectedLayer(layer, firstFoundCompoundStructureLayerInfoFromAnotherSideOfWall));
                    }
                }
            }

            return result;
        }

        private static List<CompoundStructureLayerInfo> GetInternalCornerLayers(List<CompoundStructureLayerInfo> wallLayers)
        {
            // FindIndex yields -1 when no layer is in the core, so the loop does not run and the
            // result is empty. Example: core layers at indexes 2 and 3 give coreEndIndex 2 and
            // copy indexes 0 and 1.
            var coreEndIndex = wallLayers.FindIndex(x => x.IsInCoreBoundary);

            var result = new List<CompoundStructureLayerInfo>();

            for (var i = 0; i < coreEndIndex; i++)
            {
                result.Add(wallLayers[i]);
            }

            return result;
        }
    }
}
