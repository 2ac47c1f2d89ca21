using System.Collections.Generic;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost
{
    /// <summary>
    /// Settings of the pre-frame validation report. The report view model reads and writes the
    /// three wall parameter filters in HostSettings.Filter.Filters[0..2]; the host validation
    /// (Frames.FrameHost.FrameHostValidationRunner) reads the limits.
    /// </summary>
    public class PreFrameValidationSettings
    {
        public PreFrameValidationHostSettings HostSettings { get; set; } = new PreFrameValidationHostSettings();

        /// <summary>
        /// The host validators' limits (feet). No file states their values, so they are unset and
        /// a check whose limit is unset is not run.
        /// </summary>
        public double? MaxProfileHeight { get; set; }
        public double? MinimalGapBetweenOpenings { get; set; }
        public double? MinimalHeaderHeight { get; set; }
        public double? MinimalOpeningGapAtInnerCorner { get; set; }
    }

    /// <summary>
    /// Which hosts the report lists. Filter always holds at least three entries, one per filter
    /// row of the report window.
    /// </summary>
    public class PreFrameValidationHostSettings
    {
        private FilteringRules _filter;

        public FilteringRules Filter
        {
            get
            {
                if (_filter == null)
                {
                    _filter = new FilteringRules();
                }
                EnsureThreeFilters(_filter);
                return _filter;
            }
            set { _filter = value; }
        }

        private static void EnsureThreeFilters(FilteringRules rules)
        {
            if (rules.Filters == null)
            {
                rules.Filters = new List<PersistedFilterWithBooleanOperation>();
            }
            while (rules.Filters.Count < 3)
            {
                rules.Filters.Add(new PersistedFilterWithBooleanOperation());
            }
        }
    }
}
