/*
 * Holds the user's wall-join settings: where walls are shortened, and the gap distance in Revit
 * internal feet. The settings are stored as an XML file in application data. GetConfiguration
 * loads that file or falls back to defaults. ShowConfigurationForm shows the saved values in a
 * dialog, converting the gap to the document's length units. On OK it converts the entry back to
 * feet and overwrites the file with a new object.
 */
namespace BelveTra.Revit.Extentions.BID.WallJoins.Configuration
{
    using System;
    using System.Data;
    using System.Text;
    using System.Windows.Forms;
    using Autodesk.Revit.UI;
    using BelveTra.Revit.Extentions.BID.WallJoins.Enums;
    using global::BelveTra.Revit.Extentions.Common.Controls;
    using global::BelveTra.Utilities;
    using global::BelveTra.Revit.UnitUtilities;
    using Ac.Mui;

    public class WallJoinsConfiguration
    {
        /// <summary>
        /// Both loading and saving use this file name, so changing it leaves earlier saved settings
        /// unread.
        /// </summary>
        private const string XmlFileName = "WallJoinsConfiguration.xml";

        public WallShorteningType ShorteringType { get; set; }
        /// <summary>
        /// Kept in internal feet; the form converts to and from the document's display length units
        /// on load and save.
        /// </summary>
        public double GapDistanceInFeet { get; set; }

        /// <summary>
        /// These defaults are what GetConfiguration returns when nothing deserializes.
        /// </summary>
        public WallJoinsConfiguration()
        {
            this.ShorteringType = WallShorteningType.AtBothEnds;
            this.GapDistanceInFeet = 0;
        }

        /// <summary>
        /// Never returns null: a missing or unreadable file yields a fresh object with AtBothEnds
        /// and a zero gap.
        /// </summary>
        public static WallJoinsConfiguration GetConfiguration()
        {
            var config = BelveTra.Utilities.AppDomainUtils.ApplicationData.DeserializeXml(
                typeof(WallJoinsConfiguration),
                WallJoinsConfiguration.XmlFileName,
                true) as WallJoinsConfiguration;
            if (config == null)
            {
                config = new WallJoinsConfiguration();
            }

            return config;
        }

        public static void ShowConfigurationForm(UIApplication uiApp, string formCaption = "")
        {
            if (string.IsNullOrWhiteSpace(formCaption))
            {
                formCaption = Localization.GetString("menuItemWallJoinsConfiguration");
            }

            var form = new FormGetValueComboBoxEPPx3(formCaption, typeof(double));

            // The combo's value column holds WallShorteningType values, which is what lets
            // SelectedValue be cast straight back to the enum after OK.
            form.comboBoxValues.DataSource = GetShorteningTypesDt().DefaultView;
            form.comboBoxValues.DisplayMember = "Name";
            form.comboBoxValues.ValueMember = "ShorteningType";
            form.Width = 300;
            form.FormBorderStyle = FormBorderStyle.FixedSingle;
            form.labelValue.Text = Localization.GetString("globalCaptionGapDistance") + ":";
            form.labelValueSelectComboBox.Text = "";

            WallJoinsConfiguration wallJoinConfigSaved = BelveTra.Utilities.AppDomainUtils.ApplicationData.DeserializeXml(
                typeof(WallJoinsConfiguration),
                WallJoinsConfiguration.XmlFileName,
                true) as WallJoinsConfiguration;

            if (wallJoinConfigSaved != null)
            {
                // Converts the stored feet to document units and rounds to three decimals; if the
                // document unit is millimetres, a stored 0.0328084 ft becomes 10.000 and shows as
                // "10".
                form.tbValue.Text = Math.Round(wallJoinConfigSaved.GapDistanceInFeet.Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document), 3).ToString();
                form.comboBoxValues.SelectedValue = wallJoinConfigSaved.ShorteringType;
            }
            else
            {
                form.tbValue.Text = "0";
                form.comboBoxValues.SelectedValue = WallShorteningType.AtBothEnds;
            }


            // Cancelling leaves the saved file untouched.
            if (form.ShowDialog() == DialogResult.OK)
            {
                WallShorteningType newWallShorteringTYpe = (WallShorteningType)form.comboBoxValues.SelectedValue;
                double value = 0;
                // If parsing fails, TryParse sets value to 0, so unparsable text is saved as a
                // zero gap; parsing follows the current culture.
                double.TryParse(form.ReturnValue, out value);

                // A new object is built and serialized in full, replacing every setting in the
                // file rather than merging.
                var newWallJoinConfig = new WallJoinsConfiguration();
                newWallJoinConfig.ShorteringType = newWallShorteringTYpe;
                newWallJoinConfig.GapDistanceInFeet = value.Document_Length_DUT_ToApi(uiApp.ActiveUIDocument.Document);

                BelveTra.Utilities.AppDomainUtils.ApplicationData.SerializeXml(
                    newWallJoinConfig,
                    WallJoinsConfiguration.XmlFileName);
            }
        }

        /// <summary>
        /// Builds the combo's rows. Only the three start, end and both-ends members of
        /// WallShorteningType are offered, each paired with a localized caption.
        /// </summary>
        private static DataTable GetShorteningTypesDt()
        {
            var result = new DataTable();

            result.Columns.Add("ShorteningType", typeof(WallShorteningType));
            result.Columns.Add("Name", typeof(string));

            result.Rows.Add(WallShorteningType.AtStartPoint, Localization.GetString("globalCaptionStartPoint"));
            result.Rows.Add(WallShorteningType.AtEndPoint, Localization.GetString("globalCaptionEndPoint"));
            result.Rows.Add(WallShorteningType.AtBothEnds, Localization.GetString("globalCaptionBothEnds"));

            return result;
        }
    }
}
