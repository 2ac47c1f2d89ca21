/*
 * Pairs a nullable SpacingType with a text description; Value may be null.
 */
using BelveTra.SplitExtentions.Enums;

namespace BelveTra.SplitExtentions.Models
{
    public class SpacingTypeOption
    {
        #region Public properties region

        public SpacingType? Value { get; set; }
        public string Description { get; set; }

		#endregion
	}
}
