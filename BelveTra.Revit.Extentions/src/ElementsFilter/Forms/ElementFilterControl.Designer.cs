using System.Drawing;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.ElementsFilter.Forms
{
    partial class ElementFilterControl
    {
        private System.ComponentModel.IContainer components = null;

        internal ListView listViewFilterLevelList;
        internal Button buttonMoveDown;
        internal Button buttonMoveUp;
        public Button buttonCancel;
        public Button buttonOK;
        private TableLayoutPanel tableLayoutPanelOKCancelMove;
        private TableLayoutPanel tableLayoutPanelMain;

        private void InitializeComponent()
        {
            this.buttonCancel = new Button();
            this.buttonOK = new Button();
            this.buttonMoveDown = new Button();
            this.buttonMoveUp = new Button();
            this.listViewFilterLevelList = new ListView();
            this.tableLayoutPanelOKCancelMove = new TableLayoutPanel();
            this.tableLayoutPanelMain = new TableLayoutPanel();
            this.tableLayoutPanelOKCancelMove.SuspendLayout();
            this.tableLayoutPanelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.AutoSize = true;
            this.buttonCancel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonCancel.Dock = DockStyle.Fill;
            this.buttonCancel.Location = new Point(89, 32);
            this.buttonCancel.MinimumSize = new Size(80, 0);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(89, 23);
            this.buttonCancel.TabIndex = 0;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.AutoSize = true;
            this.buttonOK.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonOK.Dock = DockStyle.Fill;
            this.buttonOK.Location = new Point(3, 32);
            this.buttonOK.MinimumSize = new Size(80, 0);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(80, 23);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonMoveDown
            // 
            this.buttonMoveDown.Dock = DockStyle.Fill;
            this.buttonMoveDown.Enabled = false;
            this.buttonMoveDown.Location = new Point(89, 3);
            this.buttonMoveDown.Name = "buttonMoveDown";
            this.buttonMoveDown.Size = new Size(89, 23);
            this.buttonMoveDown.TabIndex = 1;
            this.buttonMoveDown.Text = "Move &Down";
            this.buttonMoveDown.UseVisualStyleBackColor = true;
            this.buttonMoveDown.Click += new System.EventHandler(this.moveDownButton_Click);
            // 
            // buttonMoveUp
            // 
            this.buttonMoveUp.Dock = DockStyle.Fill;
            this.buttonMoveUp.Enabled = false;
            this.buttonMoveUp.Location = new Point(3, 3);
            this.buttonMoveUp.Name = "buttonMoveUp";
            this.buttonMoveUp.Size = new Size(80, 23);
            this.buttonMoveUp.TabIndex = 0;
            this.buttonMoveUp.Text = "Move &Up";
            this.buttonMoveUp.UseVisualStyleBackColor = true;
            this.buttonMoveUp.Click += new System.EventHandler(this.moveUpButton_Click);
            // 
            // listViewFilterLevelList
            // 
            this.listViewFilterLevelList.CheckBoxes = true;
            this.listViewFilterLevelList.Dock = DockStyle.Fill;
            this.listViewFilterLevelList.FullRowSelect = true;
            this.listViewFilterLevelList.HideSelection = false;
            this.listViewFilterLevelList.Location = new Point(3, 3);
            this.listViewFilterLevelList.Name = "listViewFilterLevelList";
            this.listViewFilterLevelList.Size = new Size(181, 423);
            this.listViewFilterLevelList.TabIndex = 3;
            this.listViewFilterLevelList.UseCompatibleStateImageBehavior = false;
            this.listViewFilterLevelList.View = View.List;
            this.listViewFilterLevelList.ItemCheck += new ItemCheckEventHandler(this.filterLevelList_ItemCheck);
            this.listViewFilterLevelList.ItemChecked += new ItemCheckedEventHandler(this.filterLevelList_ItemChecked);
            this.listViewFilterLevelList.SelectedIndexChanged += new System.EventHandler(this.filterLevelList_SelectedIndexChanged);
            // 
            // tableLayoutPanelOKCancelMove
            // 
            this.tableLayoutPanelOKCancelMove.AutoSize = true;
            this.tableLayoutPanelOKCancelMove.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelOKCancelMove.ColumnCount = 2;
            this.tableLayoutPanelOKCancelMove.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanelOKCancelMove.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanelOKCancelMove.Controls.Add(this.buttonCancel, 1, 1);
            this.tableLayoutPanelOKCancelMove.Controls.Add(this.buttonMoveUp, 0, 0);
            this.tableLayoutPanelOKCancelMove.Controls.Add(this.buttonOK, 0, 1);
            this.tableLayoutPanelOKCancelMove.Controls.Add(this.buttonMoveDown, 1, 0);
            this.tableLayoutPanelOKCancelMove.Dock = DockStyle.Fill;
            this.tableLayoutPanelOKCancelMove.Location = new Point(3, 432);
            this.tableLayoutPanelOKCancelMove.Name = "tableLayoutPanelOKCancelMove";
            this.tableLayoutPanelOKCancelMove.RowCount = 2;
            this.tableLayoutPanelOKCancelMove.RowStyles.Add(new RowStyle());
            this.tableLayoutPanelOKCancelMove.RowStyles.Add(new RowStyle());
            this.tableLayoutPanelOKCancelMove.Size = new Size(181, 58);
            this.tableLayoutPanelOKCancelMove.TabIndex = 4;
            // 
            // tableLayoutPanelMain
            // 
            this.tableLayoutPanelMain.AutoSize = true;
            this.tableLayoutPanelMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelMain.ColumnCount = 1;
            this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelMain.Controls.Add(this.listViewFilterLevelList, 0, 0);
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelOKCancelMove, 0, 1);
            this.tableLayoutPanelMain.Dock = DockStyle.Fill;
            this.tableLayoutPanelMain.Location = new Point(0, 0);
            this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            this.tableLayoutPanelMain.RowCount = 2;
            this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
            this.tableLayoutPanelMain.Size = new Size(187, 493);
            this.tableLayoutPanelMain.TabIndex = 5;
            // 
            // ElementFilterControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.tableLayoutPanelMain);
            this.Name = "ElementFilterControl";
            this.Size = new Size(187, 493);
            this.tableLayoutPanelOKCancelMove.ResumeLayout(false);
            this.tableLayoutPanelOKCancelMove.PerformLayout();
            this.tableLayoutPanelMain.ResumeLayout(false);
            this.tableLayoutPanelMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
