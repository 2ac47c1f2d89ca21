namespace BelveTra.Revit.Extentions.Common.Controls
{
    partial class FamilySearchControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.comboBoxSearchType = new System.Windows.Forms.ComboBox();
            this.comboBoxFilterTerm = new System.Windows.Forms.ComboBox();
            this.textBoxSearch = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.buttonSearch = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.comboBoxSearchTypeAnd = new System.Windows.Forms.ComboBox();
            this.textBoxSearchAnd = new System.Windows.Forms.TextBox();
            this.comboBoxFilterTermAnd = new System.Windows.Forms.ComboBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // comboBoxSearchType
            // 
            this.comboBoxSearchType.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.comboBoxSearchType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSearchType.FormattingEnabled = true;
            this.comboBoxSearchType.Location = new System.Drawing.Point(6, 19);
            this.comboBoxSearchType.Name = "comboBoxSearchType";
            this.comboBoxSearchType.Size = new System.Drawing.Size(245, 21);
            this.comboBoxSearchType.TabIndex = 19;
            // 
            // comboBoxFilterTerm
            // 
            this.comboBoxFilterTerm.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.comboBoxFilterTerm.DropDownHeight = 170;
            this.comboBoxFilterTerm.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxFilterTerm.FormattingEnabled = true;
            this.comboBoxFilterTerm.IntegralHeight = false;
            this.comboBoxFilterTerm.Location = new System.Drawing.Point(6, 47);
            this.comboBoxFilterTerm.Name = "comboBoxFilterTerm";
            this.comboBoxFilterTerm.Size = new System.Drawing.Size(246, 21);
            this.comboBoxFilterTerm.TabIndex = 20;
            // 
            // textBoxSearch
            // 
            this.textBoxSearch.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.textBoxSearch.Location = new System.Drawing.Point(6, 74);
            this.textBoxSearch.Name = "textBoxSearch";
            this.textBoxSearch.Size = new System.Drawing.Size(246, 20);
            this.textBoxSearch.TabIndex = 21;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.buttonSearch);
            this.groupBox1.Controls.Add(this.comboBoxSearchType);
            this.groupBox1.Controls.Add(this.textBoxSearch);
            this.groupBox1.Controls.Add(this.comboBoxFilterTerm);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(269, 138);
            this.groupBox1.TabIndex = 23;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = Ac.Mui.Localization.GetString("groupBoxFilterBy", "Filter by :");
            // 
            // buttonSearch
            // 
            this.buttonSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSearch.AutoSize = true;
            this.buttonSearch.Location = new System.Drawing.Point(177, 100);
            this.buttonSearch.MinimumSize = new System.Drawing.Size(75, 23);
            this.buttonSearch.Name = "buttonSearch";
            this.buttonSearch.Size = new System.Drawing.Size(75, 23);
            this.buttonSearch.TabIndex = 25;
            this.buttonSearch.Text = "Filter";
            this.buttonSearch.UseVisualStyleBackColor = true;
            this.buttonSearch.Click += new System.EventHandler(this.buttonSearch_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.comboBoxSearchTypeAnd);
            this.groupBox2.Controls.Add(this.textBoxSearchAnd);
            this.groupBox2.Controls.Add(this.comboBoxFilterTermAnd);
            this.groupBox2.Enabled = false;
            this.groupBox2.Location = new System.Drawing.Point(278, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(269, 138);
            this.groupBox2.TabIndex = 26;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "And:";
            // 
            // comboBoxSearchTypeAnd
            // 
            this.comboBoxSearchTypeAnd.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.comboBoxSearchTypeAnd.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSearchTypeAnd.FormattingEnabled = true;
            this.comboBoxSearchTypeAnd.Location = new System.Drawing.Point(6, 19);
            this.comboBoxSearchTypeAnd.Name = "comboBoxSearchTypeAnd";
            this.comboBoxSearchTypeAnd.Size = new System.Drawing.Size(245, 21);
            this.comboBoxSearchTypeAnd.TabIndex = 19;
            // 
            // textBoxSearchAnd
            // 
            this.textBoxSearchAnd.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.textBoxSearchAnd.Location = new System.Drawing.Point(6, 74);
            this.textBoxSearchAnd.Name = "textBoxSearchAnd";
            this.textBoxSearchAnd.Size = new System.Drawing.Size(246, 20);
            this.textBoxSearchAnd.TabIndex = 21;
            // 
            // comboBoxFilterTermAnd
            // 
            this.comboBoxFilterTermAnd.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.comboBoxFilterTermAnd.DropDownHeight = 170;
            this.comboBoxFilterTermAnd.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxFilterTermAnd.FormattingEnabled = true;
            this.comboBoxFilterTermAnd.IntegralHeight = false;
            this.comboBoxFilterTermAnd.Location = new System.Drawing.Point(6, 47);
            this.comboBoxFilterTermAnd.Name = "comboBoxFilterTermAnd";
            this.comboBoxFilterTermAnd.Size = new System.Drawing.Size(246, 21);
            this.comboBoxFilterTermAnd.TabIndex = 20;
            // 
            // FamilySearchControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "FamilySearchControl";
            this.Size = new System.Drawing.Size(549, 143);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ComboBox comboBoxSearchType;
        private System.Windows.Forms.ComboBox comboBoxFilterTerm;
        private System.Windows.Forms.TextBox textBoxSearch;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button buttonSearch;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.ComboBox comboBoxSearchTypeAnd;
        private System.Windows.Forms.TextBox textBoxSearchAnd;
        private System.Windows.Forms.ComboBox comboBoxFilterTermAnd;
    }
}
