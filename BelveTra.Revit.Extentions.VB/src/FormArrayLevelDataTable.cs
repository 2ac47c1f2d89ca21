/*
 * Shows a fixed-size dialog with category, element type and element counts for a legend block, a
 * legend component view picker, and buttons whose choice is recorded in ExitCode. The argument
 * constructor fills the labels, binds the combo box and preselects the entry matching the family's
 * category data. The Load handler sets enablement from the block's Grouping, Family and Quantity
 * selections, and only then sets _loaded. While _loaded is true, each combo change writes the
 * chosen view into the family's legend components inside a SubTransaction. Every button clears
 * _loaded, sets ExitCode and closes; Dispose saves the settings the constructor loaded.
 */
#pragma warning disable CS0108
#pragma warning disable IDE0003
#pragma warning disable CA1416
#pragma warning disable CS8632

using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

using Microsoft.VisualBasic.CompilerServices;
using BelveTra.Revit.Extentions.Common.FormSettings;

using Ac.Mui;
using BelveTra.Utilities;
using BelveTra.ElementExtentions;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Electrical;
using BelveTra.Revit.Extentions.Utilities;
using System.ComponentModel;
using BelveTra.Common;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.Extentions.VB
{
    /// <summary>
    /// InitializeComponent assigns each control through a wrapping property whose setter moves the
    /// event handler from the old control to the new one, so handlers get attached as a side effect
    /// of the layout code.
    /// </summary>
    [DesignerGenerated()]
    internal class FormArrayLevelDataTable : System.Windows.Forms.Form, IF1Help
    {
        private IContainer components;
        private System.Windows.Forms.Button _buttonFamilyRight;
        private System.Windows.Forms.Button _buttonQuantityDown;
        private System.Windows.Forms.Button _buttonGroupingLeft;
        private System.Windows.Forms.Button _buttonOK;
        private System.Windows.Forms.Button _buttonCancel;
        private System.Windows.Forms.Button _buttonAdjustView;
        private System.Windows.Forms.GroupBox _groupBoxLegendData;
        private System.Windows.Forms.Label _labelCategoryCount;
        private System.Windows.Forms.Label _labelCategoryCountV;
        private System.Windows.Forms.Label _labelElementCount;
        private System.Windows.Forms.Label _labelElementTypesCountV;
        private System.Windows.Forms.Label _labelElementCountV;
        private System.Windows.Forms.Label _labelElementTypesCount;
        private System.Windows.Forms.GroupBox _groupBoxSelectAndArray;
        private System.Windows.Forms.ComboBox _comboBoxLegenComponentViews;
        private System.Windows.Forms.Label _labelLegendComponentView;

        /// <summary>
        /// Name of the action that closed the form: empty until a button is clicked, then one of
        /// OK, Cancel, AdjustView, Horizontal, Vertical or HorizontalGrouping. Closing the form any
        /// other way leaves it empty.
        /// </summary>
        public string ExitCode;
        /// <summary>
        /// Legend block whose Grouping, Family and Quantity selections drive button enablement, and
        /// whose Family supplies the elements edited from the combo box.
        /// </summary>
        private PelreLiaSerialization.agaBidLegendBlock _legendBlock;
        /// <summary>
        /// Gate for cbLegenComponentViews_SelectedIndexChanged. It stays false during construction,
        /// when binding the DataSource and setting SelectedValue may raise SelectedIndexChanged, so
        /// those events write nothing to the model. It is true only after Load, and every button
        /// sets it back to false before Close.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Supplies the UI application whose active document is read and edited and whose active
        /// view is refreshed.
        /// </summary>
        private AnalyzeQuantities _core;

        /// <summary>
        /// Disposes the designer components, then saves the form's settings through
        /// FormSettingsManager; the finally block makes sure the base form is disposed even if
        /// either step throws.
        /// </summary>
        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components is object)
                    components.Dispose();
                FormSettingsManager.SaveFormData(this);
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Assigning the button and combo properties here runs their setters, which hook the Click
        /// and SelectedIndexChanged handlers. buttonCancel also carries DialogResult.Cancel in
        /// addition to its Click handler.
        /// </summary>
        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            buttonCancel = new System.Windows.Forms.Button();
            comboBoxLegenComponentViews = new System.Windows.Forms.ComboBox();
            labelLegendComponentView = new System.Windows.Forms.Label();
            groupBoxSelectAndArray = new System.Windows.Forms.GroupBox();
            buttonGroupingLeft = new System.Windows.Forms.Button();
            buttonFamilyRight = new System.Windows.Forms.Button();
            buttonQuantityDown = new System.Windows.Forms.Button();
            groupBoxLegendData = new System.Windows.Forms.GroupBox();
            labelCategoryCount = new System.Windows.Forms.Label();
            labelCategoryCountV = new System.Windows.Forms.Label();
            labelElementCount = new System.Windows.Forms.Label();
            labelElementTypesCountV = new System.Windows.Forms.Label();
            labelElementCountV = new System.Windows.Forms.Label();
            labelElementTypesCount = new System.Windows.Forms.Label();
            buttonAdjustView = new System.Windows.Forms.Button();
            buttonOK = new System.Windows.Forms.Button();
            groupBoxSelectAndArray.SuspendLayout();
            groupBoxLegendData.SuspendLayout();
            SuspendLayout();
            // 
            // buttonCancel
            // 
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(274, 344);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(81, 23);
            buttonCancel.TabIndex = 9;
            buttonCancel.Text = "Cancel";
            // 
            // comboBoxLegenComponentViews
            // 
            comboBoxLegenComponentViews.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxLegenComponentViews.FormattingEnabled = true;
            comboBoxLegenComponentViews.Location = new System.Drawing.Point(217, 169);
            comboBoxLegenComponentViews.Name = "comboBoxLegenComponentViews";
            comboBoxLegenComponentViews.Size = new System.Drawing.Size(135, 21);
            comboBoxLegenComponentViews.TabIndex = 2007;
            // 
            // labelLegendComponentView
            // 
            labelLegendComponentView.AutoSize = true;
            labelLegendComponentView.Location = new System.Drawing.Point(29, 172);
            labelLegendComponentView.Name = "labelLegendComponentView";
            labelLegendComponentView.Size = new System.Drawing.Size(126, 13);
            labelLegendComponentView.TabIndex = 2006;
            labelLegendComponentView.Text = "Legend Component View";
            // 
            // groupBoxSelectAndArray
            // 
            groupBoxSelectAndArray.Controls.Add(buttonGroupingLeft);
            groupBoxSelectAndArray.Controls.Add(buttonFamilyRight);
            groupBoxSelectAndArray.Controls.Add(buttonQuantityDown);
            groupBoxSelectAndArray.Location = new System.Drawing.Point(32, 202);
            groupBoxSelectAndArray.Name = "groupBoxSelectAndArray";
            groupBoxSelectAndArray.Size = new System.Drawing.Size(323, 107);
            groupBoxSelectAndArray.TabIndex = 2005;
            groupBoxSelectAndArray.TabStop = false;
            groupBoxSelectAndArray.Text = "Legend and Model Data";
            // 
            // buttonGroupingLeft
            // 
            buttonGroupingLeft.Location = new System.Drawing.Point(6, 41);
            buttonGroupingLeft.Name = "buttonGroupingLeft";
            buttonGroupingLeft.Size = new System.Drawing.Size(150, 23);
            buttonGroupingLeft.TabIndex = 0;
            buttonGroupingLeft.Text = "buttonGroupingLeft";
            buttonGroupingLeft.UseVisualStyleBackColor = true;
            // 
            // buttonFamilyRight
            // 
            buttonFamilyRight.Location = new System.Drawing.Point(167, 41);
            buttonFamilyRight.Name = "buttonFamilyRight";
            buttonFamilyRight.Size = new System.Drawing.Size(150, 23);
            buttonFamilyRight.TabIndex = 0;
            buttonFamilyRight.Text = "buttonFamilyRight";
            buttonFamilyRight.UseVisualStyleBackColor = true;
            // 
            // buttonQuantityDown
            // 
            buttonQuantityDown.Location = new System.Drawing.Point(6, 70);
            buttonQuantityDown.Name = "buttonQuantityDown";
            buttonQuantityDown.Size = new System.Drawing.Size(311, 23);
            buttonQuantityDown.TabIndex = 0;
            buttonQuantityDown.Text = "buttonQuantityDown";
            buttonQuantityDown.UseVisualStyleBackColor = true;
            // 
            // groupBoxLegendData
            // 
            groupBoxLegendData.Controls.Add(labelCategoryCount);
            groupBoxLegendData.Controls.Add(labelCategoryCountV);
            groupBoxLegendData.Controls.Add(labelElementCount);
            groupBoxLegendData.Controls.Add(labelElementTypesCountV);
            groupBoxLegendData.Controls.Add(labelElementCountV);
            groupBoxLegendData.Controls.Add(labelElementTypesCount);
            groupBoxLegendData.Location = new System.Drawing.Point(32, 23);
            groupBoxLegendData.Name = "groupBoxLegendData";
            groupBoxLegendData.Size = new System.Drawing.Size(323, 131);
            groupBoxLegendData.TabIndex = 2005;
            groupBoxLegendData.TabStop = false;
            groupBoxLegendData.Text = "Legend and Model Data";
            // 
            // labelCategoryCount
            // 
            labelCategoryCount.AutoSize = true;
            labelCategoryCount.Location = new System.Drawing.Point(15, 29);
            labelCategoryCount.Name = "labelCategoryCount";
            labelCategoryCount.Size = new System.Drawing.Size(49, 13);
            labelCategoryCount.TabIndex = 0;
            labelCategoryCount.Text = "Category";
            // 
            // labelCategoryCountV
            // 
            labelCategoryCountV.AutoSize = true;
            labelCategoryCountV.Location = new System.Drawing.Point(200, 29);
            labelCategoryCountV.Name = "labelCategoryCountV";
            labelCategoryCountV.Size = new System.Drawing.Size(27, 13);
            labelCategoryCountV.TabIndex = 0;
            labelCategoryCountV.Text = "N/A";
            // 
            // labelElementCount
            // 
            labelElementCount.AutoSize = true;
            labelElementCount.Location = new System.Drawing.Point(15, 73);
            labelElementCount.Name = "labelElementCount";
            labelElementCount.Size = new System.Drawing.Size(76, 13);
            labelElementCount.TabIndex = 0;
            labelElementCount.Text = "Element Count";
            // 
            // labelElementTypesCountV
            // 
            labelElementTypesCountV.AutoSize = true;
            labelElementTypesCountV.Location = new System.Drawing.Point(200, 51);
            labelElementTypesCountV.Name = "labelElementTypesCountV";
            labelElementTypesCountV.Size = new System.Drawing.Size(27, 13);
            labelElementTypesCountV.TabIndex = 0;
            labelElementTypesCountV.Text = "N/A";
            // 
            // labelElementCountV
            // 
            labelElementCountV.AutoSize = true;
            labelElementCountV.Location = new System.Drawing.Point(200, 73);
            labelElementCountV.Name = "labelElementCountV";
            labelElementCountV.Size = new System.Drawing.Size(27, 13);
            labelElementCountV.TabIndex = 0;
            labelElementCountV.Text = "N/A";
            // 
            // labelElementTypesCount
            // 
            labelElementTypesCount.AutoSize = true;
            labelElementTypesCount.Location = new System.Drawing.Point(15, 51);
            labelElementTypesCount.Name = "labelElementTypesCount";
            labelElementTypesCount.Size = new System.Drawing.Size(108, 13);
            labelElementTypesCount.TabIndex = 0;
            labelElementTypesCount.Text = "Element Types Count";
            // 
            // buttonAdjustView
            // 
            buttonAdjustView.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonAdjustView.Location = new System.Drawing.Point(32, 344);
            buttonAdjustView.Name = "buttonAdjustView";
            buttonAdjustView.Size = new System.Drawing.Size(117, 23);
            buttonAdjustView.TabIndex = 10;
            buttonAdjustView.Text = "Adjust View";
            // 
            // buttonOK
            // 
            buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonOK.Location = new System.Drawing.Point(187, 344);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(81, 23);
            buttonOK.TabIndex = 8;
            buttonOK.Text = "OK";
            // 
            // FormArrayLevelDataTable
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(394, 379);
            Controls.Add(comboBoxLegenComponentViews);
            Controls.Add(labelLegendComponentView);
            Controls.Add(groupBoxSelectAndArray);
            Controls.Add(groupBoxLegendData);
            Controls.Add(buttonAdjustView);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Location = new System.Drawing.Point(75, 75);
            Name = "FormArrayLevelDataTable";
            ShowIcon = false;
            StartPosition = FormStartPosition.Manual;
            Text = "Form1";
            groupBoxSelectAndArray.ResumeLayout(false);
            groupBoxLegendData.ResumeLayout(false);
            groupBoxLegendData.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// The setter detaches btHorizontal_Click from the previous button before attaching it to
        /// the new one. Reassigning the same button therefore leaves exactly one subscription, and
        /// no old button keeps the handler. Synchronized locks on the form instance.
        /// </summary>
        internal virtual System.Windows.Forms.Button buttonFamilyRight
        {
            get
            {
                return _buttonFamilyRight;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_buttonFamilyRight != null)
                    _buttonFamilyRight.Click -= btHorizontal_Click;
                _buttonFamilyRight = value;
                if (_buttonFamilyRight != null)
                    _buttonFamilyRight.Click += btHorizontal_Click;
            }
        }

        internal virtual System.Windows.Forms.Button buttonQuantityDown
        {
            get
            {
                return _buttonQuantityDown;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_buttonQuantityDown != null)
                    _buttonQuantityDown.Click -= btVertical_Click;
                _buttonQuantityDown = value;
                if (_buttonQuantityDown != null)
                    _buttonQuantityDown.Click += btVertical_Click;
            }
        }

        internal virtual System.Windows.Forms.Button buttonGroupingLeft
        {
            get
            {
                return _buttonGroupingLeft;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_buttonGroupingLeft != null)
                    _buttonGroupingLeft.Click -= btHorizontalGrouping_Click;
                _buttonGroupingLeft = value;
                if (_buttonGroupingLeft != null)
                    _buttonGroupingLeft.Click += btHorizontalGrouping_Click;
            }
        }

        internal virtual System.Windows.Forms.Button buttonOK
        {
            get
            {
                return _buttonOK;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_buttonOK != null)
                    _buttonOK.Click -= btOk_Click;
                _buttonOK = value;
                if (_buttonOK != null)
                    _buttonOK.Click += btOk_Click;
            }
        }

        internal virtual System.Windows.Forms.Button buttonCancel
        {
            get
            {
                return _buttonCancel;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_buttonCancel != null)
                    _buttonCancel.Click -= Cancel_Button_Click;
                _buttonCancel = value;
                if (_buttonCancel != null)
                    _buttonCancel.Click += Cancel_Button_Click;
            }
        }

        internal virtual System.Windows.Forms.Button buttonAdjustView
        {
            get
            {
                return _buttonAdjustView;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_buttonAdjustView != null)
                    _buttonAdjustView.Click -= btAdjustView_Click;
                _buttonAdjustView = value;
                if (_buttonAdjustView != null)
                    _buttonAdjustView.Click += btAdjustView_Click;
            }
        }

        /// <summary>
        /// Plain property with no event wiring; the group box only hosts the count labels.
        /// </summary>
        protected virtual System.Windows.Forms.GroupBox groupBoxLegendData
        {
            get
            {
                return _groupBoxLegendData;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _groupBoxLegendData = value;
            }
        }

        internal virtual System.Windows.Forms.Label labelCategoryCount
        {
            get
            {
                return _labelCategoryCount;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _labelCategoryCount = value;
            }
        }

        public virtual System.Windows.Forms.Label labelCategoryCountV
        {
            get
            {
                return _labelCategoryCountV;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _labelCategoryCountV = value;
            }
        }

        internal virtual System.Windows.Forms.Label labelElementCount
        {
            get
            {
                return _labelElementCount;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _labelElementCount = value;
            }
        }

        protected virtual System.Windows.Forms.Label labelElementTypesCountV
        {
            get
            {
                return _labelElementTypesCountV;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _labelElementTypesCountV = value;
            }
        }

        protected virtual System.Windows.Forms.Label labelElementCountV
        {
            get
            {
                return _labelElementCountV;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _labelElementCountV = value;
            }
        }

        internal virtual System.Windows.Forms.Label labelElementTypesCount
        {
            get
            {
                return _labelElementTypesCount;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _labelElementTypesCount = value;
            }
        }

        protected virtual System.Windows.Forms.GroupBox groupBoxSelectAndArray
        {
            get
            {
                return _groupBoxSelectAndArray;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _groupBoxSelectAndArray = value;
            }
        }

        /// <summary>
        /// Unlike the label and group box properties, this setter wires SelectedIndexChanged, which
        /// carries the user's view choice to the model.
        /// </summary>
        protected virtual System.Windows.Forms.ComboBox comboBoxLegenComponentViews
        {
            get
            {
                return _comboBoxLegenComponentViews;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_comboBoxLegenComponentViews != null)
                    _comboBoxLegenComponentViews.SelectedIndexChanged -= cbLegenComponentViews_SelectedIndexChanged;
                _comboBoxLegenComponentViews = value;
                if (_comboBoxLegenComponentViews != null)
                    _comboBoxLegenComponentViews.SelectedIndexChanged += cbLegenComponentViews_SelectedIndexChanged;
            }
        }

        internal virtual System.Windows.Forms.Label labelLegendComponentView
        {
            get
            {
                return _labelLegendComponentView;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _labelLegendComponentView = value;
            }
        }

        /// <summary>
        /// Base setup shared by the argument constructor: Load is hooked, ExitCode starts empty and
        /// _loaded false. At design time the localization and help hookup are skipped.
        /// </summary>
        public FormArrayLevelDataTable()
        {
            Load += fArrayLevelDataTable_Load;
            ExitCode = "";
            _loaded = false;
            InitializeComponent();
            if (!DesignMode)
            {
                // Runs after InitializeComponent has set the designer text, so the localized text
                // replaces it.
                Ac.Mui.Localization.SetControlsText(this);
                HelpRequested += OpenHelp;
            }
        }

        /// <summary>
        /// Runs this() first, so controls exist before settings are loaded and labels are filled.
        /// oLegendBlock is taken by ref, but only its value is stored; the form never assigns back
        /// to the parameter.
        /// </summary>
        public FormArrayLevelDataTable(AnalyzeQuantities oCore, string caption, ref PelreLiaSerialization.agaBidLegendBlock oLegendBlock, int categorieCount, int ElementGroupCount, int ElementCount) : this()
        {
            // Restores saved form settings; Dispose writes them back.
            FormSettingsManager.LoadFormData(this);
            this.Text = caption;
            _legendBlock = oLegendBlock;
            _core = oCore;
            labelCategoryCountV.Text = categorieCount.ToString();
            labelElementTypesCountV.Text = ElementGroupCount.ToString();
            labelElementCountV.Text = ElementCount.ToString();
            // Binding the DataSource may select an entry and raise SelectedIndexChanged; because
            // _loaded is still false, the handler returns without touching the model.
            comboBoxLegenComponentViews.DataSource = LegendUtilities.GetLegenComponentViews();
            comboBoxLegenComponentViews.ValueMember = "Value";
            comboBoxLegenComponentViews.DisplayMember = "Name";
            // catID is passed by ref below, and its resulting value is used to preselect the combo
            // entry whose Value matches it.
            int legCatID = -1;
            int catID = -8;
            // Always reads the family element set with true here, while the change handler picks
            // the flag from Family.Arrayed.
            LegendUtilities.GetLegendComponentCategoryData(_core._uiApp.ActiveUIDocument.Document, _legendBlock.Family.GetElementSet(_core._uiApp.ActiveUIDocument.Document, true), ref legCatID, ref catID);
            // A failed selection is swallowed: ProjectData records and then clears the error, and
            // the combo keeps whatever entry the binding selected.
            try
            {
                comboBoxLegenComponentViews.SelectedValue = catID;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Every close handler follows the same order: clear _loaded so any later combo events are
        /// ignored, set ExitCode, then Close. This one reports Horizontal and is wired to
        /// buttonFamilyRight.
        /// </summary>
        private void btHorizontal_Click(object sender, EventArgs e)
        {
            _loaded = false;
            ExitCode = "Horizontal";
            Close();
        }

        /// <summary>
        /// Reports Vertical; wired to buttonQuantityDown.
        /// </summary>
        private void btVertical_Click(object sender, EventArgs e)
        {
            _loaded = false;
            ExitCode = "Vertical";
            Close();
        }

        /// <summary>
        /// Reports HorizontalGrouping; wired to buttonGroupingLeft.
        /// </summary>
        private void btHorizontalGrouping_Click(object sender, EventArgs e)
        {
            _loaded = false;
            ExitCode = "HorizontalGrouping";
            Close();
        }

        /// <summary>
        /// _loaded turns true only after enablement is settled, so from here on each user selection
        /// change is applied to the model.
        /// </summary>
        private void fArrayLevelDataTable_Load(object sender, EventArgs e)
        {
            SetControls();
            _loaded = true;
        }

        /// <summary>
        /// Reports AdjustView; the form itself does not change the view.
        /// </summary>
        private void btAdjustView_Click(object sender, EventArgs e)
        {
            _loaded = false;
            ExitCode = "AdjustView";
            Close();
        }

        /// <summary>
        /// Reports Cancel; view changes already committed by the combo handler are not undone here.
        /// </summary>
        private void Cancel_Button_Click(object sender, EventArgs e)
        {
            _loaded = false;
            ExitCode = "Cancel";
            Close();
        }

        private void btOk_Click(object sender, EventArgs e)
        {
            _loaded = false;
            ExitCode = "OK";
            Close();
        }

        /// <summary>
        /// Applies the selected view to the legend block's family elements. Example: with
        /// Family.Arrayed.Count 2 the set comes from GetElementSet(doc, false); with Count 0 it
        /// comes from GetElementSet(doc, true).
        /// </summary>
        private void cbLegenComponentViews_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_loaded)
                return;
            // The empty set is only a starting value and is replaced in both branches.
            var componentSet = new ElementSet();
            if (_legendBlock.Family.Arrayed.Count > 0)
                componentSet = _legendBlock.Family.GetElementSet(_core._uiApp.ActiveUIDocument.Document, false);
            else
                componentSet = _legendBlock.Family.GetElementSet(_core._uiApp.ActiveUIDocument.Document, true);
            // A Revit SubTransaction starts only inside an open Transaction, so this edit takes
            // effect only while the caller holds one with the dialog shown. If Start does not
            // return Started, nothing is changed or refreshed.
            var st = new SubTransaction(_core._uiApp.ActiveUIDocument.Document);
            if (st.Start() == TransactionStatus.Started)
            {
                var ien = componentSet.GetEnumerator();
                while (ien.MoveNext())
                {
                    // Non-Element entries are skipped. An element is changed only if it has a
                    // LEGEND_COMPONENT parameter whose ElementId resolves to an element, and it
                    // also has a LEGEND_COMPONENT_VIEW parameter.
                    if (ien.Current is Element)
                    {
                        Element catElement = (Element)ien.Current;
                        Parameter pr = catElement.get_Parameter(BuiltInParameter.LEGEND_COMPONENT);
                        if (pr is object)
                        {
                            Element viewElement = CollectorUtils.GetElement(_core._uiApp.ActiveUIDocument.Document, pr.AsElementId());
                            if (viewElement is object)
                            {
                                Parameter CFlt = catElement.get_Parameter(BuiltInParameter.LEGEND_COMPONENT_VIEW);
                                // SelectedValue is the bound item's Value, the same kind of value
                                // the constructor preselected from catID.
                                if (CFlt is object)
                                    ParameterUtilsAc.SetParameterValue(CFlt, comboBoxLegenComponentViews.SelectedValue);
                            }
                        }
                    }
                }

                // Commit and refresh run once after the loop, so the view redraws with all
                // elements updated together.
                st.Commit();
                _core._uiApp.ActiveUIDocument.RefreshActiveView();
            }
        }

        /// <summary>
        /// The grouping and family buttons are enabled only when their selection is empty, and the
        /// combo only when Family has a selection. buttonQuantityDown is enabled only when Grouping
        /// and Family both have selections and Quantity has none. Example: Grouping 1, Family 2,
        /// Quantity 0 turns the grouping and family buttons off and the combo and quantity button
        /// on; Quantity 1 also turns the quantity button off.
        /// </summary>
        private void SetControls()
        {
            if (_legendBlock.Grouping.Selected.Count > 0)
                buttonGroupingLeft.Enabled = false;
            else
                buttonGroupingLeft.Enabled = true;
            if (_legendBlock.Family.Selected.Count > 0)
            {
                buttonFamilyRight.Enabled = false;
                comboBoxLegenComponentViews.Enabled = true;
            }
            else
            {
                buttonFamilyRight.Enabled = true;
                comboBoxLegenComponentViews.Enabled = false;
            }

            if (_legendBlock.Grouping.Selected.Count == 0 || _legendBlock.Family.Selected.Count == 0)
                buttonQuantityDown.Enabled = false;
            else
                buttonQuantityDown.Enabled = true;

            // Runs after the previous test, so a Quantity selection overrides an enabled
            // buttonQuantityDown.
            if (_legendBlock.Quantity.Selected.Count > 0)
                buttonQuantityDown.Enabled = false;
        }

        /// <summary>
        /// Handles F1 through HelpRequested, which is hooked only outside design mode. It ignores
        /// its arguments and shows the shared help.
        /// </summary>
        public void OpenHelp(object sender, HelpEventArgs hlpevent)
        {
            BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.ShowHelp();
        }
    }
}
