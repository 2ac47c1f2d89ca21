/*
 * Holds the left and right king, main trimmer and single trimmer managers of an opening in a join,
 * and collects the framing instances they own. On each side a main trimmer manager takes
 * precedence over a single trimmer manager. King studs are appended after trimmers. Each collector
 * swallows its own exceptions and returns whatever it gathered up to the failure.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Trimmer;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpening;
    using BelveTra.Revit.FramingExtensions4D.Frame;

    public class OpeningInJoinSideTrimmersKings
    {
        public CustomJoinKingStudManager LeftKingManager { get; set; }
        public CustomJoinKingStudManager RightKingManager { get; set; }

        public MainTrimmerStudManager LeftMainTrimmerStudsManager { get; set; }
        public MainTrimmerStudManager RightMainTrimmerStudsManager { get; set; }

        public SingleTrimmerStudManager LeftTrimmerManager { get; set; }
        public SingleTrimmerStudManager RightTrimmerManager { get; set; }

        /// <summary>
        /// Returns the left-side instances first, then the right-side ones, with each side ordered
        /// as trimmers followed by kings.
        /// </summary>
        public List<FamilyInstance> GetAll(Document doc)
        {
            var resultList = new List<FamilyInstance>();
            var left = new List<FamilyInstance>();
            var right = new List<FamilyInstance>();
            this.GetMostInsideTrimmerOrKingStuds(doc, out left, out right);
            resultList.AddRange(left);
            resultList.AddRange(right);
            return resultList;
        }

        /// <summary>
        /// The out lists are replaced by those from the trimmer call, and then king studs are
        /// appended to them. Both helpers catch their own exceptions, so a failure on one side or
        /// kind leaves the rest in place.
        /// </summary>
        internal void GetMostInsideTrimmerOrKingStuds(Document doc, out List<FamilyInstance> left, out List<FamilyInstance> right)
        {
            left = new List<FamilyInstance>();
            right = new List<FamilyInstance>();
            try
            {
                this.GetMostInsideTrimmerStuds(doc, out left, out right);
                var lk = new List<FamilyInstance>();
                var rk = new List<FamilyInstance>();
                this.GetMostInsideKingStuds(doc, out lk, out rk);
                left.AddRange(lk);
                right.AddRange(rk);
            }
            catch { }
        }

        /// <summary>
        /// On each side the single trimmer manager is read only when there is no main manager, so
        /// the two are never combined. The optional filter is forwarded to the managers unchanged.
        /// An exception part-way, for example after the left side, leaves the left list filled and
        /// the right list empty.
        /// </summary>
        internal void GetMostInsideTrimmerStuds(Document doc, out List<FamilyInstance> left, out List<FamilyInstance> right, System.Predicate<TrimmerStudManager> filter = null)
        {
            left = new List<FamilyInstance>();
            right = new List<FamilyInstance>();
            try
            {
                if (this.LeftMainTrimmerStudsManager != null)
                {
                    left.AddRange(this.LeftMainTrimmerStudsManager.GetAllBeams(doc, filter));
                }
                else if (this.LeftTrimmerManager != null)
                {
                    left.AddRange(this.LeftTrimmerManager.GetAllBeams(doc, filter));
                }

                if (this.RightMainTrimmerStudsManager != null)
                {
                    right.AddRange(this.RightMainTrimmerStudsManager.GetAllBeams(doc, filter));
                }
                else if (this.RightTrimmerManager != null)
                {
                    right.AddRange(this.RightTrimmerManager.GetAllBeams(doc, filter));
                }
            }
            catch { }
        }
        /// <summary>
        /// Unlike the trimmer lookup, this takes no filter. A null manager contributes nothing to
        /// its side.
        /// </summary>
        internal void GetMostInsideKingStuds(Document doc, out List<FamilyInstance> left, out List<FamilyInstance> right)
        {
            left = new List<FamilyInstance>();
            right = new List<FamilyInstance>();
            try
            {
                if (this.LeftKingManager != null)
                {
                    left.AddRange(this.LeftKingManager.GetAllBeams(doc));
                }
                if (this.RightKingManager != null)
                {
                    right.AddRange(this.RightKingManager.GetAllBeams(doc));
                }
            }
            catch { }
        }
    }
}
