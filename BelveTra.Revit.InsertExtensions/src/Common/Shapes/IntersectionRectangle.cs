/*
 * Models a rectangle by its four corners and the four side lines built from them, and tests
 * whether a line crosses it or lies inside it. Both constructors go through MainInitilize, which
 * stores the corners and then rebuilds the sides, so the sides match the current corners.
 * IsIntersecting checks for crossings with the sides first and falls back to an inside test.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Common.Shapes
{
    public class IntersectionRectangle
    {
        Line top;
        Line left;
        Line bottom;
        Line right;

        public IntersectionRectangle(Line lengthCenterLine, Line widthCenterLine)
        {
            // The center comes from the length line, and the width line's half vector is measured
            // from this same center. Example: length (0,0,0)-(4,0,0) and width (2,-1,0)-(2,1,0)
            // give center (2,0,0) and halves (2,0,0) and (0,1,0), so the corners are (0,1,0),
            // (4,1,0), (0,-1,0) and (4,-1,0).
            XYZ rectCenter = BelveTra.Geometry.LineUtils.GetCenter(lengthCenterLine);

            XYZ halfLengthDirection = lengthCenterLine.GetEndPoint(1) - rectCenter;
            XYZ halfWidthDirection = widthCenterLine.GetEndPoint(1) - rectCenter;

            MainInitilize(
                  rectCenter + halfWidthDirection - halfLengthDirection, //LeftTop
                  rectCenter + halfWidthDirection + halfLengthDirection, // RightTop
                  rectCenter - halfWidthDirection - halfLengthDirection, // LeftBottom
                  rectCenter - halfWidthDirection + halfLengthDirection  // RightBottom
              );
        }

        public IntersectionRectangle(XYZ leftTop, XYZ rightTop, XYZ leftBottom, XYZ rightBottom)
        {
            MainInitilize(leftTop, rightTop, leftBottom, rightBottom);
        }

        public XYZ LeftTop { get; private set; }
        public XYZ RightTop { get; private set; }
        public XYZ LeftBottom { get; private set; }
        public XYZ RightBottom { get; private set; }

        public bool IsIntersecting(Line line)
        {
            // Any result other than Disjoint counts, so touching or overlapping a side is an
            // intersection.
            bool result = GetSideLines().Any(l => l.Intersect(line) != SetComparisonResult.Disjoint);

            if (!result)
            {
                result = IsInside(line);
            }

            return result;
        }

        private bool IsInside(Line line)
        {
            try
            {
                // A line wholly inside crosses no side, so it is lengthened by 100 at one end and
                // then at the other; it counts as inside only when both extended lines reach a
                // side, and any exception gives false.
                Line testLine = BelveTra.Geometry.LineUtils.LengthenLine(line, 0, 100);
                if (GetSideLines().Any(l => l.Intersect(testLine) != SetComparisonResult.Disjoint))
                {
                    testLine = BelveTra.Geometry.LineUtils.LengthenLine(line, 100, 0);
                    if (GetSideLines().Any(l => l.Intersect(testLine) != SetComparisonResult.Disjoint))
                    {
                        return true;
                    }
                }
            }
            catch { }

            return false;
        }

        public void Draw(Document doc)
        {
            BelveTra.Geometry.DrawUtils.DrawLine(doc, top);
            BelveTra.Geometry.DrawUtils.DrawLine(doc, left);
            BelveTra.Geometry.DrawUtils.DrawLine(doc, bottom);
            BelveTra.Geometry.DrawUtils.DrawLine(doc, right);
        }

        public void MainInitilize(XYZ leftTop, XYZ rightTop, XYZ leftBottom, XYZ rightBottom)
        {
            LeftTop = leftTop;
            RightTop = rightTop;
            LeftBottom = leftBottom;
            RightBottom = rightBottom;

            Initialize();
        }

        private void Initialize()
        {
            // The sides chain RightTop, LeftTop, LeftBottom, RightBottom and back to RightTop,
            // forming a closed loop; coincident corners make Line.CreateBound throw.
            top = Line.CreateBound(RightTop, LeftTop);
            left = Line.CreateBound(LeftTop, LeftBottom);
            bottom = Line.CreateBound(LeftBottom, RightBottom);
            right = Line.CreateBound(RightBottom, RightTop);
        }

        private IEnumerable<Line> GetSideLines()
        {
            yield return top;
            yield return left;
            yield return bottom;
            yield return right;
        }
    }
}
