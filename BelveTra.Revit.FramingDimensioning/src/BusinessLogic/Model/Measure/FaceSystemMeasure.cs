/*
 * Combines several face measures into one. Each input face becomes a FaceMeasure, or a
 * RebarFaceMeasure for rebar elements, and the system answers edge, reference and length queries
 * by flattening its children. GetJoinedLengthMeasurement orders the children's length measurements
 * along RightDirection and uses the supplied join rule to chain those whose end meets the next
 * one's start. Both constructors set FaceMeasures before Initialize, since the overrides here read
 * that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Compasrison;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure
{
    public class FaceSystemMeasure : FaceMeasureBase
    {
        private IEqualityComparer<FaceMeasureBase> _faceMeasureEqualityComparer;

        public FaceSystemMeasure(IEnumerable<FaceAndTransfom> faces, XYZ viewX, XYZ viewY, View view, bool init = true) 
            : base(viewX, viewY)
        {
            _faceMeasureEqualityComparer = new FaceMeasureEqualityComparer();

            // With init false, neither FaceMeasures nor Initialize is set up; that is left to a
            // derived class or caller.
            if (init)
            {
                // Rebar and RebarInSystem faces need the element and view, so they get
                // RebarFaceMeasure; a missing transform falls back to identity. ToList builds the
                // children once instead of on every enumeration.
                FaceMeasures = faces
                    .Select(f =>
                        (f.Element is Rebar || f.Element is RebarInSystem)
                            ? (FaceMeasure)new RebarFaceMeasure(f.Element, view, f.Face, f.T ?? Transform.Identity, viewX, viewY)
                            : new FaceMeasure(f.Face, f.T ?? Transform.Identity, viewX, viewY))
                    .ToList();

                Initialize();
            }
        }

        /// <summary>
        /// Takes ready-made children as they are; the list is stored by reference, not copied, so
        /// later changes to it show through FaceMeasures.
        /// </summary>
        public FaceSystemMeasure(List<FaceMeasure> faceMeasures, XYZ viewX, XYZ viewY)
            : base(viewX, viewY)
        {
            FaceMeasures = faceMeasures;
            _faceMeasureEqualityComparer = new FaceMeasureEqualityComparer();
            Initialize();
        }

        public List<FaceMeasure> FaceMeasures { get; protected set; }

        public override Measurement GetLengthMeasurement()
        {
            return GetLengthMeasurement(FaceMeasures);
        }

        /// <summary>
        /// Yields every child's edges, each already carrying that child's transform.
        /// </summary>
        public override IEnumerable<EdgeWithTransform> GetEdgesWithTransform()
        {
            foreach (FaceMeasureBase faceMeasure in FaceMeasures)
            {
                foreach (EdgeWithTransform edge in faceMeasure.GetEdgesWithTransform())
                {
                    yield return edge;                    
                }
            }
        }
        
        public override IEnumerable<Measurement> GetJoinedLengthMeasurement(IMeasureJoinRule joinRule)
        {
            // Buckets each child's length measurement by the projection of its Left point. The
            // sorted dictionary orders the buckets along RightDirection, and children whose
            // projections it treats as the same key share a bucket in insertion order.
            SortedDictionary<XYZ, List<Measurement>> dict =
                new SortedDictionary<XYZ, List<Measurement>>(new PointOrderComparer(RightDirection));

            foreach (FaceMeasureBase measure in FaceMeasures)
            {
                XYZ pointProjected = _lengthPointOnPlanesEqualityComparer.GetProjected(measure.Left);
                bool contains = dict.ContainsKey(pointProjected);
                if (!contains)
                {
                    dict[pointProjected] = new List<Measurement>();
                }

                dict[pointProjected].Add(measure.GetLengthMeasurement());
            }

            IEnumerable<Measurement> measurements = dict
                .SelectMany(ms => ms.Value.Select(m => m));

            // With no children this is null, the loop does nothing and an empty list is returned.
            Measurement currentMeasurement = measurements.FirstOrDefault();

            var joinedMeasurements = new List<Measurement>();

            foreach (Measurement measure in measurements.Skip(1))
            {
                // A measurement continues the current one when its first point matches the current
                // last point under the length point comparer. Example: spans A–B, B–C and D–E give
                // A–C, joined by joinRule, plus D–E, for two results.
                if (_lengthPointOnPlanesEqualityComparer.Equals(currentMeasurement.LastMeasure, measure.FirstMeasure))
                {
                    currentMeasurement = joinRule.Join(currentMeasurement, measure);
                }
                else
                {
                    joinedMeasurements.Add(currentMeasurement);
                    currentMeasurement = measure;
                }
            }

            // Closes the final run, which the loop never adds itself.
            if (currentMeasurement != null)
            {
                joinedMeasurements.Add(currentMeasurement);
            }

            return joinedMeasurements;
        }

        /// <summary>
        /// Flattens each child's length reference map into tuples in child order; the height and
        /// all-reference variants below do the same with their maps.
        /// </summary>
        protected override IEnumerable<Tuple<XYZ, Reference>> GetLengthPointReferences()
        {
            foreach (FaceMeasureBase measure in FaceMeasures)
            {
                foreach (KeyValuePair<XYZ, Reference> kvp in measure.LengthPointReferences)
                {
                    yield return new Tuple<XYZ, Reference>(kvp.Key, kvp.Value);
                }
            }
        }

        protected override IEnumerable<Tuple<XYZ, Reference>> GetHeightPointReferences()
        {
            foreach (FaceMeasureBase measure in FaceMeasures)
            {
                foreach (KeyValuePair<XYZ, Reference> kvp in measure.HeightPointReferences)
                {
                    yield return new Tuple<XYZ, Reference>(kvp.Key, kvp.Value);
                }
            }
        }

        protected override IEnumerable<Tuple<XYZ, Reference>> GetAllReferences()
        {
            foreach (FaceMeasureBase measure in FaceMeasures)
            {
                foreach (KeyValuePair<XYZ, Reference> kvp in measure.AllReferences)
                {
                    yield return new Tuple<XYZ, Reference>(kvp.Key, kvp.Value);
                }
            }
        }

        /// <summary>
        /// Counts occurrences: increments the existing entry, or starts a new value at 1.
        /// </summary>
        private void UpdateTotalCountsDictionary<T>(Dictionary<T, int> totals, T value)
        {
            if (totals.ContainsKey(value))
            {
                totals[value]++;
            }
            else
            {
                totals.Add(value, 1);
            }
        }

        /// <summary>
        /// Builds one measurement along RightDirection from each face's Left and Right points. The
        /// references are looked up in this system's _lengthPointReferences through each child's
        /// GetReference, not in the child's own map.
        /// </summary>
        protected Measurement GetLengthMeasurement(IEnumerable<FaceMeasureBase> faceMeasures)
        {
            Measurement lengthProjection = new Measurement(RightDirection, -ViewDirection);

            foreach (FaceMeasureBase measure in faceMeasures)
            {
                lengthProjection.Add(measure.Left,
                    measure.GetReference(_lengthPointReferences, measure.Left));
                lengthProjection.Add(measure.Right,
                    measure.GetReference(_lengthPointReferences, measure.Right));
            }

            return lengthProjection;
        }
    }
}
