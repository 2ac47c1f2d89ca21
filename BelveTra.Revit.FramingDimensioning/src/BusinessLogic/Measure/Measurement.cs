/*
 * Collects dimension references along one ordering axis, keying them by their projections onto an
 * unbound line and tracking the two extreme points. The first Add builds both the order line and
 * the measure line through its point. Later Adds project onto the fixed order line. A repeated
 * projection goes to the inherited duplicate map. A new one is appended to the inherited reference
 * array and may widen the first or last extreme. Moving only shifts the measure line, so
 * projections keep using the original axis. Clear empties the segments so that the next Add
 * rebuilds both lines.
 */
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.NearestElement;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Enums;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs.MeasurementsBoundigs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.WorkshopDrawings.TextNote;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using static BelveTra.Geometry.ProjectionUtils;


namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure
{
    public class Measurement : MeasurementBase
    {
        #region Fields
        /// <summary>
        /// Keyed by projected points through PointEqualityComparer, so points that compare equal
        /// after projection map to one reference; the geometric extremes are tracked separately in
        /// FirstMeasure and LastMeasure.
        /// </summary>
        Dictionary<XYZ, Reference> _measureSegments;
        IEqualityComparer<XYZ> _pointEqualityComparer;
        /// <summary>
        /// Projection axis fixed at the first added point; unlike _measureLine it is never moved,
        /// so keys stay comparable after Move or MoveTo.
        /// </summary>
        Line _orderLine;
        Line _measureLine;
        #endregion
        #region Properties

        public GabaritOfMeasuredObject Gabarit { get; set; }
        public MeasurementSettingsFromDimensionConfig MeasurementSettingsFromDimensionConfig { get; set; } = new MeasurementSettingsFromDimensionConfig();
        public XYZ OrderDirection { get; private set; }
        public Dictionary<XYZ, Reference> MeasureSegments => _measureSegments;
        public IEnumerable<Reference> MeasureReferencecalDisret => _measureSegments.Values;
        public XYZ FirstMeasure { get; private set; }
        public XYZ LastMeasure { get; private set; }
        public XYZ FirstMeasureNonProjected { get; private set; }
        public XYZ LastMeasureNonProjected { get; set; }
        public override Line MeasureLine { get => _measureLine; set => _measureLine = value; }
        public int TotalSegements => _measureSegments.Count;
        /// <summary>
        /// Distance between the projected extremes, zero until a segment exists; both lie on the
        /// order line, so this is the span along OrderDirection.
        /// </summary>
        public double MeasureLength => FirstMeasure == null || LastMeasure == null ? 0 : (FirstMeasure - LastMeasure).GetLength();

        public XYZ Center => (FirstMeasure + LastMeasure) / 2;

        public MeasurementState MeasurementState { get; set; }

        public Reference this[XYZ point]
        {
            get
            {
                // Throws KeyNotFoundException for points that are not stored keys; the argument is
                // matched through the point comparer but, unlike ContainsSegment, is not projected
                // first.
                return _measureSegments[point];
            }
        }

        public DimensionType DimensionType { get; set; }
        public FamilySymbol TagType { get; set; }

        public TextNoteText TextNoteText { get; set; }
        public SplitDimensionOnEqualitySettings SplitSettings { get; set; }
        public MainTextNoteSettings MainTextNoteSettings { get; set; }

        public int RuleCategory { get; set; }
        public int RuleGroupId { get; set; }
        public PositionType SimplifiedDimensionPositionOnSide { get; set; }
        public AddTotalMeasurementMode AddTotalMeasurementsMode { get; set; }
        public MeasurementBoundingInfoPair Mbi { get; set; }
        public SameNearestElementMoveToSidesManager MoveToSideManager { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// OrderDirection is normalized because the first/last checks compare it with normalized
        /// difference vectors; Direction is stored as given, replacing the base default of
        /// XYZ.Zero.
        /// </summary>
        public Measurement(XYZ orderDirection, XYZ direction)
        {
            OrderDirection = orderDirection.Normalize();
            Direction = direction;
            Initialize();
        }



        #endregion

        #region Methods
        void Initialize()
        {
            MeasurementState = MeasurementState.Standard;
            // A new dictionary discards all segments, which makes the next Add call
            // InitializeMeasurement again.
            _measureSegments = new Dictionary<XYZ, Reference>(new PointEqualityComparer());
            References.Clear();
        }


        public override void MoveTo(XYZ point)
        {
            // _measureLine is null until the first Add, so an empty measurement is left unmoved.
            if (_measureSegments.Count == 0)
                return;
            _measureLine = _measureLine.MoveTo(point);
        }

        public void Add(XYZ measureSegment, Reference reference)
        {
            if (reference == null)
                throw new ArgumentNullException("reference", "Reference cannot be null");
            if (_measureSegments.Count == 0)
            {
                // Must run before projecting, since GetPointProjected relies on _orderLine.
                InitializeMeasurement(measureSegment);
            }
            XYZ projectedPoint = GetPointProjected(measureSegment);
            // Duplicates are judged after projection: with OrderDirection (1,0,0), points (2,0,0)
            // and (2,5,0) project to the same point, so the second reference goes to
            // DuplicateReferences.
            if (_measureSegments.ContainsKey(projectedPoint))
                TriedToAddDuplicatePoint(reference);
            else
            {

                References.Append(reference);
                _measureSegments.Add(projectedPoint, reference);
                // Both extremes are null only for the first stored point, which becomes first and
                // last at once.
                if (FirstMeasure == null && LastMeasure == null)
                {
                    FirstMeasure = projectedPoint;
                    LastMeasure = projectedPoint;
                    FirstMeasureNonProjected = measureSegment;
                    LastMeasureNonProjected = measureSegment;
                }
                else if (IsFirstMeasureSegement(projectedPoint))
                {
                    // Example with OrderDirection (1,0,0) and extremes at x=0 and x=5: x=-2
                    // becomes FirstMeasure, x=7 becomes LastMeasure, and x=2 points toward +X from
                    // the first and toward -X from the last, so it changes neither.
                    FirstMeasure = projectedPoint;
                    FirstMeasureNonProjected = measureSegment;
                }
                else if (IsLastMeasureSegment(projectedPoint))
                {
                    LastMeasure = projectedPoint;
                    LastMeasureNonProjected = measureSegment;
                }

            }


        }

        public XYZ GetPointProjected(XYZ measureSegment)
        {
            return _orderLine.GetPointProjected(measureSegment);
        }
        void TriedToAddDuplicatePoint(Reference reference)
        {
            if (reference != null)
            {
                // Only the first duplicate per element id string is kept; later ones with the same
                // id are ignored.
                var referenceKey = reference.ElementId?.ToString();
                if (!DuplicateReferences.ContainsKey(referenceKey))
                    DuplicateReferences.Add(referenceKey, reference);
            }
        }

        public void Add(Measurement measurment)
        {
            // Re-adds the other measurement's already projected points, so any NonProjected
            // extremes set from them are those projections, which are projected again onto this
            // order line.
            AddRange(measurment._measureSegments);
        }
        public void AddRange(IDictionary<XYZ, Reference> segments)
        {
            foreach (var item in segments)
            {
                Add(item.Key, item.Value);
            }
        }
        public void AddRange(IEnumerable<Measurement> measurments)
        {
            foreach (var item in measurments)
            {
                Add(item);
            }
        }

        public bool IsSubSetOf(Measurement other)
        {
            // Requires strictly fewer segments, so an equal set is not a subset; each key is then
            // projected onto the other's order line before lookup.
            bool result = TotalSegements < other.TotalSegements;
            if (!result)
                return false;
            return Enumerable.All(_measureSegments.Keys, p => other.ContainsSegment(p));
        }
        public bool IsBound(Measurement other)
        {
            // True only for a two-segment measurement whose points match the other's first and
            // last extremes after projection onto this order line.
            bool result = TotalSegements == 2;
            if (!result)
                return false;
            return ContainsSegment(other.FirstMeasure) && ContainsSegment(other.LastMeasure);
        }
        public void Clear()
        {
            Initialize();
            FirstMeasure = null;
            LastMeasure = null;
            LastMeasureNonProjected = null;
            FirstMeasureNonProjected = null;

        }
        public void Move(XYZ offsetVector)
        {
            if (_measureSegments.Count == 0)
                return;
            // Shifts the measure line origin by the offset; the order line and stored keys stay
            // put.
            MoveTo(_measureLine.Origin + offsetVector);
        }
        public bool ContainsSegment(XYZ segment)
        {
            XYZ po = ProjectToMeasurement(segment);
            return _measureSegments.ContainsKey(po);
        }
        void InitializeMeasurement(XYZ measureSegement)
        {
            // Both lines start identical; only _measureLine is moved later.
            _orderLine = Line.CreateUnbound(measureSegement, OrderDirection);
            _measureLine = Line.CreateUnbound(measureSegement, OrderDirection);
        }
        bool IsLastMeasureSegment(XYZ measureSegment)
        {
            // Both points lie on the order line, so their normalized difference is plus or minus
            // OrderDirection; matching the plus sign means the point lies beyond the current last.
            return (measureSegment - LastMeasure).Normalize().IsAlmostEqualTo(OrderDirection);
        }
        bool IsFirstMeasureSegement(XYZ measureSegment)
        {
            // Matching the minus sign means the point lies before the current first.
            return (measureSegment - FirstMeasure).Normalize().IsAlmostEqualTo(-OrderDirection);
        }
        XYZ ProjectToMeasurement(XYZ measureSegment)
        {
            return _orderLine.GetPointProjected(measureSegment);
        }

        public void RemoveSegmentsOnlyMeasureTwoReferencesClosestToStartEnd()
        {

            // Rebuilds References from the extremes only while _measureSegments is left intact;
            // with a single segment the same reference is appended twice. At least one segment is
            // needed, since FirstMeasure is used as a dictionary key.
            References.Clear();
            References.Append(_measureSegments[FirstMeasure]);
            References.Append(_measureSegments[LastMeasure]);
            DuplicateReferences.Clear();
        }
        #endregion








    }
}
