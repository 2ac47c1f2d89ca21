/*
 * Describes one insert cut into a host for splitting: a Guid string, its location curve, its
 * category, the split distance, flags for its two sides and width, and a splitting type. The
 * constructor fills everything except LocationCurveOnHostLC, which starts null.
 */
using BelveTra.GeometryAnalyzer.DataClasses;
using BelveTra.SplitExtentions.Enums;
using Autodesk.Revit.DB;
using BelveTra.Geometry.Extensions;

namespace BelveTra.SplitExtentions.Models
{
    public class HostInsert
    {
        #region Public properties region

        public string Guid { get; set; }
        public Curve LocationLine { get; set; }
        public Curve LocationCurveOnHostLC { get; set; }
        /// <summary>
        /// Recomputed on every read by calling LenthenCurve on LocationLine with SplitDistance as
        /// both arguments; it is null while LocationLine is null.
        /// </summary>
        public Curve LocationLineWithSplitDistance
        {
            get
            {
                return LocationLine?.LenthenCurve(SplitDistance, SplitDistance);
            }
        }
        public InsertCategory Category { get; set; }
        public double SplitDistance { get; set; }
        public bool IsLeftSideOriginal { get; set; }
        public bool IsRightSideOriginal { get; set; }
        public bool IsProperWidth { get; set; }
        public InsertSplittingType SplittingType { get; set; }
		#endregion

		#region Constructors region

		/// <summary>
		/// Both sides default to original, the width to proper and the splitting type to
		/// DoNotSplit.
		/// </summary>
		public HostInsert(string insertGuid, Curve locationLine, InsertCategory category, double splitDistance, bool isLeftSideOriginal = true, bool isRightSideOriginal = true, bool isProperWidth = true, InsertSplittingType splittingType = InsertSplittingType.DoNotSplit)
        {
            Guid = insertGuid;
            LocationLine = locationLine;
            SplitDistance = splitDistance;
            Category = category;
            IsLeftSideOriginal = isLeftSideOriginal;
            IsRightSideOriginal = isRightSideOriginal;
            IsProperWidth = isProperWidth;
            SplittingType = splittingType;
        }

		#endregion
	}
}
