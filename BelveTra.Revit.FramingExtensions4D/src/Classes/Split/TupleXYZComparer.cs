/*
 * Orders point-and-split pairs only by their points along a direction, ignoring the split info.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Geometry.Comparers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split
{
    public class TupleXYZComparer : IComparer<Tuple<XYZ, SegmentSplitInfo>>
    {
        private XYZ_ByDirectionComparer _xyzComparer;

        public TupleXYZComparer(XYZ direction, Document doc)
        {
            _xyzComparer = new XYZ_ByDirectionComparer(direction);
        }

        /// <summary>
        /// Any exception, such as from a null pair, makes the two compare equal.
        /// </summary>
        public int Compare(Tuple<XYZ, SegmentSplitInfo> x, Tuple<XYZ, SegmentSplitInfo> y)
        {
            try
            {
                return _xyzComparer.Compare(x.Item1, y.Item1);
            }
            catch
            { }

            return 0;
        }
    }
}
