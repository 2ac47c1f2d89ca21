/*
 * Holds a family instance with the curve it follows and a reference plane, and can write the angle
 * between that curve and the plane into the instance's Slope parameter. The plane is set only
 * through the three-argument constructor; the empty one leaves the plane, the instance and the
 * curve null.
 */
namespace BelveTra.ElementUtils.StorageClasses
{
    using BelveTra.Geometry;
    using Autodesk.Revit.DB;

    public class FamilyInstanceCurve
    {
        #region Fields

        private Plane _trussLocationLinePlane;

        #endregion Fields

        #region Public fields

        public FamilyInstance InstanceElement;
        public Curve CurveOfInstance;
        public XYZ PointOfInstance;
        public double HorizontalSlopeAngle = 0;        

        #endregion Public fields

        #region ctors

        public FamilyInstanceCurve()
        {
        }

        public FamilyInstanceCurve(FamilyInstance instance, Curve curve, Plane trussLocationLinePlane)
        {
            this._trussLocationLinePlane = trussLocationLinePlane;
            this.InstanceElement = instance;
            this.CurveOfInstance = curve;
        }       

        #endregion ctors

        #region Public methods

        public bool SetSlopeAngleForInstanceByHorizontalPlane()
        {
            try
            {
                Plane refPlane = this._trussLocationLinePlane;
                if (this.CurveOfInstance != null && this.InstanceElement != null)
                {
                    // The curve is cast to Line, so an arc or any other curve type is passed on as
                    // null; any exception from the angle computation or the parameter write is
                    // swallowed.
                    double flipAngle = AngleUtils.GetAngleWithPlain(this.CurveOfInstance as Line, refPlane, true);
                    ParameterUtilsAc.SetParameterValue(this.InstanceElement, "Slope", flipAngle);
                }
            }
            catch { }

            return false;
        }

        public override string ToString()
        {
            return this.InstanceElement.Id.IntegerValue.ToString();
        }

        #endregion Public methods
    }
}
