/*
 * Represents one Revit curve of a framing profile and the framing beams placed along it. The curve
 * is kept in two forms: a serializable copy that survives XML round trips, and an in-memory Curve
 * reference set by SetCurve. Geometry getters use the in-memory curve first, then an arc rebuilt
 * from the serialized midpoint, then a bounded line between the serialized end points. Beam
 * queries go through FramingBeamsManager and walk each framing beam and its split pieces to
 * collect instances, check locks or delete elements from a Document. Most methods catch every
 * exception and return an empty, false, null or zero result.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile
{
    public class ProfileCurve : BHElement
    {
        /// <summary>
        /// Excluded from XML serialization, so it is false again whenever a ProfileCurve is
        /// deserialized.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool CopyFrameFixedThis { get; set; }

        #region fileds
        /// <summary>
        /// Persisted form of the curve, exposed through the Curve property and rebuilt into Revit
        /// geometry by GetCurve and GetLine.
        /// </summary>
        private SerializableCurve _curve;

        /// <summary>
        /// Null after the parameterless constructor unless the serializer fills FramingBeamsMngr,
        /// which is why callers go through HasFramingBeams or null-conditional access.
        /// </summary>
        private FramingBeamsManager _framingBeamsMngr;
        #endregion

        #region constructor
        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public ProfileCurve() { }

        /// <summary>
        /// Stores both curve forms and starts with an empty beam list, so HasFramingBeams stays
        /// false until beams are added.
        /// </summary>
        public ProfileCurve(Curve curve)
        {
            SetCurve(curve);
            _framingBeamsMngr = new FramingBeamsManager(true);
        }
        #endregion

        #region propperties
        public FramingBeamsManager FramingBeamsMngr
        {
            get { return _framingBeamsMngr; }
            set { _framingBeamsMngr = value; }
        }
        
        public SerializableCurve Curve
        {
            get
            { 
                return this._curve;
            }
            set
            {
                this._curve = value;
            }
        }
        #endregion

        #region methods

        /// <summary>
        /// Runs three full passes over the beams: main beams first, then split pieces, then
        /// brace/header beams. An exception in any pass skips the passes after it. The method
        /// returns false on every path, including success.
        /// </summary>
        public bool RemoveAllBeams(Document doc)
        {
            try
            {
                if (HasFramingBeams())
                {
                    FramingBeamsMngr.FramingBeams.ForEach(x => x.RemoveBeam(doc));
                    FramingBeamsMngr.FramingBeams.ForEach(x => x.RemoveSplittedBeams(doc));
                    FramingBeamsMngr.FramingBeams.ForEach(x => x.RemoveBraceHeaderBeams(doc));
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// True only when the manager exists, its list is not null and the list holds at least one
        /// entry.
        /// </summary>
        public bool HasFramingBeams()
        {
            return FramingBeamsMngr?.FramingBeams != null && FramingBeamsMngr.FramingBeams.Count > 0;
        }
        
        /// <summary>
        /// Results accumulate beam by beam, so an exception part-way keeps the instances already
        /// gathered and drops the rest.
        /// </summary>
        public List<FamilyInstance> GetAllBeams(Document doc, bool getHeaderBraceBeams = true)
        {
            List<FamilyInstance> returnFamilyInstances = new List<FamilyInstance>();
            try
            {
                if (HasFramingBeams())
                {
                    foreach (FramingBeam fb in FramingBeamsMngr.FramingBeams)
                    {
                        returnFamilyInstances.AddRange(fb.GetBeamAndSplittedBeams(doc, getHeaderBraceBeams));
                    }
                }
            }
            catch { }
            return returnFamilyInstances;
        }
        
        /// <summary>
        /// Flattens each framing beam with its split framing beams into a new list without touching
        /// the Document.
        /// </summary>
        public List<FramingBeam> GetAllFramingBeams()
        {
            List<FramingBeam> returnFramingBeams = new List<FramingBeam>();
            try
            {
                if (HasFramingBeams())
                {
                    foreach (FramingBeam fb in FramingBeamsMngr.FramingBeams)
                    {
                        returnFramingBeams.AddRange(fb.GetFramingBeamAndSplittedFramingBeams());
                    }
                }
            }
            catch { }
            return returnFramingBeams;
        }        
        
        /// <summary>
        /// Matches Tag with ordinary string equality, so case matters. Collects the matching beam's
        /// own instance plus one level of its split beams.
        /// </summary>
        public List<FamilyInstance> GetAllBeams(Document doc, string tag, bool getHeaderBraceBeams = true)
        {
            List<FamilyInstance> returnFamilyInstances = new List<FamilyInstance>();
            try
            {
                if (HasFramingBeams())
                {
                    foreach (FramingBeam fb in FramingBeamsMngr.FramingBeams)
                    {
                        if (fb != null && fb.Tag == tag)
                        {
                            // The as-cast skips elements that are missing or are not family
                            // instances instead of throwing.
                            FamilyInstance instance = fb.GetBeam(doc) as FamilyInstance;
                            if (instance != null)
                            {
                                returnFamilyInstances.Add(instance);
                            }

                            if (fb.SplittedBeams != null)
                            {
                                foreach (FramingBeam fb1 in fb.SplittedBeams)
                                {
                                    if (fb1 != null)
                                    {
                                        FamilyInstance instance1 = fb1.GetBeam(doc) as FamilyInstance;
                                        if (instance1 != null)
                                        {
                                            returnFamilyInstances.Add(instance1);
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }
            catch{}
            return returnFamilyInstances;
        }

        /// <summary>
        /// Stops at the first locked instance. Brace and header beams are included because
        /// GetAllBeams is called with true.
        /// </summary>
        internal bool IsAnyBeamLocked(Document doc)
        {
            try
            {
                List<FamilyInstance> fi = this.GetAllBeams(doc, true);
                foreach (var item in fi)
                {
                    if (item != null && BeamCreator.IsBeamLocked(item))
                    {
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Unlike HasFramingBeams, this needs at least one framing beam that yields an element from
        /// the given Document.
        /// </summary>
        internal bool HasBeams(Document doc)
        {
            try
            {
                if (HasFramingBeams())
                {
                    return FramingBeamsMngr.FramingBeams.Any(x=>x.GetBeamAndSplittedBeams(doc, true).Any());
                }
            }
            catch{}
            return false;
        }

        /// <summary>
        /// Builds the line only from the serialized end points and ignores any midpoint. Returns
        /// null when the curve or either point is missing, or when creation throws.
        /// </summary>
        public Line GetLine()
        {
            Line result = null ;
            try
            {
                if (this.Curve != null)
                {
                    if (this.Curve.StartPoint != null && this.Curve.EndPoint != null)
                    {
                        result = LineUtils.NewLineBound(this.Curve.StartPoint.GetXYZ(), this.Curve.EndPoint.GetXYZ());
                    }
                }
            }
            catch{}
            return result;
        }

        /// <summary>
        /// Exists only in memory. After deserialization it is null, so GetCurve falls back to the
        /// serialized form.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private Curve INSTANCE_CURVE;

        /// <summary>
        /// Fallback order: a copy of the in-memory curve, then an arc if a midpoint was serialized,
        /// then a line. If Curve itself is null, reading MidPoint throws and is caught, and GetLine
        /// then returns null.
        /// </summary>
        public Curve GetCurve()
        {
            try
            {
                if (INSTANCE_CURVE != null)
                {
                    // Returns a clone so callers cannot change the stored curve.
                    return INSTANCE_CURVE.Clone();
                }
                else if (Curve.MidPoint != null)
                {
                    return Curve.GetArc();
                }
            }
            catch { }
            return GetLine();
        }
        
        /// <summary>
        /// Returns 0 when GetCurve yields null, because the resulting exception is caught.
        /// </summary>
        public double GetLength()
        {
            try
            {
                return GetCurve().ApproximateLength;
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Returns XYZ.Zero when GetCurve yields null or the vector cannot be computed.
        /// </summary>
        public XYZ GetVector()
        {
            try
            {
                return VectorUtils.GetVectorOfCurve(GetCurve());
            }
            catch { }
            return XYZ.Zero;
        }

        /// <summary>
        /// Parameter 0 is the start of the curve and 1 is the end.
        /// </summary>
        public XYZ GetStartPoint()
        {
            return CurveUtils.GetEndPoint(GetCurve(), 0);
        }
        
        public XYZ GetEndPoint()
        {
            return CurveUtils.GetEndPoint(GetCurve(), 1);
        }
        
        /// <summary>
        /// Sets both forms together. Assigning the Curve property alone would leave INSTANCE_CURVE
        /// unchanged, and GetCurve would keep returning the old geometry.
        /// </summary>
        public void SetCurve(Curve c)
        {
            Curve = new SerializableCurve(c);
            INSTANCE_CURVE = c;
        }

        /// <summary>
        /// Ignores direction and shape: only end points are compared, using Revit's default
        /// tolerance. For example, this curve (0,0,0)-(10,0,0) and c (10,0,0)-(0,0,0) give true,
        /// and so would an arc with the same ends.
        /// </summary>
        internal bool IsEqualCurves(Curve c)
        {
            try
            {
                XYZ p1 = CurveUtils.GetEndPoint(c, 0);
                XYZ p2 = CurveUtils.GetEndPoint(c, 1);

                XYZ tP1 = this.GetStartPoint();
                XYZ tP2 = this.GetEndPoint();

                if(tP1.IsAlmostEqualTo(p1) || tP1.IsAlmostEqualTo(p2))
                {
                    if (tP2.IsAlmostEqualTo(p1) || tP2.IsAlmostEqualTo(p2))
                    {
                        return true;
                    }
                }

            }
            catch { }            
            return false;
        }

        /// <summary>
        /// Translates by pushVector scaled by offset. For example, pushVector (0,1,0) and offset 2
        /// move the curve 2 internal units along Y. If the transform throws, the unmoved curve is
        /// returned.
        /// </summary>
        internal Curve GetCurvePushed(XYZ pushVector, double offset)
        {
            Curve c = GetCurve();

            try
            {
                return c.CreateTransformed(Transform.CreateTranslation(pushVector * offset));
            }
            catch
            {
            }

            return c;
        }
        #endregion

        /// <summary>
        /// Null beams count as having no splits. A null manager or list gives false.
        /// </summary>
        public bool HasSplits()
        {
            return FramingBeamsMngr?.FramingBeams?.Any(fb => fb?.HasSplits() ?? false) == true;
        }

        /// <summary>
        /// Whether a member of this curve (or a split piece of one) has the UID.
        /// </summary>
        public bool IsBeamPresent(string uid) => FramingBeamsMngr?.IsBeamPresent(uid) == true;
    }

    /// <summary>
    /// Owns the list of framing beams for one profile curve. The add methods create the list on
    /// demand, and the lookups search top-level beams before one level of split beams.
    /// </summary>
    public class FramingBeamsManager
    {
        #region fields
        private List<FramingBeam> _framingBeams;

        private FamilySymbol _defaultFs;

        private string _symbolUID;
        #endregion


        #region propperties
        public List<FramingBeam> FramingBeams
        {
            get { return _framingBeams; }
            set { _framingBeams = value; }
        }

        public string SymbolUID
        {
            get { return _symbolUID; }
            set { _symbolUID = value; }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public FramingBeamsManager()
        {
        }

        /// <summary>
        /// Creates an empty list whatever the flag's value. The parameterless constructor leaves
        /// the list null for the serializer instead.
        /// </summary>
        public FramingBeamsManager(bool init)
        {
            FramingBeams = new List<FramingBeam>();
        }

        public FramingBeamsManager(FramingBeam framingBeam)
        {
            FramingBeams = new List<FramingBeam> {framingBeam};
        }

        #endregion

        #region methods
        /// <summary>
        /// Creates the list on first use. A null argument is added as is.
        /// </summary>
        public void AddFramingBeam(FramingBeam fBeam)
        {
            if (FramingBeams == null)
            {
                FramingBeams = new List<FramingBeam>();
            }

            FramingBeams.Add(fBeam);
        }

        /// <summary>
        /// Appends a default-constructed FramingBeam as a placeholder.
        /// </summary>
        public void AddEmptyFramingBeam(Document doc)
        {
            if (FramingBeams == null)
            {
                FramingBeams = new List<FramingBeam>();
            }

            FramingBeams.Add(new FramingBeam());
        }

        /// <summary>
        /// A null entry in the list makes x.UID throw, and the caught exception gives false.
        /// </summary>
        public bool IsBeamPresent(string UID)
        {
            try
            {
                if (FramingBeams != null)
                {
                    if(FramingBeams.Any(x => x.UID == UID))
                    {
                        return true;
                    }
                    else if(FramingBeams.Any(x => x.SplittedBeams != null && x.SplittedBeams.Any(y => y.UID == UID)))
                    {
                        return true;
                    }
                    return false;
                }
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// A top-level beam wins over a split piece with the same UID. If the list is null,
        /// List.Find throws and the method returns null.
        /// </summary>
        public FramingBeam Find(string beamUid)
        {
            try
            {
                var returnValue = FramingBeams.Find(x => x.UID == beamUid);
                if(returnValue == null)
                {
                    returnValue = FramingBeams.Where(x=>x.SplittedBeams != null).SelectMany(x => x.SplittedBeams).FirstOrDefault(x => x.UID == beamUid);
                }
                return returnValue;
            }
            catch { }
            return null;
        }

        #endregion
    }
}
