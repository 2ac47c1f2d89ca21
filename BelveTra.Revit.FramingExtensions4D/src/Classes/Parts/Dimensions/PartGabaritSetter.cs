/*
 * Writes a part's extent along a frame's vertical and horizontal directions into its "Calculated
 * Height" and "Calculated Length" parameters, for one part or for each part of a list.
 */
using System.Collections.Generic;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.ElementUtils.WallUtils;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Dimensions
{
    public class PartGabaritSetter
    {
        public void SetDimensions(List<Part> parts, FrameVectorBase fv)
        {
            // A null list is ignored, and null parts inside it are skipped by the single-part
            // overload.
            if (parts == null) return;
            parts.ForEachExt(part => this.SetDimensions(part, fv));
        }

        public void SetDimensions(Part part, FrameVectorBase fv)
        {
            if (part != null && fv != null)
            {
                // Both sizes come from the same point set taken from the part's whole geometry,
                // measured along BottomToTop for height and along LeftToRight for length.
                var partPoints = part.GetAllPointsInGeometry();
                var heightInDividvedVector = partPoints.GetDimensionInVector(fv.BottomToTop);
                var widthInDivisionVector = partPoints.GetDimensionInVector(fv.LeftToRight);
                part.SetParameterValue("Calculated Height", heightInDividvedVector);
                part.SetParameterValue("Calculated Length", widthInDivisionVector);
            }
        }
    }
}
