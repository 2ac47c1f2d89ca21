/*
 * Compares doubles after rounding both to a fixed number of decimals, 4 by default, and hashes the
 * rounded value so that equal values share a hash.
 */
using System;
using System.Collections.Generic;

namespace BelveTra.Utilities.Comparers
{
    public class DoubleEqualityComparer : IEqualityComparer<double>
    {
        public DoubleEqualityComparer() : this(4)
        {
        }

        public DoubleEqualityComparer(int decimals)
        {
            Decimals = decimals;
        }

        public int Decimals { get; private set; }
        public bool Equals(double x, double y)
        {
            // Values close together can still differ: 0.00004 and 0.00006 are 0.00002 apart but
            // round to 0 and 0.0001, so they are unequal.
            return Math.Round(x, Decimals).Equals(Math.Round(y, Decimals));
        }

        public int GetHashCode(double obj)
        {
            return Math.Round(obj, Decimals).GetHashCode();
        }
    }
}
