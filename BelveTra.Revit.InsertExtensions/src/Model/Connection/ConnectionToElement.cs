/*
 * Links an inserted point detail to the element it connects to and answers geometric questions
 * about that element. The two IsOnConnectionElement overloads decide whether a found location
 * really touches that element. Each first runs shortcuts that accept or reject without geometry,
 * then casts an unbound line from the location and counts face hits. Points and directions are
 * mapped into the element's space with the inverse of Transform before any face or curve test, so
 * Transform must describe where the element sits relative to the caller's coordinates.
 * InitializeConnectionToElement writes the measured distance into the detail's distance parameters
 * and then registers the attachment with HangersManager.
 */
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.MEP.Common;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using Autodesk.Revit.DB;
using BelveTra.Revit.InsertExtensions.Insertion;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.Hosts;
using System.Collections.Generic;
using System.Linq;
using ConnectionType = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.ConnectionType;

namespace BelveTra.Revit.InsertExtensions.Model.Connection
{
    public class ConnectionToElement
    {
        /// <summary>
        /// Names of the detail parameters that can receive the measured distance; any that exist on
        /// the detail are written, the rest are skipped.
        /// </summary>
        private const string _distanceToName = "Distance To";
        private const string _distanceToWall = "Distance To Wall";
        private const string _distanceToDeck = "Distance To Deck";

        public ConnectionToElement(Element connectTo, ElementConnectionType connection)
        {
            ConnectTo = connectTo;
            Connection = connection;
            // With the identity transform every inverse mapping below is a no-op, so location and
            // element are assumed to share coordinates until a caller replaces it.
            Transform = Transform.Identity;
        }

        public Element ConnectTo { get; private set; }

        public ElementConnectionType Connection { get; private set; }

        public Transform Transform { get; set; }

        public bool IsOnConnectionElement(XYZ location, ElementHostBase host, ConnTypeSettings connectionSettings, XYZ hostLengthVector)
        {
            // This settings flag turns the whole check off and accepts any location.
            if (connectionSettings.DoNotCheckIntersectionToConnectionElementFromFoundPointInSearchDirection)
            {
                return true;
            }

            if (ConnectTo == null)
            {
                return false;
            }

            // Point-based elements allowed to act like line-based ones are accepted without any
            // face test.
            if (SmartDetailsGlobalSettings.IsAllowedPointBasedElemenInConnectionIntersectionSearchIsLikeLineBase(ConnectTo))
            {
                return true;
            }

            // A top/bottom-full connection on a host that is sloped but not vertical is accepted
            // without a face test.
            if (connectionSettings.ConnectionDirection.IsTopBottomFull() &&
                hostLengthVector.IsSlopedButNotVertical())
            {
                return true;
            }

            // Vertical MEP hosts are accepted here; GetConnectionDirection takes its vector from a
            // side validator for such hosts instead.
            if (host is MepHost mhost && mhost.IsVertical())
            {
                return true;
            }

            // A null direction comes back from GetStandardConnectionDirection for types that are
            // neither vertical nor horizontal. No face test can run without one.
            var standardDirection = GetStandardConnectionDirection(host, connectionSettings.ConnectionType);
            if (standardDirection == null)
            {
                return false;
            }

            // This overload searches along the host's standard direction, not a caller-given one,
            // and the line is unbound, so hits on either side of the location count.
            var intersections = GetIntersectionsWithElementFacesByFaceSearchingLine(
                location,
                standardDirection,
                ConnectTo);

            return intersections.Count > 0;
        }

        /// <summary>
        /// Unlike the host-based overload, this one uses the caller's direction and honors the
        /// global face-check switch. It also has no vertical-MEP shortcut, and it falls back to the
        /// location curve for elements without faces.
        /// </summary>
        public bool IsOnConnectionElement(XYZ location, XYZ direction, ConnTypeSettings connectionSettings, XYZ hostLengthVector)
        {
            if (connectionSettings.DoNotCheckIntersectionToConnectionElementFromFoundPointInSearchDirection)
            {
                return true;
            }

            if (ConnectTo == null)
            {
                return false;
            }

            if (SmartDetailsGlobalSettings.IsAllowedPointBasedElemenInConnectionIntersectionSearchIsLikeLineBase(ConnectTo)
                || !SmartDetailsGlobalSettings.EnableConnectToCheckingWithIntersectingFaces)
            {
                return true;
            }

            if (connectionSettings.ConnectionDirection.IsTopBottomFull() &&
                hostLengthVector.IsSlopedButNotVertical())
            {
                return true;
            }

            var intersections = GetIntersectionsWithElementFacesByFaceSearchingLine(
                location, direction, ConnectTo, out var hasFaces);

            // No hits and no faces means there was no face geometry to test, as opposed to a line
            // that missed existing faces.
            if (intersections.Count == 0 && !hasFaces)
            {
                // Builds a bounded segment in element space from the location to location +
                // direction * 10 and tests it against the location curve. For example, location
                // (0,0,0) with direction (1,0,0) gives a segment to (10,0,0). The reach scales
                // with the length of direction.
                return IntersectionUtils.GetCurvesIntersectionPoint(
                    LocationUtils.GetLocationCurveLine(ConnectTo),
                    LineUtils.NewLineBound(Transform.Inverse.OfPoint(location), Transform.Inverse.OfPoint(location + direction * 10)),
                    null) != null;
            }

            // The element has faces but the line missed all of them, so the result is false.
            return intersections.Count > 0;

        }

        /// <summary>
        /// Writes the distance parameters first, then records ConnectTo as an attachment of the
        /// detail under the connection type's name.
        /// </summary>
        public void InitializeConnectionToElement(ElementHostBase host, PointDetailInsertion insertion, ConnectionType connectionType)
        {
            SetDistancToParameters(host, insertion, connectionType);

            HangersManager.AddNewAttachment(insertion.Detail, ConnectTo, connectionType.ToString());
        }

        private void SetDistancToParameters(ElementHostBase host, PointDetailInsertion insertion, ConnectionType connectionType)
        {
            // For a vertical MEP host with a side validator this is the validator's vector to the
            // connected element; otherwise it is the standard direction, which may be null.
            var connectionDirection = GetConnectionDirection(host, insertion, connectionType);

            // Nothing is written when there is no insert location or when the connection type is
            // neither vertical nor horizontal.
            if (insertion.InsertLocation == null || connectionDirection == null)
            {
                return;
            }

            Parameter distanceToParam = ParameterUtilsAc.GetParameter(insertion.Detail, _distanceToName);
            Parameter distanceToWallParam = ParameterUtilsAc.GetParameter(insertion.Detail, _distanceToWall);
            Parameter distanceToDeckParam = ParameterUtilsAc.GetParameter(insertion.Detail, _distanceToDeck);

            // Returning here skips the face search when the detail has none of the three
            // parameters.
            if(distanceToParam == null && distanceToWallParam == null && distanceToDeckParam == null)
            {
                return;
            }

            var insertionPoint = insertion.InsertLocation;

            var distance = GetClosestToPointFace(insertionPoint, connectionDirection, ConnectTo, insertion.Detail.Document);

            // -1 is the sentinel from GetClosestDistanceToFace for no face hit and no location
            // curve; the parameters keep their old values.
            if(distance == -1)
            {
                return;
            }

            // "Distance To" always gets the value, the wall parameter only for left/right types
            // and the deck parameter only for top/bottom types. For example, a top connection
            // writes "Distance To" and "Distance To Deck" and leaves the wall one untouched.
            if (distanceToParam != null)
            {
                ParameterUtilsAc.SetParameterValue(distanceToParam, distance);
            }
                

            if (distanceToWallParam != null && connectionType.IsLeftRigt())
            {
                ParameterUtilsAc.SetParameterValue(distanceToWallParam, distance);
            }

            if (distanceToDeckParam != null && connectionType.IsTopBottom())
            {
                ParameterUtilsAc.SetParameterValue(distanceToDeckParam, distance);
            }
        }

        /// <summary>
        /// Copies parameters from the connect-to element into the detail in two passes, first the
        /// Structural group and then the Construction group, with the same flags each time.
        /// </summary>
        public static void CopyParametersFromConnectToElement(
            Element connectTo,
            Element detail)
        {
            ParameterCopier.CopyParametersFromConnectsToInsertedElement(
                connectTo,
                detail,
                GroupTypeId.Structural,
                true, false);

            ParameterCopier.CopyParametersFromConnectsToInsertedElement(
                connectTo,
                detail,
                GroupTypeId.Construction, 
                true,
                false);
        }

        /// <summary>
        /// The host returns both candidate vectors at once. Vertical connection types take the
        /// vector returned as left, horizontal types the one returned as top, and any other type
        /// gets null.
        /// </summary>
        public static XYZ GetStandardConnectionDirection(ElementHostBase host, ConnectionType connectionType)
        {
            var left = host.GetTopLeftDirectionConnectionLogic(out var top);


            if (connectionType.IsVertical())
            {
                return left;
            }
            if (connectionType.IsHorizontal())
            {
                return top;
            }

            return null;
        }

        /// <summary>
        /// Instance shortcut that supplies this connection's Transform.
        /// </summary>
        private double GetClosestToPointFace(XYZ point, XYZ searchDirection, Element element, Document currentDocument)
        {
            return GetClosestDistanceToFace(point, searchDirection, element, Transform, currentDocument);
        }

        /// <summary>
        /// Returns the smallest measured distance, or -1 when nothing could be measured.
        /// </summary>
        public static double GetClosestDistanceToFace(XYZ point, XYZ searchDirection, Element element, Transform transform, Document currentDocument = null)
        {
            if (SmartDetailsGlobalSettings.IsAllowedPointBasedElemenInConnectionIntersectionSearchIsLikeLineBase(
                element))
            {
                // Point-based elements are measured to their location point mapped forward by
                // transform, along searchDirection, with no face search at all.
                return PointUtils.GetDistance(
                    point,
                    transform.OfPoint(element.GetLocationPointPoint()),
                    searchDirection,
                    0);
            }

            // Face intersection points are in the element's space, so they are compared against
            // the inverse-mapped point.
            var pointInFamilyInstanceSpace = transform.Inverse.OfPoint(point);

            double closest = -1;

            bool hasFaces;
            foreach (var intersection in GetIntersectionsWithElementFaces(point, searchDirection, element, transform, out hasFaces))
            {
                var distance = (intersection.XYZPoint - pointInFamilyInstanceSpace).GetLength();
                // Keeps the smallest distance, with a negative closest marking that none is stored
                // yet. Hits at 3.0 and 1.5 give 1.5. Distances are unsigned, so a hit behind the
                // point counts like one in front.
                if (closest < 0 || distance < closest) { closest = distance; }
            }
            
            // A faceless element falls back to the distance from the point to its location curve.
            // This uses the point in the element's space and ignores searchDirection. A missing curve
            // leaves -1.
            if (!hasFaces){
                var line = element.GetLocationCurveCurve();
                if (line != null) closest = line.Distance(pointInFamilyInstanceSpace);
            }
                
            return closest;
        }

        /// <summary>
        /// Projects the point onto every face with no transform applied and keeps only the faces
        /// that return a projection.
        /// </summary>
        private IList<XYZ> GetIntersectionsWithElementFaces(XYZ point, Element element)
        {
            var faces = element.GetFacesAll();

            var intersections = new List<XYZ>();
            foreach (var face in faces)
            {
                var intersection = face.GetPointProjected(point);

                if (intersection != null)
                {
                    intersections.Add(intersection);
                }
            }
            return intersections;
        }

        /// <summary>
        /// Both private overloads pass the instance Transform to the static search.
        /// </summary>
        private ICollection<IntersectionResult> GetIntersectionsWithElementFacesByFaceSearchingLine(XYZ point, XYZ direction, Element element, out bool hasFaces)
        {
            return GetIntersectionsWithElementFaces(point, direction, element, Transform, out hasFaces);
        }

        private ICollection<IntersectionResult> GetIntersectionsWithElementFacesByFaceSearchingLine(XYZ point, XYZ direction, Element element)
        {
            return GetIntersectionsWithElementFaces(point, direction, element, Transform);
        }

        /// <summary>
        /// Same search, with the faces flag discarded.
        /// </summary>
        public static ICollection<IntersectionResult> GetIntersectionsWithElementFaces(XYZ point, XYZ direction, Element element, Transform transform)
        {
            return GetIntersectionsWithElementFaces(point, direction, element, transform, out bool hasFaces);
        }

        public static ICollection<IntersectionResult> GetIntersectionsWithElementFaces(XYZ point, XYZ direction, Element element, Transform transform, out bool hasFaces)
        {
            var faces = element.GetFacesAll();

            // Reports whether the element had any faces at all, so callers can tell missing
            // geometry from a miss.
            hasFaces = faces.Any();

            // OfVector ignores the translation part of the transform, so only the direction is
            // rotated. The unbound line finds hits on both sides of the point.
            var faceSearchingLine = Line.CreateUnbound(
                transform.Inverse.OfPoint(point),
                transform.Inverse.OfVector(direction));

            return IntersectionsWithElementFacesByFaceSearchingLine(faces, faceSearchingLine);
        }

        public static ICollection<IntersectionResult> IntersectionsWithElementFacesByFaceSearchingLine(IEnumerable<Face> elementFaces, Line searchingLine)
        {
            var intersections = new List<IntersectionResult>();
            
            foreach (var face in elementFaces)
            {
                // A face that the line does not cross can yield a null result array, which is
                // skipped, and null entries inside an array are filtered out.
                face.Intersect(searchingLine, out IntersectionResultArray intersectionResults);

                if(intersectionResults == null)
                {
                    continue;
                }

                foreach (var intersection in intersectionResults.Cast<IntersectionResult>().WhereNotNullExt())
                {
                    intersections.Add(intersection);
                }
            }

            return intersections;
        }

        /// <summary>
        /// The null-conditional on insertion means a null insertion falls back to the standard
        /// direction even for a vertical MEP host.
        /// </summary>
        public static XYZ GetConnectionDirection(ElementHostBase host, PointDetailInsertion insertion, ConnectionType connectionType)
        {
            if (host is MepHost hostMep && hostMep.IsVertical() && insertion?.PlaceOnHostSideValidator != null)
            {
                return insertion.PlaceOnHostSideValidator.GetVectorToConnectedElement();
            }

            return GetStandardConnectionDirection(host, connectionType);
        }
    }
}
