using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.Extentions.ExplodeWall
{
    /// <summary>
    /// Explodes layered walls: each layer becomes a wall of its own, of a one-layer type named
    /// after the wall type and the layer, along the layer's centre line, at the wall's height and
    /// base offset; the layered wall is deleted.
    /// </summary>
    public class CommandRunner
    {
        private readonly UIApplication _uiApp;

        public CommandRunner(UIApplication uiApp)
        {
            _uiApp = uiApp;
        }

        public void Explode(List<Element> elements)
        {
            Document doc = _uiApp.ActiveUIDocument.Document;
            foreach (Wall wall in elements.OfType<Wall>())
            {
                CompoundStructure structure = wall.WallType?.GetCompoundStructure();
                Line line = (wall.Location as LocationCurve)?.Curve as Line;
                if (structure == null || line == null || structure.GetLayers().Count < 2)
                    continue;
                IList<CompoundStructureLayer> layers = structure.GetLayers();
                // Layers run from the exterior side (the wall's orientation) to the interior.
                XYZ exterior = wall.Orientation;
                double offset = structure.GetWidth() / 2;
                double height = wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM)?.AsDouble() ?? 0;
                double baseOffset = wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET)?.AsDouble() ?? 0;
                for (int i = 0; i < layers.Count; i++)
                {
                    offset -= layers[i].Width / 2;
                    WallType layerType = GetLayerType(doc, wall.WallType, layers[i], i);
                    Line layerLine = Line.CreateBound(line.GetEndPoint(0) + exterior * offset, line.GetEndPoint(1) + exterior * offset);
                    Wall.Create(doc, layerLine, layerType.Id, wall.LevelId, height, baseOffset, false, false);
                    offset -= layers[i].Width / 2;
                }
                doc.Delete(wall.Id);
            }
        }

        private static WallType GetLayerType(Document doc, WallType wallType, CompoundStructureLayer layer, int index)
        {
            string name = wallType.Name + " - " + (index + 1);
            WallType layerType = new FilteredElementCollector(doc).OfClass(typeof(WallType)).Cast<WallType>().FirstOrDefault(t => t.Name == name);
            if (layerType == null)
            {
                layerType = (WallType)wallType.Duplicate(name);
                layerType.SetCompoundStructure(CompoundStructure.CreateSimpleCompoundStructure(new List<CompoundStructureLayer> { layer }));
            }
            return layerType;
        }
    }
}
