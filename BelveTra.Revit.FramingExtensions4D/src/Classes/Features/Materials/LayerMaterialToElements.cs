/*
 * Copies the material of the wall's main layer into the structural material parameter of each beam
 * of the frame, but only when the global copy setting is on and the frame manager has a frame.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Features.Materials
{
    internal class LayerMaterialToElements
    {
        /// <summary>
        /// Read on each call, so the frame and layer are looked up then, not at construction.
        /// </summary>
        private readonly WallFramingManager _frameManager;

        public LayerMaterialToElements(WallFramingManager frameManager)
        {
            _frameManager = frameManager;
        }

        public void CopyMaterialToAllElements()
        {
            // Проверяем включена ли фича
            if (GLOBAL_SETTINGS.CopyMaterialFromLayerToElements && _frameManager?.Frame != null)
            {
                // If the main layer cannot be reached, this is InvalidElementId and that value is
                // still written to the beams.
                ElementId currentMaterial = GetCurrentLayerMaterial();
                
                // Копируем в каркас
                foreach (FamilyInstance beam in _frameManager.Frame.GetAllFrameBeams(_frameManager.FrameHost.Document, true, false))
                {
                    FramingParameterUtils.SetParameterValue(beam, BuiltInParameter.STRUCTURAL_MATERIAL_PARAM, currentMaterial);
                }
            }
        }

        private ElementId GetCurrentLayerMaterial()
        {
            // The null-conditional chain stops at the first missing link (frame, layer info, main
            // layer or layer).
            if (_frameManager?.Frame?.LayerInfo?.MainLayer?.Layer != null)
            {
                return _frameManager.Frame.LayerInfo.MainLayer.Layer.MaterialId;
            }
            return ElementId.InvalidElementId;
        }
    }
}
