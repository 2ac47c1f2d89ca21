using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging
{
    /// <summary>
    /// Puts the rows of a nogging array on the grid of its spacing that starts at the project
    /// base point, so arrays of neighbouring frames line up.
    /// </summary>
    public class AllignNoggingsByBasePoint
    {
        private readonly FramingHost _frameHost;

        public AllignNoggingsByBasePoint(FramingHost frameHost)
        {
            _frameHost = frameHost;
        }

        /// <summary>
        /// The offset from the array's start to its first row, which lies offset past a grid line
        /// counted from the base point along the array direction. Example: start 1.3 past the base
        /// point, spacing 1 and offset 0.2 give 0.9 (the row at 2.2).
        /// </summary>
        public double RecalculateOffset(double offset, XYZ startPoint, XYZ arrayDirection, double spacing)
        {
            if (spacing <= 1e-9 || startPoint == null || arrayDirection == null)
            {
                return offset;
            }
            var basePoint = new FilteredElementCollector(_frameHost.Document).OfClass(typeof(BasePoint)).Cast<BasePoint>()
                .FirstOrDefault(x => !x.IsShared)?.Position ?? XYZ.Zero;
            double fromBase = (startPoint - basePoint).DotProduct(arrayDirection.Normalize());
            double result = (offset - fromBase) % spacing;
            return result < 0 ? result + spacing : result;
        }
    }
}
