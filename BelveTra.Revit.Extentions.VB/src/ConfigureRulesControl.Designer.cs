using BelveTra.Revit.Extentions.VB;
namespace BelveTra.Revit.Extentions.VB;

[Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
internal partial class ConfigureRulesControl : global::System.Windows.Forms.UserControl
{
    // UserControl overrides dispose to clean up the component list.
    [global::System.Diagnostics.DebuggerNonUserCode()]
    protected override void Dispose(bool disposing)
    {
        try
        {
            if (disposing && components is not null)
                components.Dispose();
        }
        finally
        {
            base.Dispose(disposing);
        }
    }

    // Required by the Windows Form Designer
    private global::System.ComponentModel.IContainer components;

    // NOTE: The following procedure is required by the Windows Form Designer
    // It can be modified using the Windows Form Designer.  
    // Do not modify it using the code editor.
    [global::System.Diagnostics.DebuggerStepThrough()]
    private void InitializeComponent()
    {
        components = new global::System.ComponentModel.Container();
        dgData = new global::System.Windows.Forms.DataGridView();
        cmData = new global::System.Windows.Forms.ContextMenuStrip(components);
        menuItemCopy = new global::System.Windows.Forms.ToolStripMenuItem();
        menuItemDelete = new global::System.Windows.Forms.ToolStripMenuItem();
        tvFilterData = new global::System.Windows.Forms.TreeView();
        buttonConfigureGrouping = new global::System.Windows.Forms.Button();
        TableLayoutPanel1 = new global::System.Windows.Forms.TableLayoutPanel();
        SplitContainer1 = new global::System.Windows.Forms.SplitContainer();
        ((global::System.ComponentModel.ISupportInitialize)dgData).BeginInit();
        cmData.SuspendLayout();
        TableLayoutPanel1.SuspendLayout();
        ((global::System.ComponentModel.ISupportInitialize)SplitContainer1).BeginInit();
        SplitContainer1.Panel1.SuspendLayout();
        SplitContainer1.Panel2.SuspendLayout();
        SplitContainer1.SuspendLayout();
        SuspendLayout();
        // 
        // dgData
        // 
        dgData.ColumnHeadersHeightSizeMode = global::System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        dgData.ContextMenuStrip = cmData;
        dgData.Dock = global::System.Windows.Forms.DockStyle.Fill;
        dgData.Location = new global::System.Drawing.Point(0, 3);
        dgData.Name = "dgData";
        dgData.Size = new global::System.Drawing.Size(340, 295);
        dgData.TabIndex = 0;
        // 
        // cmData
        // 
        cmData.Items.AddRange(new global::System.Windows.Forms.ToolStripItem[] { menuItemCopy, menuItemDelete });
        cmData.Name = "cmData";
        cmData.Size = new global::System.Drawing.Size(154, 70);
        // 
        // menuItemCopy
        // 
        menuItemCopy.Name = "menuItemCopy";
        menuItemCopy.Size = new global::System.Drawing.Size(153, 22);
        menuItemCopy.Text = "menuItemCopy";
        // 
        // menuItemDelete
        // 
        menuItemDelete.Name = "menuItemDelete";
        menuItemDelete.Size = new global::System.Drawing.Size(153, 22);
        menuItemDelete.Text = "menuItemDelete";
        // 
        // tvFilterData
        // 
        tvFilterData.Dock = global::System.Windows.Forms.DockStyle.Fill;
        tvFilterData.Location = new global::System.Drawing.Point(3, 3);
        tvFilterData.Name = "tvFilterData";
        tvFilterData.Size = new global::System.Drawing.Size(194, 263);
        tvFilterData.TabIndex = 1;
        // 
        // buttonConfigureGrouping
        // 
        buttonConfigureGrouping.Anchor = global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left;
        buttonConfigureGrouping.AutoSize = true;
        buttonConfigureGrouping.AutoSizeMode = global::System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        buttonConfigureGrouping.Location = new global::System.Drawing.Point(3, 272);
        buttonConfigureGrouping.MinimumSize = new global::System.Drawing.Size(70, 23);
        buttonConfigureGrouping.Name = "buttonConfigureGrouping";
        buttonConfigureGrouping.Size = new global::System.Drawing.Size(108, 23);
        buttonConfigureGrouping.TabIndex = 2;
        buttonConfigureGrouping.Text = "Configure Grouping";
        buttonConfigureGrouping.UseVisualStyleBackColor = true;
        // 
        // TableLayoutPanel1
        // 
        TableLayoutPanel1.AutoSize = true;
        TableLayoutPanel1.AutoSizeMode = global::System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        TableLayoutPanel1.ColumnCount = 1;
        TableLayoutPanel1.ColumnStyles.Add(new global::System.Windows.Forms.ColumnStyle());
        TableLayoutPanel1.Controls.Add(buttonConfigureGrouping, 0, 1);
        TableLayoutPanel1.Controls.Add(tvFilterData, 0, 0);
        TableLayoutPanel1.Dock = global::System.Windows.Forms.DockStyle.Fill;
        TableLayoutPanel1.Location = new global::System.Drawing.Point(0, 0);
        TableLayoutPanel1.Name = "TableLayoutPanel1";
        TableLayoutPanel1.RowCount = 2;
        TableLayoutPanel1.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Percent, 100.0f));
        TableLayoutPanel1.RowStyles.Add(new global::System.Windows.Forms.RowStyle());
        TableLayoutPanel1.Size = new global::System.Drawing.Size(200, 298);
        TableLayoutPanel1.TabIndex = 3;
        // 
        // SplitContainer1
        // 
        SplitContainer1.Anchor = global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right;
        SplitContainer1.FixedPanel = global::System.Windows.Forms.FixedPanel.Panel1;
        SplitContainer1.Location = new global::System.Drawing.Point(0, 3);
        SplitContainer1.Name = "SplitContainer1";
        // 
        // SplitContainer1.Panel1
        // 
        SplitContainer1.Panel1.Controls.Add(TableLayoutPanel1);
        // 
        // SplitContainer1.Panel2
        // 
        SplitContainer1.Panel2.Controls.Add(dgData);
        SplitContainer1.Panel2.Padding = new global::System.Windows.Forms.Padding(0, 3, 0, 0);
        SplitContainer1.Size = new global::System.Drawing.Size(544, 298);
        SplitContainer1.SplitterDistance = 200;
        SplitContainer1.TabIndex = 4;
        // 
        // ConfigureRulesControl
        // 
        AutoScaleDimensions = new global::System.Drawing.SizeF(6.0f, 13.0f);
        AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
        Controls.Add(SplitContainer1);
        Name = "ConfigureRulesControl";
        Size = new global::System.Drawing.Size(547, 304);
        ((global::System.ComponentModel.ISupportInitialize)dgData).EndInit();
        cmData.ResumeLayout(false);
        TableLayoutPanel1.ResumeLayout(false);
        TableLayoutPanel1.PerformLayout();
        SplitContainer1.Panel1.ResumeLayout(false);
        SplitContainer1.Panel1.PerformLayout();
        SplitContainer1.Panel2.ResumeLayout(false);
        ((global::System.ComponentModel.ISupportInitialize)SplitContainer1).EndInit();
        SplitContainer1.ResumeLayout(false);
        ResumeLayout(false);
    }

    private global::System.Windows.Forms.DataGridView _dgData;

    internal virtual global::System.Windows.Forms.DataGridView dgData
    {
        [global::System.Diagnostics.DebuggerNonUserCode()]
        get
        {
            return _dgData;
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        set
        {
            global::System.Windows.Forms.DataGridViewCellEventHandler cellValueChangedHandler = dgData_CellValueChanged;
            global::System.Windows.Forms.DataGridViewDataErrorEventHandler dataErrorHandler = dgData_DataError;
            global::System.Windows.Forms.DataGridViewRowsAddedEventHandler rowsAddedHandler = dgData_RowsAdded;
            global::System.Windows.Forms.DataGridViewCellCancelEventHandler rowValidatingHandler = dgData_RowValidating;
            global::System.Windows.Forms.KeyEventHandler keyUpHandler = dgData_KeyUp;
            if (_dgData is not null)
            {
                _dgData.CellValueChanged -= cellValueChangedHandler;
                _dgData.DataError -= dataErrorHandler;
                _dgData.RowsAdded -= rowsAddedHandler;
                _dgData.RowValidating -= rowValidatingHandler;
                _dgData.KeyUp -= keyUpHandler;
            }

            _dgData = value;
            if (_dgData is not null)
            {
                _dgData.CellValueChanged += cellValueChangedHandler;
                _dgData.DataError += dataErrorHandler;
                _dgData.RowsAdded += rowsAddedHandler;
                _dgData.RowValidating += rowValidatingHandler;
                _dgData.KeyUp += keyUpHandler;
            }
        }
    }

    private global::System.Windows.Forms.TreeView _tvFilterData;

    internal virtual global::System.Windows.Forms.TreeView tvFilterData
    {
        [global::System.Diagnostics.DebuggerNonUserCode()]
        get
        {
            return _tvFilterData;
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        set
        {
            global::System.Windows.Forms.TreeViewEventHandler afterSelectHandler = tvFilterData_AfterSelect;
            global::System.Windows.Forms.TreeViewCancelEventHandler beforeExpandHandler = tvFilterData_BeforeExpand;
            if (_tvFilterData is not null)
            {
                _tvFilterData.AfterSelect -= afterSelectHandler;
                _tvFilterData.BeforeExpand -= beforeExpandHandler;
            }

            _tvFilterData = value;
            if (_tvFilterData is not null)
            {
                _tvFilterData.AfterSelect += afterSelectHandler;
                _tvFilterData.BeforeExpand += beforeExpandHandler;
            }
        }
    }

    private global::System.Windows.Forms.ContextMenuStrip _cmData;

    internal virtual global::System.Windows.Forms.ContextMenuStrip cmData
    {
        [global::System.Diagnostics.DebuggerNonUserCode()]
        get
        {
            return _cmData;
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        set
        {
            global::System.ComponentModel.CancelEventHandler openingHandler = cmData_Opening;
            if (_cmData is not null)
            {
                _cmData.Opening -= openingHandler;
            }

            _cmData = value;
            if (_cmData is not null)
            {
                _cmData.Opening += openingHandler;
            }
        }
    }

    private global::System.Windows.Forms.ToolStripMenuItem _menuItemCopy;

    internal virtual global::System.Windows.Forms.ToolStripMenuItem menuItemCopy
    {
        [global::System.Diagnostics.DebuggerNonUserCode()]
        get
        {
            return _menuItemCopy;
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        set
        {
            global::System.EventHandler clickHandler = miCopy_Click;
            if (_menuItemCopy is not null)
            {
                _menuItemCopy.Click -= clickHandler;
            }

            _menuItemCopy = value;
            if (_menuItemCopy is not null)
            {
                _menuItemCopy.Click += clickHandler;
            }
        }
    }

    private global::System.Windows.Forms.Button _buttonConfigureGrouping;

    internal virtual global::System.Windows.Forms.Button buttonConfigureGrouping
    {
        [global::System.Diagnostics.DebuggerNonUserCode()]
        get
        {
            return _buttonConfigureGrouping;
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        set
        {
            global::System.EventHandler clickHandler = btConfigureGrouping_Click;
            if (_buttonConfigureGrouping is not null)
            {
                _buttonConfigureGrouping.Click -= clickHandler;
            }

            _buttonConfigureGrouping = value;
            if (_buttonConfigureGrouping is not null)
            {
                _buttonConfigureGrouping.Click += clickHandler;
            }
        }
    }

    private global::System.Windows.Forms.ToolStripMenuItem _menuItemDelete;

    internal virtual global::System.Windows.Forms.ToolStripMenuItem menuItemDelete
    {
        [global::System.Diagnostics.DebuggerNonUserCode()]
        get
        {
            return _menuItemDelete;
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        set
        {
            global::System.EventHandler clickHandler = miDelete_Click;
            if (_menuItemDelete is not null)
            {
                _menuItemDelete.Click -= clickHandler;
            }

            _menuItemDelete = value;
            if (_menuItemDelete is not null)
            {
                _menuItemDelete.Click += clickHandler;
            }
        }
    }

    private global::System.Windows.Forms.TableLayoutPanel _TableLayoutPanel1;

    internal virtual global::System.Windows.Forms.TableLayoutPanel TableLayoutPanel1
    {
        [global::System.Diagnostics.DebuggerNonUserCode()]
        get
        {
            return _TableLayoutPanel1;
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        set
        {
            _TableLayoutPanel1 = value;
        }
    }

    private global::System.Windows.Forms.SplitContainer _SplitContainer1;

    internal virtual global::System.Windows.Forms.SplitContainer SplitContainer1
    {
        [global::System.Diagnostics.DebuggerNonUserCode()]
        get
        {
            return _SplitContainer1;
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        set
        {
            _SplitContainer1 = value;
        }
    }
}
