/*
 * Checks FourBoundingPlanes, an up/right box around points, both when lengthening curves out to it
 * and when cropping another box to it.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.WorkshopDrawings.Model;
using Xunit;

namespace BelveTra.Tests.WorkshopDrawings
{
    public class BoundingPlanesTests
    {
        [Fact]
        public void HeightAndWidthBoundsLengthenCurvesAndCropOutsidePlanes()
        {
            // Points (0,0) and (4,2), with up along Y and right along X, give a box spanning x
            // 0..4 and y 0..2.
            var bounds = FourBoundingPlanesExtensions.GetFromPointsByDirection(
                new List<XYZ> { new XYZ(0, 0, 0), new XYZ(4, 2, 0) }, XYZ.BasisY, XYZ.BasisX);

            var vertical = bounds.LengthenCurveEndPointToBound(Line.CreateBound(new XYZ(1, 0.5, 0), new XYZ(1, 1.5, 0)), 1);
            Assert.True(new XYZ(1, 2, 0).IsAlmostEqualTo(vertical.GetEndPoint(1)));
            var horizontal = bounds.LengthenCurveEndPointToBound(Line.CreateBound(new XYZ(1, 1, 0), new XYZ(3, 1, 0)), 0);
            Assert.True(new XYZ(0, 1, 0).IsAlmostEqualTo(horizontal.GetEndPoint(0)));
            var diagonal = Line.CreateBound(new XYZ(1, 1, 0), new XYZ(2, 2, 0));
            // A line along neither axis comes back as the same instance, unlengthened.
            Assert.Same(diagonal, bounds.LengthenCurveEndPointToBound(diagonal, 1));

            var planes = FourBoundingPlanes.GetFourBoundingPlanes(XYZ.BasisY, XYZ.BasisX, new List<XYZ> { new XYZ(1, 0.5, 0), new XYZ(6, 1, 0) });
            // Crop pulls the right plane back from x 6 to x 4, while the left plane at x 1 already
            // lies inside and stays.
            bounds.Crop(planes);
            Assert.True(new XYZ(4, 1, 0).IsAlmostEqualTo(planes.Right.Origin));
            Assert.True(new XYZ(1, 0.5, 0).IsAlmostEqualTo(planes.Left.Origin));
        }
    }
}
