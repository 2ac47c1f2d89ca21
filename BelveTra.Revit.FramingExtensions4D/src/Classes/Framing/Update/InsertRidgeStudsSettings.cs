/*
 * Holds the ridge stud settings: eight per-position stud counts, a flag for whether top plates
 * stay connected across a ridge, and two 180-degree rotation flags.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update
{
    public class InsertRidgeStudsSettings
    {
        public InsertRidgeStudsSettings() { }

        /// <param name="insertRidgeStuds">Stud at top of wall will be set at ridge in wall center. Depends on Block settings.</param>
        public InsertRidgeStudsSettings(bool insertRidgeStuds)
        {
            if (insertRidgeStuds)
            {
                // Passing true sets all eight counts to 1 and false sets them to 0, so callers can
                // switch every ridge stud position on or off in one step. The parameterless
                // constructor leaves all counts at their default of 0.
                BottomCrippleRidgeCount = BottomCornerCrippleRidgeCount = TopCornerCrippleRidgeCount = BottomCornerRidgeCount = TopCornerRidgeCount = TopCrippleRidgeCount = BottomRidgeCount = TopRidgeCount = 1;
            }
            else
            {
                BottomCrippleRidgeCount = BottomCornerCrippleRidgeCount = TopCornerCrippleRidgeCount = BottomCornerRidgeCount = TopCornerRidgeCount = TopCrippleRidgeCount = BottomRidgeCount = TopRidgeCount = 0;
            }
        }

        /// <summary>
        /// Defaults to true, so the top plates count as connected until a caller turns this off.
        /// </summary>
        public bool TopPlatesConnected { get; set; } = true;

        public int TopRidgeCount { get; set; }
        public int BottomRidgeCount { get; set; }
        public int TopCrippleRidgeCount { get; set; }
        public int BottomCrippleRidgeCount { get; set; }
        public int TopCornerRidgeCount { get; set; }
        public int BottomCornerRidgeCount { get; set; }
        public int TopCornerCrippleRidgeCount { get; set; }
        public int BottomCornerCrippleRidgeCount { get; set; }
        public bool Rotate180 { get; set; }
        public bool Rotate180Second { get; set; }
    }
}
