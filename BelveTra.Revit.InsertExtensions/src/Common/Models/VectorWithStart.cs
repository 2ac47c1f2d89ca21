/*
 * Holds a direction vector paired with its start point, both set once in the constructor and
 * read-only outside the class.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Common.Models
{
    public class VectorWithStart
    {
        #region properties
        public XYZ Direction { get; private set; }
        public XYZ Start { get; private set; }
        #endregion

        #region constructor
        public VectorWithStart(XYZ direction, XYZ start)
        {
            Direction = direction;
            Start = start;
        }
        #endregion
    }
}
