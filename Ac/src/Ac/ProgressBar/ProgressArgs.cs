/*
 * Carries options for Progress.Show(ProgressArgs), which reads Title, Reset, SetCount, Count and
 * ShowCancel to decide how the window is shown.
 */
using Ac.ProgressBar.Resources.Ac.ProgressBar;

namespace Ac.ProgressBar
{
    public class ProgressArgs
    {
        public string Title { get; set; }
        public bool Reset { get; set; }
        public bool ShowCancel { get; set; }

        public bool SetCount { get; set; }
        /// <summary>
        /// Becomes the bar's maximum, but only when SetCount is true.
        /// </summary>
        public int Count { get; set; }

        public bool HideOnTaskEnd { get; set; }
        public bool HideOnErrorEventHandler { get; set; }
        
        public bool ReshowAfterErrorEventHandler { get; set; }
    }
}
