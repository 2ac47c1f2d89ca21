namespace BelveTra.ElementUtils.StorageClasses
{
    using BelveTra.Geometry;
    using BelveTra.Utilities;
    using Autodesk.Revit.DB;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    #region Classes

    /// <summary>
    /// Generic class that contains a xml serializable curve object.
    /// </summary>
    [Serializable]
    public class SerializableCurveGeneral
    {
        #region Auto properties

        /// <summary>
        /// XmlSerializer picks the element name from the runtime type, so every concrete curve
        /// wrapper must be listed here or serializing it throws.
        /// </summary>
        [XmlElement("SerializableLine", typeof(SerializableLine))]
        [XmlElement("SerializableLineUnbound", typeof(SerializableLineUnbound))]
        [XmlElement("SerializableArc", typeof(SerializableArc))]
        [XmlElement("SerializableArcUnbound", typeof(SerializableArcUnbound))]
        [XmlElement("SerializableHermiteSpline", typeof(SerializableHermiteSpline))]
        public object SerializedCurve { get; set; }

        #endregion Auto properties

        #region ctors

        public SerializableCurveGeneral()
        {
        }

        #endregion ctors

        #region Properties

        /// <summary>
        /// We can't serialize Curve classes - it is abstract.
        /// So, we need to convert it into custom class - inheritors of ISerializableCurve.
        /// </summary>
        [XmlIgnore]
        public ISerializableCurve SerializableCurve
        {
            // Returns null when the stored object is not an ISerializableCurve, such as an
            // unlisted type read back from XML.
            get
            {
                return SerializedCurve as ISerializableCurve;
            }
            set
            {
                SerializedCurve = value;
            }
        }

        /// <summary>
        /// Wrapped Curve object, can be null.
        /// </summary>
        public Autodesk.Revit.DB.Curve Curve
        {
            // Rebuilds a fresh Revit curve on every read, so callers should cache the result
            // rather than read it repeatedly in loops.
            get
            {
                if (SerializedCurve == null)
                    return null;

                // A non-null SerializedCurve that is not an ISerializableCurve makes this cast
                // yield null and throw NullReferenceException.
                return (SerializedCurve as ISerializableCurve).GetCurve();
            }
        }

        #endregion Properties
    }

    /// <summary>
    /// Wrapper class for serialization of infinite arcs.
    /// </summary>
    [Serializable]
    public class SerializableArcUnbound : ISerializableCurve
    {
        #region Fields

        private XYZPoint center;
        private XYZPoint normal;
        private double radius;

        #endregion Fields

        #region Properties

        public XYZPoint Center
        {
            get
            {
                return center;
            }
            set
            {
                center = value;
            }
        }

        public XYZPoint Normal
        {
            get
            {
                return normal;
            }
            set
            {
                normal = value;
            }
        }

        public double Radius
        {
            get
            {
                return radius;
            }
            set
            {
                radius = value;
            }
        }

        #endregion Properties

        #region ctors

        public SerializableArcUnbound()
        {
        }

        /// <summary>
        /// Create a new instance of SerializableArcUnbound class.
        /// </summary>
        /// <param name="curve">Arc object.</param>
        /// <exception cref="ArgumentNullException">Curve cannot be null or bound.</exception>
        public SerializableArcUnbound(Autodesk.Revit.DB.Arc curve)
        {
            // A bound arc is rejected because only center, normal and radius are kept, so its end
            // angles would be lost; SerializableArc handles bound arcs.
            if ((curve == null) || (curve.IsBound))
                throw new ArgumentNullException("Curve cannot be null or bound");

            Center = new XYZPoint(curve.Center);
            Normal = new XYZPoint(curve.Normal);
            Radius = curve.Radius;
        }

        /// <summary>
        /// Repicate the original arc object.
        /// </summary>
        /// <returns></returns>
        public Autodesk.Revit.DB.Curve GetCurve()
        {
            // Normal and Center must both be set, as after deserialization; a null one throws
            // here.
            Autodesk.Revit.DB.Plane arcPlane = PlaneUtils.NewPlane(Normal.GetXYZ(), Center.GetXYZ());

            // Always rebuilds a full circle, 0 to 2π radians, whatever the stored arc covered.
            return Autodesk.Revit.DB.Arc.Create(arcPlane, Radius, 0, 2 * Math.PI);
        }

        #endregion ctors
    }

    /// <summary>
    /// Factory class that returns serializable version of specified Curve.
    /// </summary>
    public static class SerializableCurveFactory
    {
        /// <summary>
        /// Returns proper serializable object from the supplied Curve object.
        /// </summary>
        /// <param name="curve">Curve to create serializable object of.</param>
        /// <returns>Either NULL or serializable type of Curve.</returns>
        public static ISerializableCurve Create(Autodesk.Revit.DB.Curve curve)
        {
            // Null input and curve types other than line, arc and Hermite spline all yield null,
            // so callers must check the result.
            if (curve != null)
            {
                if (curve is Autodesk.Revit.DB.Line)
                {
                    // Bound and unbound lines need different wrappers because an unbound line has
                    // no end points to store.
                    if (curve.IsBound)
                        return new SerializableLine(curve as Autodesk.Revit.DB.Line);
                    else
                        return new SerializableLineUnbound(curve as Autodesk.Revit.DB.Line);
                }
                else if (curve is Autodesk.Revit.DB.Arc)
                {
                    if (curve.IsBound)
                        return new SerializableArc(curve as Autodesk.Revit.DB.Arc);
                    else
                        return new SerializableArcUnbound(curve as Autodesk.Revit.DB.Arc);
                }
                else if (curve is Autodesk.Revit.DB.HermiteSpline)
                {
                    // Hermite splines are stored the same way whether bound or not.
                    return new SerializableHermiteSpline(curve as Autodesk.Revit.DB.HermiteSpline);
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Stores ordinary Line.
    /// </summary>
    [Serializable]
    public class SerializableLineUnbound : ISerializableCurve
    {
        #region Fields

        private XYZPoint _origin;
        private XYZPoint _direction;

        #endregion Fields

        #region Properties

        public XYZPoint Origin
        {
            get { return _origin; }
            set { _origin = value; }
        }

        public XYZPoint Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }

        #endregion Properties

        #region ctors

        public SerializableLineUnbound()
        {
        }

        /// <summary>
        /// Create serializable version of Line.
        /// </summary>
        /// <param name="curve">Line instance that will be converted to serializable Line.</param>
        /// <exception cref="ArgumentNullException">Exception is raised when line is null.</exception>
        public SerializableLineUnbound(Autodesk.Revit.DB.Line curve)
        {
            // Only null is rejected; a bound line is also accepted and stored by origin and
            // direction alone, dropping its length.
            if (curve == null)
                throw new ArgumentNullException("Curve cannot be null");

            _origin = new XYZPoint(curve.Origin);
            _direction = new XYZPoint(curve.Direction);
        }

        public SerializableLineUnbound(Autodesk.Revit.DB.XYZ origin, Autodesk.Revit.DB.XYZ direction)
        {
            // Any failure while wrapping the points is swallowed, leaving the failed field null,
            // so GetCurve later returns null instead of throwing.
            try
            {
                _origin = new XYZPoint(origin);
                _direction = new XYZPoint(direction);
            }
            catch { }
        }

        /// <summary>
        /// Get the original Line from the wrapped values.
        /// </summary>
        /// <returns>Line instance that equals to the original one, if Start and End points are not null.</returns>
        public Autodesk.Revit.DB.Curve GetCurve()
        {
            Autodesk.Revit.DB.Line curve = null;

            try
            {
                // Either point missing yields null rather than an exception.
                if ((_origin != null) && (_direction != null))
                    curve = LineUtils.NewLineUnbound(_origin.GetXYZ(), _direction.GetXYZ());
            }
            catch { }

            return curve;
        }

        #endregion ctors
    }

    /// <summary>
    /// Stores ordinary Line.
    /// </summary>
    [Serializable]
    public class SerializableLine : ISerializableCurve
    {
        #region Fields

        private XYZPoint startPoint;
        private XYZPoint endPoint;

        #endregion Fields

        #region Properties

        public XYZPoint StartPoint
        {
            get { return startPoint; }
            set { startPoint = value; }
        }

        public XYZPoint EndPoint
        {
            get { return endPoint; }
            set { endPoint = value; }
        }

        #endregion Properties

        #region ctors

        public SerializableLine()
        {
        }

        /// <summary>
        /// Create serializable version of Line.
        /// </summary>
        /// <param name="curve">Line instance that will be converted to serializable Line.</param>
        /// <exception cref="ArgumentNullException">Exception is raised when line is null.</exception>
        public SerializableLine(Autodesk.Revit.DB.Line curve)
        {
            if (curve == null)
                throw new ArgumentNullException("Curve cannot be null");

            // Parameter 0 is the start and 1 is the end; swapping them reverses the curve
            // direction on rebuild.
            startPoint = new XYZPoint(CurveUtils.GetEndPoint(curve, 0));
            endPoint = new XYZPoint(CurveUtils.GetEndPoint(curve, 1));
        }

        public SerializableLine(Autodesk.Revit.DB.XYZ start, Autodesk.Revit.DB.XYZ end)
        {
            try
            {
                startPoint = new XYZPoint(start);
                endPoint = new XYZPoint(end);
            }
            catch { }
        }

        /// <summary>
        /// Get the original Line from the wrapped values.
        /// </summary>
        /// <returns>Line instance that equals to the original one, if Start and End points are not null.</returns>
        public Autodesk.Revit.DB.Curve GetCurve()
        {
            Autodesk.Revit.DB.Line curve = null;

            try
            {
                // Errors from building the line, such as coincident points, are swallowed and give
                // null.
                if ((startPoint != null) && (endPoint != null))
                    curve = LineUtils.NewLineBound(startPoint.GetXYZ(), endPoint.GetXYZ());
            }
            catch { }

            return curve;
        }

        #endregion ctors
    }

    /// <summary>
    /// Stores arc.
    /// </summary>
    [Serializable]
    public class SerializableArc : ISerializableCurve
    {
        #region Fields

        private XYZPoint startPoint;
        private XYZPoint endPoint;
        private XYZPoint midPoint;

        #endregion Fields

        #region Properties

        public XYZPoint StartPoint
        {
            get { return startPoint; }
            set { startPoint = value; }
        }

        public XYZPoint EndPoint
        {
            get { return endPoint; }
            set { endPoint = value; }
        }

        public XYZPoint MidPoint
        {
            get { return midPoint; }
            set { midPoint = value; }
        }

        #endregion Properties

        #region ctors

        public SerializableArc()
        {
        }

        /// <summary>
        /// Create serializable version of Arc.
        /// </summary>
        /// <param name="curve">Arc instance that will be converted to serializable Arc.</param>
        /// <exception cref="ArgumentNullException">Exception is raised when arc is null.</exception>
        public SerializableArc(Autodesk.Revit.DB.Arc curve)
        {
            // Only null is rejected; an unbound arc passed here has no end points for GetEndPoint
            // to return.
            if (curve == null)
                throw new ArgumentNullException("Curve cannot be null");

            startPoint = new XYZPoint(CurveUtils.GetEndPoint(curve, 0));
            endPoint = new XYZPoint(CurveUtils.GetEndPoint(curve, 1));
            // The middle point fixes which side the arc bulges to; start and end alone do not
            // define an arc.
            midPoint = new XYZPoint(CurveUtils.GetMiddlePointOfCurve(curve));
        }

        /// <summary>
        /// Get the original Arc from the wrapped values.
        /// </summary>
        /// <returns>Arc instance that equals to the original one, if all values are not null.</returns>
        public Autodesk.Revit.DB.Curve GetCurve()
        {
            // Unlike the line wrappers this has no null checks or catch, so missing points or
            // collinear points throw.
            return Autodesk.Revit.DB.Arc.Create(StartPoint.GetXYZ(), EndPoint.GetXYZ(), MidPoint.GetXYZ());
        }

        #endregion ctors
    }

    /// <summary>
    /// Stores Hermite spline.
    /// </summary>
    // http://forums.autodesk.com/t5/revit-api/how-to-create-hermitespline-how-to-save-infinite-arcs-lines/m-p/3932920/highlight/false#M9176
    [Serializable]
    public class SerializableHermiteSpline : ISerializableCurve
    {
        #region Public fields

        /// <summary>
        /// Public fields, not properties, so XmlSerializer writes them directly.
        /// </summary>
        public bool IsPeriodic;
        public List<XYZPoint> ControlPoints = new List<XYZPoint>();

        #endregion Public fields

        #region ctors

        public SerializableHermiteSpline()
        {
        }

        /// <summary>
        /// Create serializable version of Hermite spline.
        /// </summary>
        /// <param name="curve">HermiteSpline instance that will be converted to serializable HermiteSpline.</param>
        /// <exception cref="ArgumentNullException">Exception is raised when curve is null.</exception>
        public SerializableHermiteSpline(Autodesk.Revit.DB.HermiteSpline curve)
        {
            if (curve == null)
                throw new ArgumentNullException("Curve cannot be null");

            IsPeriodic = curve.IsPeriodic;

            // Only control points and periodicity are kept; tangents are not, so the rebuilt
            // spline can differ at its ends.
            foreach (var point in curve.ControlPoints)
            {
                ControlPoints.Add(new XYZPoint(point));
            }
        }

        /// <summary>
        /// Get the original Hermite spline from the wrapped values.
        /// </summary>
        /// <returns>HermiteSpline instance that equals to the original one, if all values are not null.</returns>
        public Autodesk.Revit.DB.Curve GetCurve()
        {
            // An empty or null point list gives null instead of a curve.
            if (!CollectionUtils.IsNullOrEmptyIList(ControlPoints))
                return Autodesk.Revit.DB.HermiteSpline.Create(ControlPoints.Select(x => x.GetXYZ()).ToList(), IsPeriodic);

            return null;
        }

        #endregion ctors
    }

    #endregion Classes
}
