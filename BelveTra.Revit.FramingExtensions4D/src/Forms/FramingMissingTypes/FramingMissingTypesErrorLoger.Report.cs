/*
 * Keeps one framing missing-types report window and one opening-configuration report window in
 * static fields, and opens them over LogItems. GetForm and GetFormOpeningConfigurations close any
 * window already held, build a new one and hook its Closing and Closed events so the field is
 * cleared when it closes. They also hook the owner's Closed event so the report closes with its
 * owner. ShowReportFraming then fills a form from LogItems and shows it modally, or brings it
 * forward if it is already active.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using BelveTra.Common.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using Ac.Mui;
using Localization = Ac.Mui.Localization;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes.FixTypes;
using System.ComponentModel;
using Ac.Products;
using BelveTra.Common;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes
{
    // Piece of FramingMissingTypesErrorLoger split off (unchanged): the two report windows. The log
    // itself (LogItems, Log) builds without them.
    public static partial class FramingMissingTypesErrorLoger
    {
        /// <summary>
        /// The framing report window, or null once it has closed; form_Closing and WindowClosed
        /// clear it.
        /// </summary>
        private static FramingMissingTypesReport _singleton;

        /// <summary>
        /// The opening-configuration report window, or null once closed; form_ClosingOpenings and
        /// WindowClosedOpenings clear it.
        /// </summary>
        private static FramingMissingTypesReport _singletonOpeningConfigurations;

        /// <summary>
        /// The form is usually the one GetForm returns; refresh is stored on it as its Refresh
        /// callback.
        /// </summary>
        public static void ShowReportFraming(Window owner, string configurationName, Action refresh, FramingMissingTypesReport form)
        {
            PrepareForReport();

            form.InitData(configurationName, LogItems);
            form.Refresh = refresh;

            // An active form only gets focus again; the steps below run only when the form is not
            // yet active.
            if (form.IsActive)
            {
                form.Activate();
            }
            else
            {
                // The window's placement is bound to the settings file before ShowDialog, so it
                // can take effect when the window opens.
                ConfigurabelWindowSettingsAutomatic.BindWindowSettingsToFile(form, "ReportWindowSettings.xml");

                LogItems = LogItems.OrderBy(x => x.Message).ToList();

                // Removing the handler before adding it keeps OwnerClosed attached once, however
                // often a report is shown for the same owner.
                if (owner != null)
                {
                    owner.Closed -= OwnerClosed;
                    owner.Closed += OwnerClosed;
                }
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Returns a fresh window on each call, so the report never shows a log from an earlier
        /// call.
        /// </summary>
        public static FramingMissingTypesReport GetForm(string configurationName, Window owner, bool isDetails = false)
        {
            string referenceHeader = Localization.GetString("captionFramingConfigurationMissingTypesReport", "Framing Configuration Missing Types Report");

            if (_singleton == null)
            {
                _singleton = new FramingMissingTypesReport(LogItems, configurationName, "LocationOnForm", isDetails, null, null);
                _singleton.Title = referenceHeader;
            }
            else
            {
                // Closing the old window raises its Closing event, and form_Closing sets
                // _singleton to null before it is replaced on the next line.
                _singleton.Close();
                _singleton = new FramingMissingTypesReport(LogItems, configurationName, "LocationOnForm", isDetails, null, null);
                _singleton.Title = referenceHeader;
            }

            if (_singleton != null)
            {
                // These handlers null the field when the user closes the window, so CloseForm and
                // OwnerClosed find nothing to close afterwards.
                _singleton.Closing -= form_Closing;
                _singleton.Closing += form_Closing;
                _singleton.Closed += WindowClosed;
                _singleton.Closed += WindowClosed;
                if (owner != null)
                {
                    owner.Closed -= OwnerClosed;
                    owner.Closed += OwnerClosed;
                }
            }

            return _singleton;
        }

        public static void CloseForm()
        {
            _singleton?.Close();
        }

        public static void CloseFormOpeningConfigurations()
        {
            _singletonOpeningConfigurations?.Close();
        }

        public static FramingMissingTypesReport GetFormOpeningConfigurations(string configurationName, Window owner)
        {
            string referenceHeader = Localization.GetString("captionFramingConfigurationMissingTypesReport", "Framing Configuration Missing Types Report");

            if (_singletonOpeningConfigurations == null)
            {
                // Unlike the framing report, this window gets the owner's OpeningConfData and
                // StudBlock. Both are null when the owner is not a MainWindow.
                _singletonOpeningConfigurations = new FramingMissingTypesReport(LogItems, configurationName, "LocationOnForm", false, (owner as MainWindow)?.OpeningConfData, (owner as MainWindow)?.StudBlock);
                _singletonOpeningConfigurations.Title = referenceHeader;
            }
            else
            {
                _singletonOpeningConfigurations.Close();
                _singletonOpeningConfigurations = new FramingMissingTypesReport(LogItems, configurationName, "LocationOnForm", false, (owner as MainWindow)?.OpeningConfData, (owner as MainWindow)?.StudBlock);
                _singletonOpeningConfigurations.Title = referenceHeader;
            }

            if (_singletonOpeningConfigurations != null)
            {
                // The header label is set to this fixed text, so this window is told apart from
                // the framing report, which keeps its own label text.
                _singletonOpeningConfigurations.labelFramingConfiguration.Text = "Opening Configuration" + " - ";
                _singletonOpeningConfigurations.Closing -= form_ClosingOpenings;
                _singletonOpeningConfigurations.Closing += form_ClosingOpenings;
                _singletonOpeningConfigurations.Closed += WindowClosedOpenings;
                _singletonOpeningConfigurations.Closed += WindowClosedOpenings;
                if (owner != null)
                {
                    owner.Closed -= OwnerClosedOpenings;
                    owner.Closed += OwnerClosedOpenings;
                }
            }

            return _singletonOpeningConfigurations;
        }
        /// <summary>
        /// Clears the field while the window closes, so the next GetForm call takes the branch that
        /// builds a new window.
        /// </summary>
        public static void form_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                _singleton = null;
            }
            catch
            {

            }
        }

        public static void form_ClosingOpenings(object sender, CancelEventArgs e)
        {
            try
            {
                _singletonOpeningConfigurations = null;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Closing the report raises its own Closing event, which clears _singleton in turn.
        /// </summary>
        public static void OwnerClosed(object sender, EventArgs e)
        {
            try
            {
                if (_singleton != null)
                {
                    _singleton.Close();
                }
            }
            catch
            {

            }
        }

        public static void OwnerClosedOpenings(object sender, EventArgs e)
        {
            try
            {
                if (_singletonOpeningConfigurations != null)
                {
                    _singletonOpeningConfigurations.Close();
                }
            }
            catch
            {

            }
        }

        public static void WindowClosed(object sender, EventArgs e)
        {
            try
            {
                _singleton = null;
            }
            catch
            {

            }
        }

        public static void WindowClosedOpenings(object sender, EventArgs e)
        {
            try
            {
                _singletonOpeningConfigurations = null;
            }
            catch
            {

            }
        }
    }
}
