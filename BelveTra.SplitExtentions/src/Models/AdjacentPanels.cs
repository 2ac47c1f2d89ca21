/*
 * Holds two flags telling whether a neighbouring panel exists on the left and on the right; the
 * parameterless constructor leaves both false.
 */
namespace BelveTra.SplitExtentions.Models
{
    public class AdjacentPanels
    {
        #region Constructors region
        public AdjacentPanels(bool leftExists, bool rightExists)
        {
            LeftExists = leftExists;
            RightExists = rightExists;
        }
        public AdjacentPanels() { }

        #endregion

        #region Public properties region

        public bool LeftExists { get; set; }
        public bool RightExists { get; set; }

		#endregion
	}
}
