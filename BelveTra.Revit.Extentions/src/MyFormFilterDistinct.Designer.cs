using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Utilities;
using Ac.Mui;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace BelveTra.Revit.Extentions
{
    [DesignerGenerated()]
    internal partial class MyFormFilterDistinct : Form
    {

        // Form overrides dispose to clean up the component list.
        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                    components.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        // Required by the Windows Form Designer
        private System.ComponentModel.IContainer components;

        // NOTE: The following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.  
        // Do not modify it using the code editor.
        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            dgData = new DataGridView();
            Panel1 = new Panel();
            btApplyFilter = new Button();
            ((ISupportInitialize)dgData).BeginInit();
            Panel1.SuspendLayout();
            SuspendLayout();
            // 
            // dgData
            // 
            dgData.AllowUserToAddRows = false;
            dgData.AllowUserToDeleteRows = false;
            dgData.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dgData.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgData.Location = new Point(12, 12);
            dgData.Name = "dgData";
            dgData.ReadOnly = true;
            dgData.Size = new Size(400, 248);
            dgData.TabIndex = 0;
            // 
            // Panel1
            // 
            Panel1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            Panel1.Controls.Add(btApplyFilter);
            Panel1.Location = new Point(279, 271);
            Panel1.Name = "Panel1";
            Panel1.Size = new Size(133, 29);
            Panel1.TabIndex = 1;
            // 
            // btApplyFilter
            // 
            btApplyFilter.Location = new Point(3, 3);
            btApplyFilter.Name = "btApplyFilter";
            btApplyFilter.Size = new Size(124, 23);
            btApplyFilter.TabIndex = 0;
            btApplyFilter.Text = "Apply Filter";
            btApplyFilter.UseVisualStyleBackColor = true;
            // 
            // MyFormFilterDistinct
            // 
            AutoScaleDimensions = new SizeF(6.0f, 13.0f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(424, 312);
            Controls.Add(Panel1);
            Controls.Add(dgData);
            Name = "MyFormFilterDistinct";
            ShowIcon = false;
            Text = "Filter Distinct";
            ((ISupportInitialize)dgData).EndInit();
            Panel1.ResumeLayout(false);
            ResumeLayout(false);
        }

        internal virtual DataGridView dgData { get => _dgData; [MethodImpl(MethodImplOptions.Synchronized)] set => _dgData = value; }

        private DataGridView _dgData;
        internal virtual Panel Panel1 { get => _Panel1; [MethodImpl(MethodImplOptions.Synchronized)] set => _Panel1 = value; }

        private Panel _Panel1;
        internal virtual Button btApplyFilter
        {
            get => _btApplyFilter;
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler clickHandler = new EventHandler(btApplyFilter_Click);
                Button button = _btApplyFilter;
                if (button != null)
                    button.Click -= clickHandler;
                _btApplyFilter = value;
                button = _btApplyFilter;
                if (button != null)
                    button.Click += clickHandler;
            }
        }

        private Button _btApplyFilter;
        private DataTable dtMain;
    }
}
