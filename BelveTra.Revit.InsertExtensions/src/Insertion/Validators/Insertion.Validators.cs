/*
 * Filters candidate insertions: each validator takes a sequence of InsertInfo and returns the ones
 * it accepts. CompositeAndValidator chains validators in order, EmptyValidator passes everything
 * through, and FaceDirectionValidator keeps candidates whose face normal is parallel to their
 * searching line. OnSideValidator keeps the candidates closest to the host side that the searching
 * direction points to, and also exposes that side point and the move from the host centre to it.
 */
using System;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Geometry;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.DTOs;
using BelveTra.Revit.InsertExtensions.Common.ExtensionMethods;
using System.Collections;
using BelveTra.Revit.InsertExtensions.Intersections;
using BelveTra.Revit.InsertExtensions.Common.EqualityComparers;
using BelveTra.Utilities.Comparers;

namespace BelveTra.Revit.InsertExtensions.Insertion.Validators
{
    public class CompositeAndValidator : IInsertionValidator
    {
        /// <summary>
        /// Kept as given, so a lazy sequence passed in is enumerated again on each
        /// GetValidInsertions call.
        /// </summary>
        private IEnumerable<IInsertionValidator> _validators;
        public CompositeAndValidator(params IInsertionValidator[] validators)
              : this((IEnumerable<IInsertionValidator>)validators)
        {
        }

        public CompositeAndValidator(IEnumerable<IInsertionValidator> validators)
        {
            _validators = validators;
        }


        /// <summary>
        /// Every validator receives the previous validator's output, so the filters are chained and
        /// only insertions accepted by all validators are returned. With an empty list, the input is returned
        /// unchanged.
        /// </summary>
        public IEnumerable<InsertInfo> GetValidInsertions(
            ElementHostBase host, 
            SDRule rule, 
            XYZ faceSearchingDirection, 
            IEnumerable<InsertInfo> insertInfos)
        {
            foreach (var validator in _validators)
            {
                insertInfos = validator.GetValidInsertions(host, rule, faceSearchingDirection, insertInfos);
            }
            return insertInfos;
        }
    }

    public partial class CompositeOrValidator : IInsertionValidator
    {
        private IEnumerable<IInsertionValidator> _validators;

        public CompositeOrValidator(params IInsertionValidator[] validators)
              : this((IEnumerable<IInsertionValidator>)validators)
        {
        }

        public CompositeOrValidator(IEnumerable<IInsertionValidator> validators)
        {
            _validators = validators;
        }
    }

    /// <summary>
    /// Passes every candidate through, so it can stand where a validator is required but no
    /// filtering is wanted.
    /// </summary>
    public class EmptyValidator : IInsertionValidator
    {
        public IEnumerable<InsertInfo> GetValidInsertions(ElementHostBase host, SDRule rule, XYZ faceSearchingDirection, IEnumerable<InsertInfo> insertInfos)
        {
            return insertInfos;
        }
    }

    public class FaceDirectionValidator : IInsertionValidator
    {

        public IEnumerable<InsertInfo> GetValidInsertions(ElementHostBase host, SDRule rule, XYZ faceSearchingDirection, IEnumerable<InsertInfo> insertInfos)
        {
            return insertInfos.Where(ii => IsValidInsertion(ii));
        }

        public bool IsValidInsertion(InsertInfo insertInfo)
        {
            // The face normal is compared with the searching line direction using a tolerance
            // argument of 0.0001.
            return insertInfo.InsertFace.GetNormal().IsParallel(insertInfo.FaceSearchingLine.Direction, 0.0001);
        }
    }

    public class OnSideValidator : IInsertionValidator
    {
        IEqualityComparer<double> numEqualityComparer;
        IEqualityComparer<XYZ> _pointEqualityComparer;
        public OnSideValidator()
        {
            // Distances are matched through DoubleEqualityComparer and directions through
            // PointEqualityComparer rather than with ==.
            numEqualityComparer = new DoubleEqualityComparer();
            _pointEqualityComparer = new PointEqualityComparer();
        }

        /// <summary>
        /// Keeps only the insertions nearest to the host side plane facing faceSearchingDirection.
        /// Ties within the comparer tolerance are all kept. An empty input gives an empty result.
        /// </summary>
        public IEnumerable<InsertInfo> GetValidInsertions(ElementHostBase host, SDRule rule, XYZ faceSearchingDirection, IEnumerable<InsertInfo> insertInfos)
        {
            // The plane takes the searching direction as its normal and passes through the host
            // side point for that direction.
            var plane = PlaneUtils.NewPlane(faceSearchingDirection, GetSidePoint(host, faceSearchingDirection));

            // The query is lazy, so distances are recomputed on each enumeration: once by Min and
            // again by the final filter. With distances 0.5, 0.2 and 0.2, the minimum is 0.2 and
            // both 0.2 candidates are returned.
            var iisWithDistances = insertInfos.Select(ii => new Tuple<InsertInfo,double>(ii, plane.DistanceTo(ii.InsertLocation)));

            // DefaultIfEmpty supplies 0 for an empty input, so Min does not throw.
            var minDistance = iisWithDistances.Select(ii => ii.Item2).DefaultIfEmpty().Min();

            return iisWithDistances
                .Where(ii => numEqualityComparer.Equals(ii.Item2, minDistance))
                .Select(ii => ii.Item1);
        }

        public XYZ GetMoveToHostSide(ElementHostBase host, XYZ direction)
        {
            // Vector from the host centre to the side point, giving the move from the centre to
            // that side.
            return GetSidePoint(host, direction) - host.Center;
        }

        public XYZ GetSidePoint(ElementHostBase host, XYZ direction)
        {
            var dimensionLine = host.GetDimensionLine(direction);

            // Takes the end the dimension line runs toward when its direction equals the requested
            // one, and its start otherwise. For a line from A to B along +X, +X gives B and -X
            // gives A; any other direction also gives A.
            int endPointIndex = _pointEqualityComparer.Equals(dimensionLine.Direction, direction) ? 1 : 0;
            return dimensionLine.GetEndPoint(endPointIndex);
        }
    }
}
