using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.ViewModels.SmartWalls
{
    /// <summary>
    /// The single layer wall types that smart walls are decomposed into; a layer linked to one of
    /// them must name it and have its thickness. Null while no decomposition is configured.
    /// </summary>
    public static class WallTypeToDecomoseWallsConfig
    {
        public static List<SingleLayerWallType> AllSmartWallsSingleLayerWalls { get; set; }

        public class SingleLayerWallType
        {
            public string Name { get; set; }

            /// <summary>Thickness in internal units.</summary>
            public double ThicknessApi { get; set; }
        }
    }
}
