using BelveTra.Revit.Extentions.Common.Controls;

namespace BelveTra.Revit.Extentions.Forms
{
    public partial class FormConfgirueFilterModify2
    {
        private System.ComponentModel.IContainer components = null;
        private ElementFilterControlModify2 elementFilter;
        private System.Windows.Forms.TableLayoutPanel tableMain;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            elementFilter = new ElementFilterControlModify2();
            tableMain = new System.Windows.Forms.TableLayoutPanel();
            tableMain.SuspendLayout();
            SuspendLayout();
            // 
            // elementFilter
            // 
            elementFilter.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            elementFilter.Location = new System.Drawing.Point(3, 3);
            elementFilter.Margin = new System.Windows.Forms.Padding(3, 3, 0, 0);
            elementFilter.Name = "elementFilter";
            elementFilter.Size = new System.Drawing.Size(214, 471);
            elementFilter.TabIndex = 0;
            // 
            // tableMain
            // 
            tableMain.ColumnCount = 1;
            tableMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            tableMain.Controls.Add(elementFilter, 0, 0);
            tableMain.Dock = System.Windows.Forms.DockStyle.Fill;
            tableMain.Location = new System.Drawing.Point(0, 0);
            tableMain.Name = "tableMain";
            tableMain.RowCount = 1;
            tableMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            tableMain.Size = new System.Drawing.Size(217, 474);
            tableMain.TabIndex = 1;
            // 
            // FormConfgirueFilterModify2
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(217, 474);
            Controls.Add(tableMain);
            MinimumSize = new System.Drawing.Size(195, 350);
            Name = "FormConfgirueFilterModify2";
            ShowIcon = false;
            Text = "FormConfgirueFilterModify2";
            FormClosing += FormConfgirueFilter_FormClosing;
            Load += FormConfgirueFilter_Load;
            tableMain.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
