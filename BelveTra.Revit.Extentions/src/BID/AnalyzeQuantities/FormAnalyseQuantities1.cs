/*
 * A WinForms dialog that shows collected elements in an ElementBrowserModify2 grid above a row of
 * OK, Refresh and Adjust view buttons. The list overload of ShowDialog sets up the grid and its
 * controllers, then shows the form modally. After an Adjust view, ShowDialog(bool) shows the same
 * grid again. OK closes with DialogResult.OK. Refresh and Adjust view close with Cancel and record
 * which one was used in ExitCode.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Ac.Mui;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers;
using BelveTra.Revit.Extentions.Common.Interfaces;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.Extentions.BID.AnalyzeQuantities
{
    /// <summary>
    /// Dialog of AnalyseQuantities1: the element grid of the collected elements with OK, Adjust view
    /// and Refresh. ExitCode tells the caller which of the last two closed it.
    /// </summary>
    public class FormAnalyseQuantities1 : Form
    {
        /// <summary>
        /// Undefined is the starting value. Closing by OK or by the window's close box leaves
        /// ExitCode unchanged.
        /// </summary>
        public enum ExitCodes
        {
            Undefined,
            AdjustView,
            RefreshData,
        }

        public ExitCodes ExitCode = ExitCodes.Undefined;
        public ElementBrowserModify2 elementBrowser;
        public MultiConfigurationController2 FormMultiConfigurationController = null;
        public bool ShowSelectCategories = false;
        public bool CheckForScheduleColumns = false;

        private UIApplication _uiApp;
        private AnalyseQuantities1 _core;
        private string _categorySelectedParametersXmlFile;

        public FormAnalyseQuantities1(UIApplication uiApp, AnalyseQuantities1 core, string categorySelectedParametersXmlFile)
        {
            _uiApp = uiApp;
            _core = core;
            _categorySelectedParametersXmlFile = categorySelectedParametersXmlFile;

            elementBrowser = new ElementBrowserModify2 { Dock = DockStyle.Fill, Name = "elementBrowser" };
            // A RightToLeft flow puts the first added button at the right edge, so OK sits
            // rightmost, then Refresh, then Adjust view.
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            Button buttonOK = new Button { Text = Localization.GetString("globalCaptionOK"), DialogResult = DialogResult.OK, AutoSize = true };
            Button buttonAdjustView = new Button { Text = Localization.GetString("globalCaptionAdjustView"), AutoSize = true };
            Button buttonRefresh = new Button { Text = Localization.GetString("globalCaptionRefresh"), AutoSize = true };
            buttonAdjustView.Click += (s, e) => CloseWith(ExitCodes.AdjustView);
            buttonRefresh.Click += (s, e) => CloseWith(ExitCodes.RefreshData);
            buttons.Controls.AddRange(new Control[] { buttonOK, buttonRefresh, buttonAdjustView });
            // The grid is added before the button panel so that, with docking, the panel takes the
            // bottom strip and the grid fills the space above it.
            Controls.Add(elementBrowser);
            Controls.Add(buttons);
            AcceptButton = buttonOK;
            Width = 800;
            Height = 600;
        }

        private void CloseWith(ExitCodes exitCode)
        {
            ExitCode = exitCode;
            // Setting DialogResult on a form shown modally closes it. ExitCode is set first, so it
            // already holds the choice when ShowDialog returns Cancel.
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Fills the grid with the elements through the given controller, then shows the dialog.
        /// </summary>
        public DialogResult ShowDialog(List<Document> allDocuments, List<ElementInfoCS> elements, HashSet<ElementInfoCS> selectedElements, string categorySelectedParametersXmlFile, ElementInfoControler controller)
        {
            string selectedCategoriesName = "";
            // Order matters. The grid reads the parameter file first, then gets the controller. An
            // ElementInfoControlerModify2 controller is initialised with the grid's grouping file
            // prefix joined to the same file name. Only after that is the grid loaded with
            // documents and elements.
            elementBrowser.Init(categorySelectedParametersXmlFile);
            elementBrowser.controler = controller;
            if (controller is ElementInfoControlerModify2 controllerModify2)
            {
                controllerModify2.Init(elementBrowser.groupingFilePreffix + categorySelectedParametersXmlFile, categorySelectedParametersXmlFile);
            }
            // When loading fails the form is never shown, and Cancel is returned with ExitCode
            // unchanged.
            if (!elementBrowser.Init(_uiApp, allDocuments, elements, selectedElements, null, true, ref selectedCategoriesName))
            {
                return DialogResult.Cancel;
            }
            IModifyElementsController2 controllerInt = elementBrowser.controler as IModifyElementsController2;
            if (controllerInt != null)
            {
                controllerInt.InitController(ref elementBrowser);
            }
            if (FormMultiConfigurationController != null)
            {
                FormMultiConfigurationController.InitController(ref elementBrowser, true);
            }
            // This resolves to the inherited parameterless Form.ShowDialog, which blocks until the
            // form closes.
            return ShowDialog();
        }

        /// <summary>
        /// Shows the dialog again over the grid it already holds (after Adjust view).
        /// </summary>
        public DialogResult ShowDialog(bool keepData)
        {
            return ShowDialog();
        }
    }
}
