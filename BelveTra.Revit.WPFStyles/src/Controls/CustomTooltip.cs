using System.Threading.Tasks;
using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.Revit.WPFStyles.Controls
{
    /// <summary>
    /// Tooltip of a menu action: a short text shown at once and an optional long text. When the
    /// tooltip opens, the caller collapses the long part and DelayedOnPropertyChanged shows it
    /// again after a pause.
    /// </summary>
    public class CustomTooltip : BindableBase
    {
        private const int LongTooltipDelayMilliseconds = 1500;

        private string _longTooltipVisibility = "Visible";

        public CustomTooltip(string shortTooltip, string longTooltip)
        {
            ShortTooltip = shortTooltip;
            LongTooltip = longTooltip;
        }

        public string ShortTooltip { get; set; }

        public string LongTooltip { get; set; }

        /// <summary>
        /// A Visibility name ("Visible", "Collapsed") for XAML binding.
        /// </summary>
        public string LongTooltipVisibility
        {
            get => _longTooltipVisibility;
            set => SetProperty(ref _longTooltipVisibility, value);
        }

        public bool HasLongTooltip()
        {
            return !string.IsNullOrEmpty(LongTooltip);
        }

        public void DelayedOnPropertyChanged()
        {
            Task.Delay(LongTooltipDelayMilliseconds).ContinueWith(_ => LongTooltipVisibility = "Visible");
        }
    }
}
