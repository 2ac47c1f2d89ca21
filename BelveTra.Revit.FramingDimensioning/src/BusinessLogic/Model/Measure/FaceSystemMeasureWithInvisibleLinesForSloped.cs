/*
 * Finds dimension references on the non-visible lines of a sloped family instance, which the face
 * system measure it extends does not provide. The line data is built lazily on the first
 * GetLineReference call. InitLines reads the element geometry, including invisible objects, in the
 * active view and keeps the lines whose family reference type is weak. It stores each one both
 * moved into the model and as the original geometry line, so the search runs in model coordinates
 * but returns a reference taken from geometry.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Geometry.ReferencePlanesUtilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure
{
    public class FaceSystemMeasureWithInvisibleLinesForSloped : FaceSystemMeasure
    {
        private readonly Element _measuredElement;
        //Dictionary<Point,Dictionary<Direction,Line>>
        private Dictionary<XYZ, Dictionary<XYZ, Line>> _distinctPointToLineWithDirection;
        private List<Tuple<Line, Line>> _lineInModelAndLineInGeometry;// Item1 is the 'Real' line in model, Item2 is a line in element geometry
        private List<Tuple<Transform, Line>> _linesAndTransforms;

        public FaceSystemMeasureWithInvisibleLinesForSloped(Element measuredElement, IEnumerable<FaceAndTransfom> faces, XYZ viewX, XYZ viewY, View view) 
            : base(faces, viewX, viewY, view, true)
        {
            _measuredElement = measuredElement;
        }

        private void InitLines()
        {
            // The cast result is not checked, so the measured element must be a FamilyInstance for
            // the reference type lookups below.
            var instance = _measuredElement as FamilyInstance;
            _distinctPointToLineWithDirection = new Dictionary<XYZ, Dictionary<XYZ, Line>>();
            var options = new Options
            {
                IncludeNonVisibleObjects = true,
                View = _measuredElement.Document.ActiveView,
                ComputeReferences = true
            };
            _linesAndTransforms = LineUtils.GetLinesFromElementGeometry(_measuredElement, options);
            // OrderBy on a bool puts false first, so lines with a non-identity transform come
            // before identity ones; the sort is stable, so order within each group is kept.
            _linesAndTransforms = _linesAndTransforms.OrderBy(x => x.Item1.IsIdentity).ToList();

            _lineInModelAndLineInGeometry = new List<Tuple<Line, Line>>();
            //Invisible line is not a line in instance because ModelCurve is used, So We need to add it ourselves
            foreach (var lineAndTransfrom in _linesAndTransforms)
            {
                var refType = instance.GetReferenceType(lineAndTransfrom.Item2.Reference);
                var name = instance.GetReferenceName(lineAndTransfrom.Item2.Reference);
                if (refType == FamilyInstanceReferenceType.WeakReference)
                {
                    // Item1 is the transform, so this applies it to the geometry line to get the
                    // line's position in the model.
                    var curve = lineAndTransfrom.Item2.CreateTransformed(lineAndTransfrom.Item1) as Line;
                    _lineInModelAndLineInGeometry.Add(new Tuple<Line, Line>(curve, lineAndTransfrom.Item2));
                }
            }

        }

        public Reference GetLineReference(XYZ point, XYZ direction)
        {
            if (_lineInModelAndLineInGeometry == null)
                InitLines();
            // Keeps lines perpendicular to the dimension direction, since a dimension along that
            // direction measures between lines that cross it.
            var orderedLines = _lineInModelAndLineInGeometry.FindAll(x => x.Item1.Direction.IsVectorsPerpendicular(direction));

            // The cross product of the view's right and up directions is normal to both, so this
            // vector points along the viewing axis.
            var upDir = RightDirection.CrossProduct(UpDirection);

            // The first match wins: either the point lies on the line, or the offset from its
            // projection onto the line runs along that normal, meaning the line sits in front of
            // or behind the point in the view. Null is returned when nothing matches.
            var lineInGeometry =
                orderedLines.Find(
                    x => x.Item1.IsPointInLine(point) || x.Item1.GetPointProjected(point).GetVector(point).IsVectorsEqualAnySide(upDir)
                )?.Item2;
            return lineInGeometry?.Reference;
        }

        public Reference GetStartReferenceOfTotalLengthDimension()
        {
            // The start of a total length dimension is taken from the instance's Front reference
            // plane.
            return ReferencePlaneUtils.GetReferenceFromInstanceByType(_measuredElement as FamilyInstance, FamilyInstanceReferenceType.Front);
        }
    }
}
