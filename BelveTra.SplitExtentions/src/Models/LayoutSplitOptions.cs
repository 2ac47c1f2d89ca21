/*
 * Carries two yes/no layout switches, AllowCenterForFreeBoth and AllowDglrBiggerThenStudSpacing.
 * The parameterless constructor leaves both false, and the other sets them in parameter order.
 */
namespace BelveTra.SplitExtentions.Models
{
    public class LayoutSplitOptions
    {
        #region Public properties region

        public bool AllowCenterForFreeBoth { get; set; }
        public bool AllowDglrBiggerThenStudSpacing { get; set; }

		#endregion

		#region Constructors region

		public LayoutSplitOptions()
        {
        }

        public LayoutSplitOptions(bool allowCenterForFreeBoth, bool allowDglrBiggerThenStudSpacing)
        {
            this.AllowCenterForFreeBoth = allowCenterForFreeBoth;
            this.AllowDglrBiggerThenStudSpacing = allowDglrBiggerThenStudSpacing;
        }
        #endregion
    }
}
