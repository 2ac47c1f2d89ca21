/*
 * Holds the outcome of finding where a point detail goes: the insertion, the face with its
 * transform, the location and the lines used to find them. A callback given at construction lets
 * RefreshFace replace the face later; without one the face stays fixed. Two helpers classify the
 * face type so callers can adjust how the detail is rotated.
 */
using System;
using BelveTra.Geometry;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Insertion;
using Location = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.Location;

namespace BelveTra.Revit.InsertExtensions.Model.DTOs
{
    public class InsertInfo
    {
        /// <summary>
        /// Set only by the full constructor; it stays null when the parameterless constructor is
        /// used.
        /// </summary>
        private Func<FaceAndTransfom> _refreshFaceCallback;

        public InsertInfo(
            PointDetailInsertion insertion,
            FaceAndTransfom insertFace, 
            XYZ insertLocation, 
            Line faceSearchingLine = null,
            Location? locationDeterminedFromSearchDirection = null,
            Func<FaceAndTransfom> refreshFaceCallback = null) : this()
        {
            _refreshFaceCallback = refreshFaceCallback;

            Insertion = insertion;
            InsertFace = insertFace;
            InsertLocation = insertLocation;
            FaceSearchingLine = faceSearchingLine;
            LocationDeterminedFromSearchDirection = locationDeterminedFromSearchDirection;
        }

        public InsertInfo()
        {
            // default
        }

        /// <summary>
        /// Only the constructor sets it, and null means no location was taken from the search
        /// direction.
        /// </summary>
        public Location? LocationDeterminedFromSearchDirection { get; private set; }

        public PointDetailInsertion Insertion { get; set; }

        public FaceAndTransfom InsertFace { get; set; }

        public XYZ InsertLocation { get; set; }
       
        /// <summary>Insertion face searching line in Host's document</summary>
        public Line FaceSearchingLine { get; set; }

        /// <summary>prolonged to chek any intersections line</summary>
        public Line LayoutLine { get; set;}

        /// <summary>
        /// True for cylindrical and ruled faces; a null face or missing InsertFace gives false.
        /// </summary>
        public bool InsertDetailReferenceDirectionIsBuged()
        {
            return InsertFace?.Face is CylindricalFace || InsertFace?.Face is RuledFace;
        }

        public bool UseDetailPlaneForRotate()
        {
            return UseDetailPlaneForRotate(InsertFace);
        }

        /// <summary>
        /// Only ruled faces qualify, and a null face gives false.
        /// </summary>
        public static bool UseDetailPlaneForRotate(FaceAndTransfom face)
        {
            return face?.Face is RuledFace;
        }

        /// <summary>
        /// InsertFace takes the callback's result even when it is null, so a false return after a
        /// call means the previous face has been replaced by null.
        /// </summary>
        public bool RefreshFace()
        {
            if (_refreshFaceCallback != null)
            {
                InsertFace = _refreshFaceCallback.Invoke();
                if (InsertFace != null)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
