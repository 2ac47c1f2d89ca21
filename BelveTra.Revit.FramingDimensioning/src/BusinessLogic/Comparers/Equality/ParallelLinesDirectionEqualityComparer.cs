/*
 * Groups Revit lines by direction: two lines count as equal when the vector comparer judges their
 * Direction vectors equal, and hashing uses that same vector.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality
{
    public class ParallelLinesDirectionEqualityComparer : IEqualityComparer<Line>
    {
        private IEqualityComparer<XYZ> _parallelVectorEqualityComparer;
        
        public ParallelLinesDirectionEqualityComparer()
        {
            Initialize();
        }

        public void Initialize()
        {
            _parallelVectorEqualityComparer = new ParallelVectorEqualityComparer();
        }
        
        /// <summary>
        /// A null line throws here, since Direction is read without a check.
        /// </summary>
        public bool Equals(Line line1, Line line2)
            => _parallelVectorEqualityComparer.Equals(line1.Direction, line2.Direction);

        public int GetHashCode(Line line)
            => _parallelVectorEqualityComparer.GetHashCode(line.Direction);
    }
}
