using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils
{
    /// <summary>
    /// A struct, so copies are independent and changing one copy leaves the others untouched.
    /// </summary>
    public struct ShiftDimensionLineItem
    {
        /// <summary>
        /// Vector to which dimension direction values 
        /// for the given dimension line, DimensionLine, should be parallelized
        /// </summary>
        public XYZ _dimVec;
        /// <summary>
        /// Plane in which dimension line lies
        /// </summary>
        public Plane _dimPlane;
        /// <summary>
        /// Element to dimension line direction vecor
        /// </summary>
        public XYZ _elementToDimVec;
        /// <summary>
        /// Vector, in which moving dimension line will shift
        /// dimendion line 
        /// </summary>
        public XYZ _shiftVec;
        /// <summary>
        /// Distance, on which dimension lines´s element has to be moved
        /// </summary>
        public double _distanceToShift;
        /// <summary>
        /// Distanced calculated as distance beetween planes
        /// </summary>
        public double _realOffset;
        /// <summary>
        /// Offset required for the dimension line, kept beside _realOffset.
        /// </summary>
        public double _neededOffset;
    }
}
