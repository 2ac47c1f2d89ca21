/*
 * Shows an element filter control in a dialog and keeps the dialog's size and the control's
 * splitter position between instances within the process. Closing saves them to static fields, and
 * loading places the form near the mouse, applies the saved values, then marks the control as
 * loaded.
 */
using System;
using System.Windows.Forms;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Common.Controls.DataSerializations;

namespace BelveTra.Revit.Extentions.Forms
{
    public partial class FormConfgirueFilterModify2 : Form
    {
        /// <summary>
        /// These are static, so every instance shares them. A width of zero means no form has
        /// closed yet, so SetSize keeps the designer size.
        /// </summary>
        static private int formHeight;
        static private int formWidth;
        static private int splitterDistance;

        public FormConfgirueFilterModify2()
        {
            InitializeComponent();
        }

        public FormConfgirueFilterModify2(ElementFilter filter, ElementFilterSelected filterSelected)
            : this()
        {
            elementFilter.Init(filter, filterSelected);
        }

        /// <summary>
        /// The caption replaces the designer text only after the filter has been initialized.
        /// </summary>
        public FormConfgirueFilterModify2(ElementFilter filter, ElementFilterSelected filterSelected, string caption)
            : this(filter, filterSelected)
        {
            this.Text = caption;
        }

        private void FormConfgirueFilter_Load(object sender, EventArgs e)
        {
            MyGUI.SetFormLocationByMouse(this);
            SetSize();
            // This runs last, after the saved size and splitter position have been applied.
            elementFilter._isLoaded = true;
        }

        private void SetSize()
        {
            if (formWidth != 0)
            {
                this.Size = new System.Drawing.Size(formWidth, formHeight);
                elementFilter.splitContainer1.SplitterDistance = splitterDistance;
            }
        }

        private void FormConfgirueFilter_FormClosing(object sender, FormClosingEventArgs e)
        {
            formHeight = this.Height;
            formWidth = this.Width;
            splitterDistance = elementFilter.splitContainer1.SplitterDistance;
        }
    }
}
