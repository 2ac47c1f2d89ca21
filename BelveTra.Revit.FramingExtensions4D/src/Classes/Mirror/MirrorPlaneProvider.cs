/*
 * Lets the user pick a line-based element lying in a horizontal plane and turns it into a vertical
 * mirror plane. MirrorPlaneProvider prompts with LineBasedOnPlaneSelectionFilter, which admits
 * only elements whose location line lies on a plane with normal Z, then builds the plane from the
 * line direction crossed with Z, through the line's start point.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using Ac.Mui;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mirror
{
    public class MirrorPlaneProvider : IProvider<Plane>
    {
        #region Local variables
        private UIDocument _uiDoc;
        private XYZ _planeNormal;
        #endregion

        #region Constructors
        public MirrorPlaneProvider(UIDocument uiDoc)
        {
            _uiDoc = uiDoc;
            // Fixed to Z, so the axis must be horizontal and the plane made from it is vertical.
            _planeNormal = XYZ.BasisZ;
        }
        #endregion

        #region IProvider methods
        public Plane Provide()
        {
            var lineToMirrorBy = _uiDoc.PromptUserToSelectInModel(ObjectType.Element, new LineBasedOnPlaneSelectionFilter(_planeNormal), Localization.GetString("globalMessgeSelectMirrorAxis", "Select Mirror Axis"), true);
            if (lineToMirrorBy is not null)
            {
                // E.g. a line along X: X cross Z is -Y, so the plane is the vertical XZ plane
                // through the start point and mirroring flips Y.
                return Plane.CreateByNormalAndOrigin(lineToMirrorBy.GetVectorOfElementLocationCurve().CrossProduct(_planeNormal), lineToMirrorBy.GetLocationCurvesStartPoint());
            }
            // Returned when the pick yields no element.
            return null;
        }
        #endregion
    }

    public class LineBasedOnPlaneSelectionFilter : ISelectionFilter
    {
        private XYZ _planeNormal;

        public LineBasedOnPlaneSelectionFilter(XYZ planeNormal)
        {
            _planeNormal = planeNormal;
        }
        public bool AllowElement(Element elem)
        {
            var l = elem.GetLocationCurveLine();
            if (l != null)
            {
                // The test plane passes through the line's own start point, so only the line's
                // direction matters, not its elevation; 0.017 is the tolerance given to
                // IsCurveOnPlane.
                return PlaneUtils.IsCurveOnPlane(Plane.CreateByNormalAndOrigin(_planeNormal, ((Curve)l).GetEndPoint(0)), l, 0.017);
            }
            return false;
        }

        /// <summary>
        /// No reference is ever accepted; only whole elements can be picked.
        /// </summary>
        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
