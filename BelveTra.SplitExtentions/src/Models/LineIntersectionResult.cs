/*
 * Groups five curves: a left and a right reminder for each of two lines, plus one
 * IntersectionLine. The class is internal to its assembly.
 */
using Autodesk.Revit.DB;
namespace BelveTra.SplitExtentions.Models
{
    internal class LineIntersectionResult
    {
        #region Public properties region

        public Curve Line1LeftReminder { get; set; }
        public Curve Line1RightReminder { get; set; }
        public Curve Line2LeftReminder { get; set; }
        public Curve Line2RightReminder { get; set; }
        public Curve IntersectionLine { get; set; }

		#endregion
	}
}
