/*
 * Lets Revit points serve as keys in hashed collections: Equals compares them within a tolerance,
 * and GetHashCode hashes each coordinate through a rounding double comparer and combines the three
 * results.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using System;
using BelveTra.Geometry;
using BelveTra.Utilities.Comparers;

namespace BelveTra.Revit.InsertExtensions.Common.EqualityComparers
{
    /// <summary>
    /// Equality uses a fixed tolerance of 0.0001 regardless of Decimals, while the hash uses
    /// rounding to Decimals places.
    /// </summary>
    public class PointEqualityComparer : IEqualityComparer<XYZ>
    {
        #region fields
        IEqualityComparer<double> _doubleEqualityComparer;

        private double _tolerance;
        #endregion

        /// <summary>
        /// Defaults to 4 decimal places for the hash rounding.
        /// </summary>
        public PointEqualityComparer() : this(4) { }

        public PointEqualityComparer(int decimals)
        {
            Decimals = decimals;
            _tolerance = Math.Pow(10, -decimals);
            _doubleEqualityComparer = new DoubleEqualityComparer(Decimals);
        }        

        public int Decimals { get; private set; }

        public bool Equals(XYZ x, XYZ y)
        {
            return x.IsTwoPointsEqualByDoubleComparison(y, 0.0001);
        }

        public int GetHashCode(XYZ obj)
        {
            // Each coordinate is rounded to Decimals places before hashing, so X values 1.00004
            // and 1.0 give the same contribution to the XOR.
            return _doubleEqualityComparer.GetHashCode(obj.X)
                ^ _doubleEqualityComparer.GetHashCode(obj.Y)
                ^ _doubleEqualityComparer.GetHashCode(obj.Z);
        }
    }
}
