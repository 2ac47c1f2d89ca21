// Stand-in for the Revit host (RevitAPI): the layer structure of walls, floors and roofs. A simple
// compound structure holds its layers from the exterior (index 0) to the interior, with the shell
// layer counts setting the core; each layer is one region, so there are no split segments.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum MaterialFunctionAssignment { None = 0, Structure = 1, Substrate = 2, Insulation = 3, Finish1 = 4, Finish2 = 5, Membrane = 100, StructuralDeck = 200 }

    public enum RectangularGridSegmentOrientation { Invalid = -1, Horizontal = 0, Vertical = 1 }

    public class CompoundStructureLayer
    {
        public CompoundStructureLayer() { }

        public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
        {
            Width = width;
            Function = function;
            MaterialId = materialId;
        }

        public int LayerId { get; internal set; } = -1;
        public double Width { get; set; }
        public MaterialFunctionAssignment Function { get; set; }
        public ElementId MaterialId { get; set; } = ElementId.InvalidElementId;
    }

    public class CompoundStructure
    {
        private readonly List<CompoundStructureLayer> _layers;
        private int _exteriorShell;
        private int _interiorShell;

        private CompoundStructure(IEnumerable<CompoundStructureLayer> layers)
        {
            _layers = layers.Select(l => new CompoundStructureLayer(l.Width, l.Function, l.MaterialId)).ToList();
            for (int i = 0; i < _layers.Count; i++) _layers[i].LayerId = i;
            StructuralMaterialIndex = _layers.FindIndex(l => l.Function == MaterialFunctionAssignment.Structure);
        }

        public static CompoundStructure CreateSimpleCompoundStructure(IList<CompoundStructureLayer> layers) => new CompoundStructure(layers);

        public int StructuralMaterialIndex { get; set; }

        /// <summary>
        /// The list is new but holds the structure's own layer objects, so editing a returned layer
        /// changes this structure at once; in Revit the layers are copies and take effect only
        /// through SetLayers.
        /// </summary>
        public IList<CompoundStructureLayer> GetLayers() => _layers.ToList();

        public double GetWidth() => _layers.Sum(l => l.Width);

        public void SetNumberOfShellLayers(ShellLayerType shellLayerType, int numLayers)
        {
            if (numLayers < 0 || numLayers + (shellLayerType == ShellLayerType.Exterior ? _interiorShell : _exteriorShell) > _layers.Count)
                throw new ArgumentException("The shell layers do not fit in the structure.", nameof(numLayers));
            if (shellLayerType == ShellLayerType.Exterior) _exteriorShell = numLayers; else _interiorShell = numLayers;
        }

        public bool IsCoreLayer(int layerIdx) => layerIdx >= _exteriorShell && layerIdx <= _layers.Count - _interiorShell - 1;

        public IList<int> GetRegionsAssociatedToLayer(int layerIdx) => new List<int> { layerIdx };

        public IList<int> GetSegmentIds() => new List<int>();

        public RectangularGridSegmentOrientation GetSegmentOrientation(int segmentId) =>
            throw new ArgumentException("No such segment.", nameof(segmentId));

        public IList<int> GetAdjacentRegions(int segmentId) =>
            throw new ArgumentException("No such segment.", nameof(segmentId));

        public bool IsVerticallyCompound => false;
        private readonly List<WallSweepInfo> _sweeps = new List<WallSweepInfo>();
        /// <summary>
        /// Nothing here fills _sweeps, so this list is always empty, while Revit returns the sweeps
        /// and reveals stored in the structure.
        /// </summary>
        public IList<WallSweepInfo> GetWallSweepsInfo(WallSweepType type) => _sweeps.Where(w => w.WallSweepType == type).ToList();
        public void ClearWallSweeps(WallSweepType type) => _sweeps.RemoveAll(w => w.WallSweepType == type);
    }

    /// <summary>The type of a wall, floor, ceiling or roof: it holds the compound structure.</summary>
    public class HostObjAttributes : ElementType
    {
        private CompoundStructure _compoundStructure;

        public HostObjAttributes(Document document) : base(document) { }

        /// <summary>
        /// Hands out the stored instance itself, so edits to it apply without SetCompoundStructure;
        /// Revit returns a copy that must be set back.
        /// </summary>
        public CompoundStructure GetCompoundStructure() => _compoundStructure;

        public void SetCompoundStructure(CompoundStructure structure) => _compoundStructure = structure;
    }

    public class Material : Element
    {
        public Material(Document document) : base(document) { }
        public Color Color { get; set; } = new Color(127, 127, 127);
        public Color CutBackgroundPatternColor { get; set; } = new Color(255, 255, 255);
        public Color SurfaceBackgroundPatternColor { get; set; } = new Color(255, 255, 255);
        public static ElementId Create(Document document, string name) => new Material(document) { Name = name }.Id;
        /// <summary>The PropertySetElement holding the material's structural asset (density).</summary>
        public ElementId StructuralAssetId { get; set; } = ElementId.InvalidElementId;
    }

    /// <summary>Physical properties of a material; Density in internal units (kg/ft³).</summary>
    public class StructuralAsset
    {
        /// <summary>
        /// assetClass is ignored, while Revit's StructuralAsset keeps it as its
        /// StructuralAssetClass.
        /// </summary>
        public StructuralAsset(string name, StructuralAssetClass assetClass) { Name = name; }
        public string Name { get; set; }
        public double Density { get; set; }
    }

    public enum StructuralAssetClass { Undefined = -1, Basic = 0, Generic = 1, Metal = 2, Concrete = 3, Wood = 4, Liquid = 5, Gas = 6, Plastic = 7 }

    public class PropertySetElement : Element
    {
        private readonly StructuralAsset _asset;
        private PropertySetElement(Document document, StructuralAsset asset) : base(document) { _asset = asset; Name = asset.Name; }
        public static PropertySetElement Create(Document document, StructuralAsset structuralAsset) => new PropertySetElement(document, structuralAsset);
        public StructuralAsset GetStructuralAsset() => _asset;
    }
}
