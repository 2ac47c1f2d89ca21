using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Ac.Mui;
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Utilities;

namespace BelveTra.CommonControls.UI.ReportViews
{
    /// <summary>
    /// View model for a report displaying processed elements with warnings.
    /// </summary>
    public class ProcessedElementsWithWarningsReportViewModel : ViewModelBaseWithUIValidation
    {
        #region Private fields
        /// <summary>
        /// Visible by default so the general result row shows unless a caller hides it.
        /// </summary>
        private System.Windows.Visibility _reportGeneralResultVisibility = System.Windows.Visibility.Visible;
        private string _reportGeneralResultTitle;
        private string _totalCountLabel;
        private string _withoutWarningsLabel;
        private string _withWarningsLabel;
        private int _totalCount;
        private int _okCount;
        private int _warningCount;
        private List<SimpleReportItemViewModel> _items;
        /// <summary>
        /// Non-blank constructor arguments replace this default; a blank one keeps it.
        /// </summary>
        private string _itemDescriptionColumnName = Localization.GetString("labelName", "Name");
        /// <summary>
        /// The colon is appended here, so a value assigned later through the property must include
        /// its own punctuation.
        /// </summary>
        private string _labelReviewWarnings = Localization.GetString("labelReviewWarnings") + ":";
        /// <summary>
        /// The trailing space separates this label from the text that follows it; a replacement
        /// value must supply its own spacing.
        /// </summary>
        private string _labelwarnings = Localization.GetString("labelwarnings") + " ";
        #endregion

        #region Public properties
        /// <summary>
        /// Title in general report area: "Process finished. Result:".
        /// </summary>
        public string ReportGeneralResultTitle
        {
            get { return _reportGeneralResultTitle; }
            set
            {
                SetProperty(ref _reportGeneralResultTitle, value);
            }
        }

        /// <summary>
        /// Visibility of the general report (1-st row of the report).
        /// </summary>
        public System.Windows.Visibility ReportGeneralResultVisibility
        {
            get { return _reportGeneralResultVisibility; }
            set
            {
                SetProperty(ref _reportGeneralResultVisibility, value);
            }
        }

        /// <summary>
        /// Label of total count field. Used by UI. Default value is from resources.
        /// </summary>
        public string TotalCountLabel
        {
            get
            {
                // Lazy default: a null, empty or whitespace value falls back to the localized text
                // on every read. So setting a blank label never shows blank, and the fallback is
                // stored without raising a change notification.
                if (string.IsNullOrWhiteSpace(_totalCountLabel))
                {
                    _totalCountLabel = Localization.GetString("labelTotalCount", "Total Count");
                }
                return _totalCountLabel;
            }
            set
            {
                SetProperty(ref _totalCountLabel, value);
            }
        }

        /// <summary>
        /// Label for the count of OK items. Used by UI. Default value is from resources.
        /// </summary>
        public string WithoutWarningsLabel
        {
            get
            {
                // Same lazy fallback as TotalCountLabel: blank values are replaced by the
                // localized default on read.
                if (string.IsNullOrWhiteSpace(_withoutWarningsLabel))
                {
                    _withoutWarningsLabel = Localization.GetString("labelWithoutWarnings", "Without warnings");
                }
                return _withoutWarningsLabel;
            }
            set
            {
                SetProperty(ref _withoutWarningsLabel, value);
            }
        }

        /// <summary>
        /// Label for count of items with warnings. Used by UI. Default value is from resources.
        /// </summary>
        public string WithWarningsLabel
        {
            get
            {
                // Same lazy fallback as TotalCountLabel: blank values are replaced by the
                // localized default on read.
                if (string.IsNullOrWhiteSpace(_withWarningsLabel))
                {
                    _withWarningsLabel = Localization.GetString("labelWithWarnings", "With warnings");
                }
                return _withWarningsLabel;
            }
            set
            {
                SetProperty(ref _withWarningsLabel, value);
            }
        }

        /// <summary>
        /// Total count of items that were processed.
        /// </summary>
        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                SetProperty(ref _totalCount, value);
            }
        }

        /// <summary>
        /// Count of OK items (without warnings).
        /// </summary>
        public int OkCount
        {
            get { return _okCount; }
            set
            {
                SetProperty(ref _okCount, value);
            }
        }

        /// <summary>
        /// Count of items with warnings.
        /// </summary>
        public int WarningCount
        {
            // Nothing ties the three counts together; TotalCount is not checked against OkCount +
            // WarningCount, e.g. 10 total with 7 OK and 2 warnings is accepted as given.
            get { return _warningCount; }
            set
            {
                SetProperty(ref _warningCount, value);
            }
        }

        /// <summary>
        /// Column name where processed item types are stored. E.g.: "Equipment", "Category", "Type".
        /// </summary>
        public string ItemDescriptionColumnName
        {
            get { return _itemDescriptionColumnName; }
            set
            {
                SetProperty(ref _itemDescriptionColumnName, value);
            }
        }

        /// <summary>
        /// Textblock value that label who should review warnings. E.g.: "Review warnings by owner:".
        /// </summary>
        public string LabelReviewWarnings
        {
            get { return _labelReviewWarnings; }
            set
            {
                SetProperty(ref _labelReviewWarnings, value);
            }
        }

        /// <summary>
        /// Label of warnings. Used by UI. Default value is from resources.
        /// </summary>
        public string Labelwarnings
        {
            get { return _labelwarnings; }
            set
            {
                SetProperty(ref _labelwarnings, value);
            }
        }

        /// <summary>
        /// List of all processed items for report. E.g. Equipment, generated Items, or categories...
        /// </summary>
        public List<SimpleReportItemViewModel> Items
        {
            get { return _items; }
            set
            {
                SetProperty(ref _items, value);
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Create instance of a report view model.
        /// </summary>
        /// <param name="reportGeneralResultTitle">Title in general report area: "Process finished. Result:".</param>
        /// <param name="totalCountLabel">Label of total count field. Used by UI. Default value is from resources.</param>
        /// <param name="withoutWarningsLabel">Label for the count of OK items. Used by UI. Default value is from resources.</param>
        /// <param name="withWarningsLabel">Label for count of items with warnings. Used by UI. Default value is from resources.</param>
        /// <param name="totalCount">Total count of items that were processed.</param>
        /// <param name="okCount">Count of OK items (without warnings).</param>
        /// <param name="warningCount">Count of items with warnings.</param>
        /// <param name="itemDescriptionColumnName">Column name where processed item types are stored.
        /// E.g.: "Equipment", "Category", "Type".</param>
        /// <param name="items">List of all processed items for report.
        /// E.g. Equipment, generated Items, or categories...</param>
        public ProcessedElementsWithWarningsReportViewModel(
            string reportGeneralResultTitle,
            string totalCountLabel,
            string withoutWarningsLabel,
            string withWarningsLabel,
            int totalCount,
            int okCount,
            int warningCount,
            string itemDescriptionColumnName,
            List<SimpleReportItemViewModel> items)
        {
            // Assigned unconditionally, so a null title stays null, unlike the labels below which
            // keep their defaults when blank.
            ReportGeneralResultTitle = reportGeneralResultTitle;
            // Blank label arguments are skipped so the getter's localized default applies instead
            // of an empty label.
            if (!string.IsNullOrWhiteSpace(totalCountLabel))
            {
                TotalCountLabel = totalCountLabel;
            }
            if (!string.IsNullOrWhiteSpace(withoutWarningsLabel))
            {
                WithoutWarningsLabel = withoutWarningsLabel;
            }
            if (!string.IsNullOrWhiteSpace(withWarningsLabel))
            {
                WithWarningsLabel = withWarningsLabel;
            }
            // Counts are stored as given with no range or consistency check; negative values pass
            // through.
            TotalCount = totalCount;
            OkCount = okCount;
            WarningCount = warningCount;
            if (!string.IsNullOrWhiteSpace(itemDescriptionColumnName))
            {
                ItemDescriptionColumnName = itemDescriptionColumnName;
            }
            // The list reference is stored, not copied, so later changes to the caller's list show
            // here without a change notification; null is accepted.
            Items = items;
        }
        #endregion
    }
}
