/*
 * Gathers the inputs for trimmer line calculation for one opening: sill and header segments,
 * offsets, frame vectors, layer width, a calculation mode and the opening id. When a preview model
 * is attached, the class sends virtual connection lookups to it. Without one, it returns fixed
 * vectors.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings.Preview3D;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins
{
    public class OpeningTrimmerCalculationData
    {
        public SharedSegmentAndSill Sill;
        public SharedSegmentAndHeader Header;
        public OpeningOffsets Offsets;
        public GeometryAnalyzer.ValueObjects.FrameVectorBase Fv;
        public double CurrentLayerWidth;
        /// <summary>
        /// Defaults to RealInFrame unless the caller sets another mode.
        /// </summary>
        public LinesCalculationMode CalculationMode = LinesCalculationMode.RealInFrame;
        public string OpeningUid;
        public OpeningPreviewModel OpeningPreviewModel;

        /// <summary>
        /// With a preview model, the model answers. Otherwise the point is ignored: a top stud gets
        /// (0, 0, 150) and any other stud type gets XYZ.Zero.
        /// </summary>
        public XYZ GetConnectionWithVirtual(XYZ point, StudType connectWith)
        {
            if (OpeningPreviewModel != null)
            {
                return OpeningPreviewModel.GetConnectionWithVirtual(point, connectWith);
            }
            else
            {
                if (connectWith == StudType.TopStud)
                {
                    return new XYZ(0, 0, 150);                
                }
                else
                {
                    return XYZ.Zero;
                }
            }
        }
    }
}
