/*
 * Pairs each layer on the exterior side of the current wall's core with a layer of the connected
 * wall at an external corner. ConnectExternalCorner cuts both walls' layer lists down to the
 * layers after their last core layer. It then walks the current wall's subset from its end, one
 * function group at a time. Groups whose function also appears on the connected side go to a
 * shared helper; each layer of any other group is paired with one fallback layer chosen by join
 * type. Results build up in one list, returned in processing order.
 */
using BelveTra.CompoundStructureExtensions.Classes;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils.WallJoinAnalysis.LayerJoins
{
    public class ExternalCornerJoiner
    {
        /// <summary>
        /// Chooses the fallback search for groups with no same-function match: true uses the L-join
        /// lookup, false the butt-join lookup.
        /// </summary>
        private readonly bool _currentWallIsLNotButt;

        private readonly List<CompoundStructureLayerInfo> _currentWallLayers;
        private readonly List<CompoundStructureLayerInfo> _connectedWallLayers;

        /// <summary>
        /// Fallback partner for butt joins when no connected external layer has a higher function.
        /// </summary>
        private readonly CompoundStructureLayerInfo _connectedWallsExternalCornerVirtualLayer;

        public ExternalCornerJoiner(List<CompoundStructureLayerInfo> currentWallLayers,
            List<CompoundStructureLayerInfo> connectedWallLayers,
            bool currentWallIsLNotButt,
            CompoundStructureLayerInfo connectedWallsExternalCornerVirtualLayer)
        {
            _currentWallLayers = currentWallLayers;
            _connectedWallLayers = connectedWallLayers;
            _currentWallIsLNotButt = currentWallIsLNotButt;
            _connectedWallsExternalCornerVirtualLayer = connectedWallsExternalCornerVirtualLayer;
        }

        public List<ConnectedLayer> ConnectExternalCorner()
        {
            var externalCornerCurrentWall = GetExternalCornerLayers(_currentWallLayers);
            var externalCornerConnectedWall = GetExternalCornerLayers(_connectedWallLayers);

            // Both subsets are new lists built by GetExternalCornerLayers, so the removals inside
            // the inner method leave the constructor's lists intact.
            var connectExternalCorner = ConnectExternalCornerInner(externalCornerCurrentWall, externalCornerConnectedWall);

            return connectExternalCorner;
        }

        private List<ConnectedLayer> ConnectExternalCornerInner(
            List<CompoundStructureLayerInfo> externalCornerCurrentWall,
            List<CompoundStructureLayerInfo> externalCornerConnectedWall)
        {
            var result = new List<ConnectedLayer>();

            var leftSameFunctionLayersOfCurrentWall = new List<CompoundStructureLayerInfo>();

            // Each pass removes at least the chosen layer's whole function group, so the loop
            // ends. Example: functions [1, 3, 1] give a first pass that groups both 1-layers,
            // leaving [3] for a second pass.
            while (externalCornerCurrentWall.Any())
            {
                var lastLayer = externalCornerCurrentWall.LastOrDefault();

                leftSameFunctionLayersOfCurrentWall = externalCornerCurrentWall.FindAll(x => x.Layer.Function == lastLayer.Layer.Function);

                externalCornerCurrentWall.RemoveAll(x => x.Layer.Function == lastLayer.Layer.Function);

                var sameFunctionLayersOfConnectedWall = externalCornerConnectedWall.FindAll(x => x.Layer.Function == lastLayer.Layer.Function);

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
                        // L join: takes the last connected external layer with a lower function;
                        // if there is none, it takes the connected wall's last core layer, which
                        // stays null when that wall has no core layer.
                        firstFoundCompoundStructureLayerInfoFromAnotherSideOfWall = externalCornerConnectedWall
                            .LastOrDefault(x => x.Layer.Function < lastLayer.Layer.Function);

                        if (firstFoundCompoundStructureLayerInfoFromAnotherSideOfWall == null)
                        {
                            firstFoundCompoundStructureLayerInfoFromAnotherSideOfWall =
                                _connectedWallLayers.LastOrDefault(x => x.IsInCoreBoundary);
                        }
                    }
                    else
                    {
                        // Butt join: takes the first connected external layer with a higher
                        // function, else the virtual corner layer.
                        firstFoundCompoundStructureLayerInfoFromAnotherSideOfWall = externalCornerConnectedWall
                            .FirstOrDefault(x => x.Layer.Function > lastLayer.Layer.Function);

                        if (firstFoundCompoundStructureLayerInfoFromAnotherSideOfWall == null)
                        {
                            firstFoundCompoundStructureLayerInfoFromAnotherSideOfWall = _connectedWallsExternalCornerVirtualLayer;
                        }
                    }

                    // Every layer in the group gets the same partner.
                    foreach (var layer in leftSameFunctionLayersOfCurrentWall)
                    {
                        result.Add(new ConnectedLayer(layer, firstFoundCompoundStructureLayerInfoFromAnotherSideOfWall));
                    }
                }
            }

            return result;
        }

        private static List<CompoundStructureLayerInfo> GetExternalCornerLayers(List<CompoundStructureLayerInfo> wallLayers)
        {
            // FindLastIndex yields -1 when no layer is in the core, so the loop then copies the
            // whole list. Example: core layers at indexes 2 and 3 of six give coreEndIndex 3 and
            // copy indexes 4 and 5.
            var coreEndIndex = wallLayers.FindLastIndex(x => x.IsInCoreBoundary);

            var result = new List<CompoundStructureLayerInfo>();

            for (var i = coreEndIndex + 1; i < wallLayers.Count; i++)
            {
                result.Add(wallLayers[i]);
            }

            return result;
        }
    }
}
