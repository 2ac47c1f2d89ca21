/*
 * Places line details on the faces of a single element host. For each face-searching line cast
 * from the middle of the layout line, it first looks for a host face that holds the projected
 * line. Failing that, it projects the line onto the farthest face in that direction, and failing
 * that, it uses the host's side line and the face on it. Each edge found is turned to the layout
 * line's direction and passed to InsertLineDetail, and the non-null results are returned.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using BelveTra.Geometry;
using BelveTra.Revit.InsertExtensions.Common;
using BelveTra.CollectionExtensions;
using System;
using System.Linq;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Mechanical;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Common.ExtensionMethods;
using BelveTra.Revit.InsertExtensions.Model.Interfaces;
using BelveTra.Revit.InsertExtensions.Common.Models;

namespace BelveTra.Revit.InsertExtensions.Insertion.Inserters
{
    public class DetailInserter : DetailInserterBase
    {
        #region fields
        protected ElementHost _elementHost;
        #endregion

        public DetailInserter(ElementHost elementHost, IDetailsLayouter detailLayouter)
            : base(elementHost, elementHost.Element.Document, detailLayouter)
        {
            _elementHost = elementHost;
        }

        public override IEnumerable<LineDetailInsertion> InsertDetail(Line line, FamilySymbol familySymbol, IEnumerable<XYZ> faceSearchingDirections)
        {
            XYZ point = LineUtils.GetCenter(line);
            List<LineDetailInsertion> lineDetailInsertions = new List<LineDetailInsertion>();

            List<Line> faceSearchingLines = _elementHost.GetFaceSearchingLines(point, faceSearchingDirections).ToList();

            FaceAndTransfom faceAndTransform = null;

            foreach (Line faceSearchingLine in faceSearchingLines)
            {
                Tuple<Line, FaceAndTransfom> edgeFaceTuple = GetLineOnFace(_elementHost.AllFaces, line, faceSearchingLine.Direction);

                // A tuple of nulls comes back when no face qualifies, which sends control into the
                // fallbacks below.
                Line edge = edgeFaceTuple.Item1;
                faceAndTransform = edgeFaceTuple.Item2;

                //If no face is found, the edge has to be created
                if (faceAndTransform == null)
                {
                    #region far face
                    XYZ facePoint;
                    faceAndTransform = _elementHost.GetFarestFace(faceSearchingLine, out facePoint);
                    if (faceAndTransform != null)
                    {
                        // The far face's plane runs through facePoint with that face's normal, and
                        // the line is projected onto it along the search direction scaled by the
                        // host length.
                        Plane plane = PlaneUtils.NewPlane(faceAndTransform.GetNormal(), facePoint);

                        //Create edge as projaction of line to the plane of far face
                        edge = ProjectionUtils.LineProjectationOnPlane(plane, line, faceSearchingLine.Direction * _elementHost.Length);
                    }
                    #endregion
                    #region side face
                    if (faceAndTransform == null)
                    {
                        // Last fallback: the host's side line in the search direction, with the
                        // face found along that line.
                        edge = _elementHost.GetSideLine(faceSearchingLine.Direction, line);
                        faceAndTransform = _elementHost.GetFaceOnLine(edge, faceSearchingLine.Direction);
                    }
                    #endregion
                }
                // Directions that yield neither a face nor an edge are skipped, so the returned
                // list can be shorter than the number of directions, or empty.
                if (faceAndTransform == null || edge == null)
                {
                    continue;
                }

                //If directions of layout and edge are not equal, reverse direction of edge
                if (!GetLayoutLine().Direction.IsAlmostEqualTo(edge.Direction))
                {
                    edge = edge.ReverseLine();
                }

                LineDetailInsertion lineDetailInsertion = InsertLineDetail(familySymbol, faceAndTransform, edge, faceSearchingLine);

                if (lineDetailInsertion != null)
                {
                    lineDetailInsertions.Add(lineDetailInsertion);
                }
            }

            return lineDetailInsertions;
        }

        protected override ElementHost GetElementHost(XYZ insertionPoint)
        {
            // One host serves every insertion point, so the point is not consulted.
            return _elementHost;
        }

        private Tuple<Line, FaceAndTransfom> GetLineOnFace(List<FaceAndTransfom> faces, Line line, XYZ direction)
        {
            IList<Tuple<Line, FaceAndTransfom>> linesOnAboveFaces = GetLinesOnAboveFaces(faces, line, direction);

            // No candidate gives a (null, null) tuple rather than null, so the caller can read
            // Item1 and Item2 without a null check on the tuple.
            if (linesOnAboveFaces.Count == 0)
                return new Tuple<Line, FaceAndTransfom>(null, null);

            // Among the candidates, GetMax is keyed on the Distance3D between the input line and
            // each projected line.
            return linesOnAboveFaces.GetMax(lf => line.Distance3D(lf.Item1)).Item1;
        }

        private IList<Tuple<Line, FaceAndTransfom>> GetLinesOnAboveFaces(List<FaceAndTransfom> faces, Line line, XYZ direction)
        {
            Plane plane;
            XYZ lineCenter = LineUtils.GetCenter(line);
            IList<Tuple<Line, FaceAndTransfom>> result = new List<Tuple<Line, FaceAndTransfom>>();

            foreach (FaceAndTransfom face in faces)
            {
                //Find line on face
                plane = PlaneUtils.NewPlane(direction, face.GetOrigin());
                // The plane runs through the face origin with the search direction as its normal,
                // so the projected line lies at that origin's offset along the search direction.
                Line projectedLine = ProjectionUtils.LineProjectationOnPlane(plane, line);

                //If insertion line side of plane different from main line - go to next face
                if (PlaneUtils.PointSideOfPlane(plane, lineCenter) == 1) //0 means point is on plane, ignore
                {
                    // Faces for which PointSideOfPlane reports the line center as 1 are dropped;
                    // only faces with the center on the plane or on the other side go on.
                    continue;
                }
                //Check is line intesecte face
                SetComparisonResult sr = face.Intersect(projectedLine);
                // Only a Subset result lets the face go on; any other intersection result skips
                // it.
                if (sr == SetComparisonResult.Subset)
                {
                    //Find faces what be perpendicular
                    foreach (FaceAndTransfom face2 in faces)
                    {
                        //Get faces intersections
                        List<XYZ> faceIntersectionsPoints2 = face2.GetIntersections(projectedLine);

                        // Every face, including the one just matched, is paired with the projected
                        // line when it has intersection points with that line and a normal
                        // parallel to the search direction either way, so one projected line can
                        // produce several candidates.
                        if (faceIntersectionsPoints2 != null
                            && faceIntersectionsPoints2.Count > 0
                            && face2.GetNormal().IsParallel(direction))
                        {
                            result.Add(new Tuple<Line, FaceAndTransfom>(projectedLine, face2));
                        }
                    }
                }
            }

            return result;
        }
    }
}
