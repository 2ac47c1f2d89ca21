
/*
 * Represents a planar polygon and answers whether a point lies inside it. Each constructor
 * collects model-space vertices, builds a transform into the plane spanned by the given x and y
 * vectors (anchored at the first vertex), maps every vertex through it, then calls
 * FixPointInXYPlane to deduplicate the vertices and shift them to non-negative coordinates.
 * IsPointInPolygon can cast rays against the original curves when those were supplied; otherwise
 * it maps the query point with the same stored transform and runs a parity test on the planar
 * vertices. Draw renders either the stored curves or straight edges between the model vertices.
 */
using Autodesk.Revit.DB;
using System;
using System.Linq;
using System.Collections.Generic;

using BelveTra.Utilities;
using BelveTra.Geometry.Comparers;


namespace BelveTra.Geometry.DataClasses
{
   public class AcPolygon
   {
      #region Ctors

      /// <summary>
      /// Only this constructor keeps the curves, so only polygons built from curves can use the
      /// ray-intersection mode of IsPointInPolygon; a null list leaves the polygon with no
      /// vertices.
      /// </summary>
      public AcPolygon(List<Curve> polygonCurves, XYZ xVector, XYZ yVector)
      {
         if (polygonCurves != null)
         {
            _xVector = xVector;
            _yVector = yVector;
            _polygonCurves = polygonCurves;

            _pointsInModel = CurveUtils.TessellatePointsOfCurves(polygonCurves);

            // The first tessellated point becomes the plane origin, so the list must not be empty,
            // since First throws on an empty sequence.
            _transformToXyPlane = TransformUtils.GetTransformToXYPlane(xVector, yVector, _pointsInModel.First());

            _pointsInModel.ForEach(pointInModel => _pointsInXyPlane.Add(_transformToXyPlane.OfPoint(pointInModel)));

            FixPointInXYPlane();
         }
      }

      /// <summary>
      /// The caller's list is stored by reference, not copied, and must hold at least one point for
      /// First to succeed.
      /// </summary>
      public AcPolygon(List<XYZ> pointsInModel, XYZ xVector, XYZ yVector)
      {
         _xVector = xVector;
         _yVector = yVector;
         _pointsInModel = pointsInModel;

         _transformToXyPlane = TransformUtils.GetTransformToXYPlane
            (xVector, yVector, _pointsInModel.First());

         _pointsInModel.ForEach(pointInModel => _pointsInXyPlane.Add(_transformToXyPlane.OfPoint(pointInModel)));

         FixPointInXYPlane();
      }
      

      /// <summary>
      /// Both endpoints of every curve are added in top, right, bottom, left order, so shared
      /// corners appear twice in the model points; FixPointInXYPlane removes such repeats only from
      /// the planar list.
      /// </summary>
      public AcPolygon(ProfileCurveModel profileModel, XYZ xVector, XYZ yVector)
      {
         if (profileModel != null)
         {
            foreach (Curve curve in profileModel.TopCurves)
            {
               _pointsInModel.Add(CurveUtils.GetEndPoint(curve, 0));
               _pointsInModel.Add(CurveUtils.GetEndPoint(curve, 1));
            }

            foreach (Curve curve in profileModel.RightSideCurves)
            {
               _pointsInModel.Add(CurveUtils.GetEndPoint(curve, 0));
               _pointsInModel.Add(CurveUtils.GetEndPoint(curve, 1));
            }

            foreach (Curve curve in profileModel.BottomCurves)
            {
               _pointsInModel.Add(CurveUtils.GetEndPoint(curve, 0));
               _pointsInModel.Add(CurveUtils.GetEndPoint(curve, 1));
            }

            foreach (Curve curve in profileModel.LeftSideCurves)
            {
               _pointsInModel.Add(CurveUtils.GetEndPoint(curve, 0));
               _pointsInModel.Add(CurveUtils.GetEndPoint(curve, 1));
            }

            _transformToXyPlane = TransformUtils.GetTransformToXYPlane(xVector, yVector, _pointsInModel.First());

            _pointsInModel.ForEach(pointInModel => _pointsInXyPlane.Add(_transformToXyPlane.OfPoint(pointInModel)));

            FixPointInXYPlane();
         }
      }

      #endregion Ctors

      #region Properties

      public List<XYZ> PointsInModel
      {
         get
         {
            return _pointsInModel;
         }
      }

      #endregion Properties

      #region Private methods

      /// <summary>
      /// Must run after the planar points are filled, because it rewrites both those points and the
      /// transform that later maps query points.
      /// </summary>
      private void FixPointInXYPlane()
      {
         _pointsInXyPlane = _pointsInXyPlane.Distinct(new XYZEqualityComparer()).ToList();

         //точки в режиме XY плоскости могут быть отрицательными, если они отрицательные - нужно перенести отсчетную точку полигона, чтоб все получилось неотрицательным!!!

         double minX = _pointsInXyPlane.Min(x => x.X);
         double minY = _pointsInXyPlane.Min(x => x.Y);

         // Each negative minimum is shifted by twice its size, so with minX = -3 the offset is 6
         // and the smallest X becomes 3, strictly positive.
         double offsetX = 0;
         if (minX < 0)
         {
            offsetX = Math.Abs(minX) * 2;
         }

         double offsetY = 0;
         if (minY < 0)
         {
            offsetY = Math.Abs(minY) * 2;
         }

         Transform tr = Transform.CreateTranslation(new XYZ(offsetX, offsetY, 0));

         // Composing the shift into the stored transform keeps query points in the same shifted
         // frame as the vertices.
         _transformToXyPlane = tr * _transformToXyPlane;

         for (int i = 0; i < _pointsInXyPlane.Count; i++)
         {
            _pointsInXyPlane[i] = tr.OfPoint(_pointsInXyPlane[i]);
         }
      }

      #endregion Private methods

      #region Public methods

      /// <summary>
      /// The checkByIntersection path casts a ray along the x vector and treats an odd hit count as
      /// inside; failures in that path are swallowed and, unless one of the intersection-only
      /// options is set, the planar parity test decides.
      /// </summary>
      public bool IsPointInPolygon
      (
         XYZ point, 
         bool canBeOnEdge = false, 
         bool checkByIntersection = false, 
         bool whenCheckingWithIntersectionCheckBothSides = false,
         Plane datumPlane = null,
         bool checkOnlyWithIntersection = false
      )
      {
         try
         {
            if (point != null)
            {
               if (checkByIntersection && !_polygonCurves.IsNullOrEmptyIList())
               {
                  bool isPointOnEdge = false;

                  try
                  {
                     // The ray length is fixed at 1000 model units, so boundary parts farther than
                     // that along the x vector are not hit.
                     Line luch = LineUtils.NewLine(point, point + _xVector * 1000, true);

                     var interRes = IntersectionUtils.GetIntersectionPointsAndCurvesWithCurve(_polygonCurves, luch, datumPlane);

                     if (canBeOnEdge)
                     {
                        int cnBef = interRes.Count;
                        // A hit at the query point itself is dropped from the count and recorded
                        // as an on-edge result instead of flipping parity.
                        interRes.RemoveAll(x => x.Item1.IsTwoPointsEqual(point));
                        isPointOnEdge = cnBef != interRes.Count;
                     }

                     //в случае когда плоскость параллельна - например присутствует участок стены между двух стен и параллельна ему, считаем что в полигон не попадает, считаем что точка попадает если есть нечетное количество точек пересечения
                     if (!interRes.IsNullOrEmptyIList() && interRes.Count % 2 != 0)
                     {
                        if (!whenCheckingWithIntersectionCheckBothSides)
                        {
                           return true;
                        }
                        else
                        {
                           // In both-sides mode the point counts as inside only if the ray in the
                           // opposite direction also meets an odd number of intersections.
                           var luch2 = LineUtils.NewLine(point, point + _xVector.Negate() * 1000, true);
                           var interRes2 = IntersectionUtils.GetIntersectionPointsAndCurvesWithCurve(_polygonCurves, luch2, datumPlane);

                           if (!interRes2.IsNullOrEmptyIList() && interRes2.Count % 2 != 0)
                           {
                              return true;
                           }
                        }
                     }

                     if (checkOnlyWithIntersection)
                     {
                        if (isPointOnEdge)
                           return true;

                        return false;
                     }
                  }
                  catch
                  {
                  }

                  // In both-sides mode the planar test is never reached; an even count, or an
                  // exception, leaves only the on-edge flag to decide.
                  if (whenCheckingWithIntersectionCheckBothSides)
                  {
                     if (isPointOnEdge)
                        return true;

                     return false;
                  }
               }

               // Applying the stored transform, including the non-negative shift, puts the query
               // point in the same frame as the planar vertices.
               point = _transformToXyPlane.OfPoint(point);
               return IsPointInXYPlanePolygon(point, canBeOnEdge);
            }
         }
         catch
         {
         }

         return false;
      }

      /// <summary>
      /// Runs an even-odd crossing test on the planar vertices; previousEdge starts at the last
      /// index so the first pass checks the closing edge.
      /// </summary>
      private bool IsPointInXYPlanePolygon(XYZ testPoint, bool canBeOnEdge = false)
      {
         int previousEdge = _pointsInXyPlane.Count - 1;
         bool oddNodes = false;
         double y = testPoint.Y;
         double x = testPoint.X;

         var listOfAllX = _pointsInXyPlane.Select(c => c.X).OrderBy(xx => xx).ToList();

         // Points outside the vertices' X range skip every check and return false; with vertex X
         // values from 1 to 5, x = 6 is reported outside at once.
         bool pointNotInContourBound = (!(x.IsMoreOrEqual(listOfAllX.FirstOrDefault()) && x.IsLessOrEqual(listOfAllX.LastOrDefault())));

         if (!pointNotInContourBound)
         {
            if (canBeOnEdge)
            {
               try
               {
                  // Checks each consecutive edge, and then the closing edge, by projecting the
                  // point onto it; a projection equal to the point means the point lies on that
                  // edge.
                  for (int i = 0; i < _pointsInXyPlane.Count - 1; i++)
                  {
                     if (ProjectionUtils
                        .GetPointProjected
                        (
                           LineUtils.NewLineBound(_pointsInXyPlane[i], _pointsInXyPlane[i + 1]),
                           testPoint
                        )
                        .IsTwoPointsEqualByDoubleComparison(testPoint))
                        return true;
                  }

                  if (ProjectionUtils
                     .GetPointProjected
                     (
                        LineUtils.NewLineBound(_pointsInXyPlane[0], _pointsInXyPlane[_pointsInXyPlane.Count - 1]),
                        testPoint
                     )
                     .IsTwoPointsEqualByDoubleComparison(testPoint))
                     return true;
               }
               catch
               {
               }
            }

            for (int currentEdge = 0; currentEdge < _pointsInXyPlane.Count; currentEdge++)
            {
               // An edge counts only if it spans y, with one end strictly below and the other at
               // or above, which keeps a vertex exactly at y from being counted for both of its
               // edges; it must also have at least one end at or left of x.
               if (
                       (
                           (_pointsInXyPlane[currentEdge].Y < y && _pointsInXyPlane[previousEdge].Y.IsMoreOrEqual(y)) ||
                           (_pointsInXyPlane[previousEdge].Y < y && _pointsInXyPlane[currentEdge].Y.IsMoreOrEqual(y))
                       )
                        &&
                       (
                           _pointsInXyPlane[currentEdge].X.IsLessOrEqual(x) ||
                           _pointsInXyPlane[previousEdge].X.IsLessOrEqual(x)
                       )
                   )
               {
                  // This is the X where the edge meets the line y. For an edge from (0,0) to (4,2)
                  // and y = 1, it gives crossingX = 0 + (1-0)/(2-0)*(4-0) = 2.
                  double crossingX = _pointsInXyPlane[currentEdge].X +
                     (y - _pointsInXyPlane[currentEdge].Y) /
                     (_pointsInXyPlane[previousEdge].Y - _pointsInXyPlane[currentEdge].Y) *
                     (_pointsInXyPlane[previousEdge].X - _pointsInXyPlane[currentEdge].X);

                  // A zero-height edge divides by zero and yields a non-finite crossingX. Such edges are
                  // skipped instead of flipping the parity.
                  if (crossingX.IsValid())
                  {
                     // Only crossings strictly left of the point flip the parity, so an odd number
                     // of such crossings means inside.
                     if (crossingX < x)
                     {
                        oddNodes = !oddNodes;
                     }
                  }
               }

               previousEdge = currentEdge;
            }
         }

         return oddNodes;
      }

      /// <summary>
      /// Curves, when stored, are drawn as given; otherwise each model point is joined to the next,
      /// and the last back to the first, to close the outline; drawing errors are swallowed.
      /// </summary>
      public void Draw(Document doc)
      {
         try
         {
            if (_polygonCurves != null)
            {
               _polygonCurves.ForEach(x => DrawUtils.DrawCurve(doc, x));
            }
            else
            {
               for (int i = 0; i < _pointsInModel.Count; i++)
               {
                  if (i == _pointsInModel.Count - 1)
                     DrawUtils.DrawCurve(doc, LineUtils.NewLineBound(_pointsInModel[i], _pointsInModel[0]));
                  else
                     DrawUtils.DrawCurve(doc, LineUtils.NewLineBound(_pointsInModel[i], _pointsInModel[i + 1]));
               }
            }
         }
         catch
         {
         }
      }

      #endregion Public methods

      #region Fields

      /// <summary>
      /// Together with the y vector, this defines the polygon's plane and also gives the direction
      /// of the intersection rays.
      /// </summary>
      private XYZ _xVector;
      private XYZ _yVector;

      private readonly List<XYZ> _pointsInModel = [];
      /// <summary>
      /// Holds the deduplicated, shifted planar vertices in their original order; the parity test
      /// relies on that order to form the edges.
      /// </summary>
      private List<XYZ> _pointsInXyPlane = [];
      private List<Curve> _polygonCurves;

      /// <summary>
      /// Maps model points into the shifted planar frame; it stays the identity only when a
      /// constructor received null input.
      /// </summary>
      private Transform _transformToXyPlane = Transform.Identity;

      #endregion Fields
   }
}
