/*
 * Pairs a host opening with a numeric offset in one record.
 */
using BelveTra.GeometryAnalyzer.DataClasses;

namespace BelveTra.SplitExtentions.Models
{
    public class HostOpeningWithOffset
    {
        public double Offset { get; set; }

        public HostOpening Opening { get; set; }
    }
}
