/*
 * A Windows Forms window that shows, for each component of a connected target, a row of checkboxes
 * for its console log flags, and writes a row's flags back when one of its checkboxes is clicked.
 * Connecting, from the Connect button or on the window message handled in WndProc, fills the grid
 * through UpdateListView(). That method takes master and then service mode on the Communicator,
 * reads the component names and masks, then leaves both modes. A click in the grid reaches
 * ClickController, which raises SelectPosition into SetSelectedPosition. That method builds a mask
 * from the row, sends it, reads it back and redraws the row through UpdateListView(string, int).
 * Every grid cell combines the component mask with the system-wide mask held in
 * _msystemConLogMask.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using TGPlugin.Properties;
using DevAge.Drawing;
using SourceGrid;
using SourceGrid.Cells;
using SourceGrid.Cells.Controllers;
using SourceGrid.Cells.Views;



namespace TGPlugin
{
    public class LogSelectForm : Form
    {
        /// <summary>
        /// Lets SetSelectedPosition queue a call to itself on the form's UI thread through
        /// BeginInvoke when it is raised from another thread.
        /// </summary>
        private delegate void SetSelectedPositionCallback(Position p, bool enable);
        /// <summary>
        /// Bit values of a log mask as sent to and read from the target. Grid columns 1 to 15 each
        /// map to one bit, but not in bit order: 1 WARNING, 2 INTERFACE, 3 STATE, 4 INFO, 5
        /// EVENTIN, 6 EVENTOUT, 7 EVENTIN_HIFREQ, 8 EVENTOUT_HIFREQ, 9 to 14 FREE1 to FREE6, 15
        /// SPECIAL. ERROR has no column. All fifteen column bits together make 0x7FFF, which fits
        /// the ushort built in SetSelectedPosition.
        /// </summary>
        private enum LogMask : int
        {
            WARNING       = 0x1,
            INFO          = 0x2,
            STATE         = 0x100,
            EVENTIN       = 0x200,
            EVENTOUT      = 0x400,
            EVENTIN_HIFREQ = 0x800,
            EVENTOUT_HIFREQ = 0x1000,
            INTERFACE     = 0x2000,
            SPECIAL       = 0x4000,
            ERROR         = 0x8000,
            FREE1         = 0x04,
            FREE2         = 0x08,
            FREE3         = 0x10,
            FREE4         = 0x20,
            FREE5         = 0x40,
            FREE6         = 0x80
        }

        /// <summary>
        /// Grid controller that turns a click on a checkbox cell into a SelectPosition event
        /// carrying the clicked row. It ignores the header row and the component name column.
        /// </summary>
        private class ClickController : ControllerBase
        {
            private  object _mParent;
            public  delegate void SetSelectedPositionEventHandler(Position p, bool enable);
            public event SetSelectedPositionEventHandler SelectPosition;

            public ClickController(object parent)
            {
                this._mParent = parent;
            }

            /// <summary>
            /// The cell's value is cast to bool, so this relies on every cell from column 1 onward
            /// being a checkbox. The position passed on always has column 0, the name cell of the
            /// clicked row.
            /// </summary>
            public override void OnClick(CellContext sender, EventArgs e)
            {
                base.OnClick(sender, e);


                object value = sender.Value;
                if ( value != null)
                {
                    Position p = new Position(sender.Position.Row, 0);
                    // Row 0 is the header and column 0 holds the component name, so clicks there
                    // raise no event.
                    if (sender.Position.Column > 0 && sender.Position.Row > 0)
                    {
                        SelectPosition(p, (bool)sender.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Standard form disposal: releases the designer's component container, when it exists,
        /// before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The constructor then changes the grid: it sets 16 columns and one fixed
        /// header row, and adds the header cells.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogSelectForm));
            this.pnlLogSelect = new System.Windows.Forms.Panel();
            this.lvLogSelect = new SourceGrid.Grid();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.statusStripStatusConnection = new System.Windows.Forms.ToolStripStatusLabel();
            this.Component = new System.Windows.Forms.ColumnHeader();
            this.colError = new System.Windows.Forms.ColumnHeader();
            this.colWarning = new System.Windows.Forms.ColumnHeader();
            this.toolStripBtnSettings = new System.Windows.Forms.ToolStripButton();
            this.toolStripBtnConnect = new System.Windows.Forms.ToolStripButton();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripContainer = new System.Windows.Forms.ToolStripContainer();
            this.statusStrip.SuspendLayout();
            this.toolStrip.SuspendLayout();
            this.toolStripContainer.ContentPanel.SuspendLayout();
            this.toolStripContainer.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlLogSelect
            // 
            this.pnlLogSelect.Location = new System.Drawing.Point(0, 0);
            this.pnlLogSelect.Name = "pnlLogSelect";
            this.pnlLogSelect.Size = new System.Drawing.Size(200, 100);
            this.pnlLogSelect.TabIndex = 8;
            // 
            // lvLogSelect
            // 
            this.lvLogSelect.ColumnsCount = 10;
            this.lvLogSelect.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvLogSelect.FixedColumns = 10;
            this.lvLogSelect.FixedRows = 1;
            this.lvLogSelect.Location = new System.Drawing.Point(0, 0);
            this.lvLogSelect.Name = "lvLogSelect";
            this.lvLogSelect.OptimizeMode = SourceGrid.CellOptimizeMode.ForRows;
            this.lvLogSelect.SelectionMode = SourceGrid.GridSelectionMode.Row;
            this.lvLogSelect.Size = new System.Drawing.Size(1062, 497);
            this.lvLogSelect.TabIndex = 0;
            this.lvLogSelect.TabStop = true;
            this.lvLogSelect.ToolTipText = "";
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusStripStatusConnection});
            this.statusStrip.Location = new System.Drawing.Point(0, 522);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(1062, 22);
            this.statusStrip.TabIndex = 5;
            this.statusStrip.Text = "statusStrip";
            // 
            // statusStripStatusConnection
            // 
            this.statusStripStatusConnection.Name = "statusStripStatusConnection";
            this.statusStripStatusConnection.Size = new System.Drawing.Size(0, 17);
            // 
            // Component
            // 
            this.Component.Text = "Component";
            this.Component.Width = 200;
            // 
            // colError
            // 
            this.colError.Text = "Error";
            // 
            // toolStripBtnSettings
            // 
            this.toolStripBtnSettings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripBtnSettings.Image = global::TGPlugin.Properties.Resources.Settings;
            this.toolStripBtnSettings.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripBtnSettings.Name = "toolStripBtnSettings";
            this.toolStripBtnSettings.Size = new System.Drawing.Size(23, 22);
            this.toolStripBtnSettings.Text = "Preferences";
            this.toolStripBtnSettings.ToolTipText = "Preferences";
            this.toolStripBtnSettings.Click += new System.EventHandler(this.toolStripBtnSettings_Click);
            // 
            // toolStripBtnConnect
            // 
            this.toolStripBtnConnect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripBtnConnect.Image = global::TGPlugin.Properties.Resources.disconnect_icon;
            this.toolStripBtnConnect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripBtnConnect.Name = "toolStripBtnConnect";
            this.toolStripBtnConnect.Size = new System.Drawing.Size(23, 22);
            this.toolStripBtnConnect.Text = "toolStripBtnConnect";
            this.toolStripBtnConnect.ToolTipText = "Connect to TG port of target system";
            this.toolStripBtnConnect.Click += new System.EventHandler(this.toolStripBtnConnect_Click);
            // 
            // toolStrip
            // 
            this.toolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripBtnSettings,
            this.toolStripBtnConnect});
            this.toolStrip.Location = new System.Drawing.Point(3, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(58, 25);
            this.toolStrip.TabIndex = 6;
            this.toolStrip.Text = "toolStrip";
            // 
            // toolStripContainer
            // 
            // 
            // toolStripContainer.ContentPanel
            // 
            this.toolStripContainer.ContentPanel.Controls.Add(this.lvLogSelect);
            this.toolStripContainer.ContentPanel.Size = new System.Drawing.Size(1062, 497);
            this.toolStripContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer.Name = "toolStripContainer";
            this.toolStripContainer.Size = new System.Drawing.Size(1062, 522);
            this.toolStripContainer.TabIndex = 7;
            this.toolStripContainer.Text = "toolStripContainer";
            // 
            // toolStripContainer.TopToolStripPanel
            // 
            this.toolStripContainer.TopToolStripPanel.Controls.Add(this.toolStrip);
            // 
            // LogSelectForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(1062, 544);
            this.Controls.Add(this.toolStripContainer);
            this.Controls.Add(this.statusStrip);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LogSelectForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "LogSelectForm";
            this.VisibleChanged += new System.EventHandler(this.LogSelectForm_VisibleChanged);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LogSelectForm_FormClosing);
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.toolStripContainer.ContentPanel.ResumeLayout(false);
            this.toolStripContainer.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer.TopToolStripPanel.PerformLayout();
            this.toolStripContainer.ResumeLayout(false);
            this.toolStripContainer.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel pnlLogSelect;
        private System.Windows.Forms.ColumnHeader Component;
        private System.Windows.Forms.ColumnHeader colError;
        private System.Windows.Forms.ColumnHeader colWarning;
        private SourceGrid.Grid lvLogSelect;
        private System.Windows.Forms.ToolStripButton toolStripBtnSettings;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripButton toolStripBtnConnect;
        private System.Windows.Forms.ToolStripStatusLabel statusStripStatusConnection;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripContainer toolStripContainer;
        private Communicator _mCommunicator;
        /// <summary>
        /// System-wide log mask read from the target. Any bit set here forces that column checked
        /// in every row and gives the cell the grey, disabled view.
        /// </summary>
        private int _msystemConLogMask;
        /// <summary>
        /// Holds the connection settings: Hostname, Port, Server and AutoConnect. The Settings
        /// button shows it modally. Connect reads it on each call, so changes apply at the next
        /// connection.
        /// </summary>
        private PreferencesForm preferences = new PreferencesForm();
        private Position _mSelectedPosition = new Position(0, 0);
        /// <summary>
        /// Two shared checkbox views. Normal on white is for flags the component controls. Disabled
        /// on dim grey is for flags already set by the system mask.
        /// </summary>
        private SourceGrid.Cells.Views.CheckBox _menabledCheckBoxView = new SourceGrid.Cells.Views.CheckBox();  
		private SourceGrid.Cells.Views.CheckBox _mdisabledCheckBoxView = new SourceGrid.Cells.Views.CheckBox(); 
        /// <summary>
        /// Static, so every instance of the form shares one list. It starts with room for 50
        /// names and grows when the target reports more, indexed by each component's position in
        /// the target's list.
        /// </summary>
        private static string[] _mComponents = new string[50];
        /// <summary>
        /// Last computed grid size. UpdateListView uses the padded values to resize the form.
        /// </summary>
        private int _mlvWidth = 600;
        private int _mlvHeight = 400;
        /// <summary>
        /// WndProc casts this to Form and refreshes it after hiding the window, so it must hold a
        /// Form by then.
        /// </summary>
        public object _mParent;

        /// <summary>
        /// Builds the grid header and the click wiring. It creates the Communicator from the saved
        /// preferences but does not connect, and it shows the disconnected state, which leaves the
        /// grid disabled.
        /// </summary>
        public LogSelectForm()
        {
            InitializeComponent();
            this.ShowConnectStatus(false);
            // Under Mono the new image leaves the Connect button unplaced until the tool strip
            // is laid out again.
            this.toolStrip.PerformLayout();
            
            // The settings given here are passed again on every Connect call, so the Communicator
            // always uses the preferences current at that moment.
            _mCommunicator = new Communicator(preferences.Hostname,
                                              preferences.Port,
                                              preferences.Server);

            lvLogSelect.BorderStyle = BorderStyle.FixedSingle;
            // Overrides the designer's 10 columns: one name column plus fifteen flag columns.
            lvLogSelect.ColumnsCount = 16;
            lvLogSelect.FixedRows = 1;
            // Row 0 is the header row. Component rows start at index 1 in both UpdateListView
            // overloads and in SetSelectedPosition.
            lvLogSelect.Rows.Insert(0);

            _menabledCheckBoxView.ElementCheckBox.Style = ControlDrawStyle.Normal; 
			_menabledCheckBoxView.BackColor = Color.White; 
            _mdisabledCheckBoxView.ElementCheckBox.Style = ControlDrawStyle.Disabled; 
			_mdisabledCheckBoxView.BackColor = Color.DimGray;
           
            // One bold header view is shared by all sixteen header cells.
            SourceGrid.Cells.Views.ColumnHeader ch  = new SourceGrid.Cells.Views.ColumnHeader();
            ch.Font = new Font(lvLogSelect.Font, FontStyle.Bold);
            lvLogSelect[0, 0] = new SourceGrid.Cells.ColumnHeader("Component");
            lvLogSelect[0, 0].View = ch;
            lvLogSelect[0, 0].Column.Width = 240;

            lvLogSelect[0, 1] = new SourceGrid.Cells.ColumnHeader("Warning");
            lvLogSelect[0, 1].View = ch;
            lvLogSelect[0, 1].Column.Width = 60;
            lvLogSelect[0, 2] = new SourceGrid.Cells.ColumnHeader("Interface");
            lvLogSelect[0, 2].View = ch;
            lvLogSelect[0, 2].Column.Width = 60;
            lvLogSelect[0, 3] = new SourceGrid.Cells.ColumnHeader("State");
            lvLogSelect[0, 3].View = ch;
            lvLogSelect[0, 3].Column.Width = 60;
            lvLogSelect[0, 4] = new SourceGrid.Cells.ColumnHeader("Info");
            lvLogSelect[0, 4].View = ch;
            lvLogSelect[0, 4].Column.Width = 60;
            lvLogSelect[0, 5] = new SourceGrid.Cells.ColumnHeader("EventIn");
            lvLogSelect[0, 5].View = ch;
            lvLogSelect[0, 5].Column.Width = 60;
            lvLogSelect[0, 6] = new SourceGrid.Cells.ColumnHeader("EventOut");
            lvLogSelect[0, 6].View = ch;
            lvLogSelect[0, 6].Column.Width = 60;
            lvLogSelect[0, 7] = new SourceGrid.Cells.ColumnHeader("EventInHighFreq");
            lvLogSelect[0, 7].View = ch;
            lvLogSelect[0, 7].Column.Width = 60;
            lvLogSelect[0, 8] = new SourceGrid.Cells.ColumnHeader("EventOutHighFreq");
            lvLogSelect[0, 8].View = ch;
            lvLogSelect[0, 8].Column.Width = 60;
            lvLogSelect[0, 9] = new SourceGrid.Cells.ColumnHeader("Free1");
            lvLogSelect[0, 9].View = ch;
            lvLogSelect[0, 9].Column.Width = 60;
            lvLogSelect[0, 10] = new SourceGrid.Cells.ColumnHeader("Free2");
            lvLogSelect[0, 10].View = ch;
            lvLogSelect[0, 10].Column.Width = 60;
            lvLogSelect[0, 11] = new SourceGrid.Cells.ColumnHeader("Free3");
            lvLogSelect[0, 11].View = ch;
            lvLogSelect[0, 11].Column.Width = 60;
            lvLogSelect[0, 12] = new SourceGrid.Cells.ColumnHeader("Free4");
            lvLogSelect[0, 12].View = ch;
            lvLogSelect[0, 12].Column.Width = 60;
            lvLogSelect[0, 13] = new SourceGrid.Cells.ColumnHeader("Free5");
            lvLogSelect[0, 13].View = ch;
            lvLogSelect[0, 13].Column.Width = 60;
            lvLogSelect[0, 14] = new SourceGrid.Cells.ColumnHeader("Free6");
            lvLogSelect[0, 14].View = ch;
            lvLogSelect[0, 14].Column.Width = 60;
            lvLogSelect[0, 15] = new SourceGrid.Cells.ColumnHeader("Special");
            lvLogSelect[0, 15].View = ch;
            lvLogSelect[0, 15].Column.Width = 60;

            Size s;
            // Measures the whole grid, which here is only the header. Unlike UpdateListView, it
            // records the size without padding and does not resize the form.
            SourceGrid.Range r = new Range(0,0,this.lvLogSelect.RowsCount-1,this.lvLogSelect.ColumnsCount-1);
            s = lvLogSelect.RangeToSize(r);
            _mlvWidth = s.Width;
            _mlvHeight = s.Height;

            // The controller is added to the grid's controller list, so it runs for every cell,
            // including the headers it then filters out.
            ClickController cc = new ClickController(this);
            cc.SelectPosition += new ClickController.SetSelectedPositionEventHandler(SetSelectedPosition);
            lvLogSelect.Controller.AddController(cc);
        }

        /// <summary>
        /// Redraws one component's row from a mask the target just returned. It replaces all
        /// fifteen checkbox cells and then resizes the form to the grid. SetSelectedPosition calls
        /// it after every successful set and read-back.
        /// </summary>
        private void UpdateListView(string component, int msk)
        {
            int i = 0;
            // The do-while increments before it tests, so row 0, the header, is never compared.
            // The search stops at the first row whose name cell equals component. With rows "A" at
            // 1 and "B" at 2, looking for "B" tests row 1, then stops at i = 2.
            do
                i++;
            while( i < lvLogSelect.RowsCount && (string)lvLogSelect[i, 0].Value != component);
            
            // A box is checked when the bit is set in the component mask or in the system mask.
            // The view is grey when the system mask alone sets it. With msk = 0x100 and system
            // mask 0x1, Warning shows checked and grey, State shows checked and white, and the
            // rest show unchecked and white.
            lvLogSelect[i, 1] = new SourceGrid.Cells.CheckBox(null, (((msk | _msystemConLogMask) & (int)LogMask.WARNING) == (int)LogMask.WARNING));
            lvLogSelect[i, 1].View = ((_msystemConLogMask & (int)LogMask.WARNING) == (int)LogMask.WARNING) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
            
            lvLogSelect[i, 2] = new SourceGrid.Cells.CheckBox(null, (((msk | _msystemConLogMask) & (int)LogMask.INTERFACE) == (int)LogMask.INTERFACE));
            lvLogSelect[i, 2].View = ((_msystemConLogMask & (int)LogMask.INTERFACE) == (int)LogMask.INTERFACE) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
            
            lvLogSelect[i, 3] = new SourceGrid.Cells.CheckBox(null, (((msk | _msystemConLogMask) & (int)LogMask.STATE) == (int)LogMask.STATE)); 
            lvLogSelect[i, 3].View = ((_msystemConLogMask & (int)LogMask.STATE) == (int)LogMask.STATE) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
            
            lvLogSelect[i, 4] = new SourceGrid.Cells.CheckBox(null, (((msk | _msystemConLogMask) & (int)LogMask.INFO) == (int)LogMask.INFO));
            lvLogSelect[i, 4].View = ((_msystemConLogMask & (int)LogMask.INFO) == (int)LogMask.INFO) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
            
            lvLogSelect[i, 5] = new SourceGrid.Cells.CheckBox(null, (((msk | _msystemConLogMask) & (int)LogMask.EVENTIN) == (int)LogMask.EVENTIN));
			lvLogSelect[i, 5].View = ((_msystemConLogMask & (int)LogMask.EVENTIN) == (int)LogMask.EVENTIN) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
            
            lvLogSelect[i, 6] = new SourceGrid.Cells.CheckBox(null, (((msk | _msystemConLogMask) & (int)LogMask.EVENTOUT) == (int)LogMask.EVENTOUT));
			lvLogSelect[i, 6].View = ((_msystemConLogMask & (int)LogMask.EVENTOUT) == (int)LogMask.EVENTOUT) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
            
            lvLogSelect[i, 7] = new SourceGrid.Cells.CheckBox(null, (((msk | _msystemConLogMask) & (int)LogMask.EVENTIN_HIFREQ) == (int)LogMask.EVENTIN_HIFREQ));
			lvLogSelect[i, 7].View = ((_msystemConLogMask & (int)LogMask.EVENTIN_HIFREQ) == (int)LogMask.EVENTIN_HIFREQ) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
            
            lvLogSelect[i, 8] = new SourceGrid.Cells.CheckBox(null, (((msk | _msystemConLogMask) & (int)LogMask.EVENTOUT_HIFREQ) == (int)LogMask.EVENTOUT_HIFREQ));
			lvLogSelect[i, 8].View = ((_msystemConLogMask & (int)LogMask.EVENTOUT_HIFREQ) == (int)LogMask.EVENTOUT_HIFREQ) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
            
            lvLogSelect[i, 9] = new SourceGrid.Cells.CheckBox(null, (((msk | _msystemConLogMask) & (int)LogMask.FREE1) == (int)LogMask.FREE1));
			lvLogSelect[i, 9].View = ((_msystemConLogMask & (int)LogMask.FREE1) == (int)LogMask.FREE1) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
            
            lvLogSelect[i, 10] = new SourceGrid.Cells.CheckBox(null, (((msk | _msystemConLogMask) & (int)LogMask.FREE2) == (int)LogMask.FREE2));
			lvLogSelect[i, 10].View = ((_msystemConLogMask & (int)LogMask.FREE2) == (int)LogMask.FREE2) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
           
            lvLogSelect[i, 11] = new SourceGrid.Cells.CheckBox(null, (((msk | _msystemConLogMask) & (int)LogMask.FREE3) == (int)LogMask.FREE3));
			lvLogSelect[i, 11].View = ((_msystemConLogMask & (int)LogMask.FREE3) == (int)LogMask.FREE3) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
           
            lvLogSelect[i, 12] = new SourceGrid.Cells.CheckBox(null, (((msk | _msystemConLogMask) & (int)LogMask.FREE4) == (int)LogMask.FREE4));
			lvLogSelect[i, 12].View = ((_msystemConLogMask & (int)LogMask.FREE4) == (int)LogMask.FREE4) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
           
            lvLogSelect[i, 13] = new SourceGrid.Cells.CheckBox(null, (((msk | _msystemConLogMask) & (int)LogMask.FREE5) == (int)LogMask.FREE5));
			lvLogSelect[i, 13].View = ((_msystemConLogMask & (int)LogMask.FREE5) == (int)LogMask.FREE5) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
           
            lvLogSelect[i, 14] = new SourceGrid.Cells.CheckBox(null, (((msk | _msystemConLogMask) & (int)LogMask.FREE6) == (int)LogMask.FREE6));
			lvLogSelect[i, 14].View = ((_msystemConLogMask & (int)LogMask.FREE6) == (int)LogMask.FREE6) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
            
            lvLogSelect[i, 15] = new SourceGrid.Cells.CheckBox(null, (((msk | _msystemConLogMask) & (int)LogMask.SPECIAL) == (int)LogMask.SPECIAL));
			lvLogSelect[i, 15].View = ((_msystemConLogMask & (int)LogMask.SPECIAL) == (int)LogMask.SPECIAL) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
            
            Size s;
            SourceGrid.Range r = new Range(0, 0, this.lvLogSelect.RowsCount - 1, this.lvLogSelect.ColumnsCount - 1);
            s = lvLogSelect.RangeToSize(r);
            // The padding of 24 and 80 pixels makes the form's outer size large enough for the
            // grid plus the tool strip, status strip and borders.
            _mlvWidth = s.Width + 24;
            _mlvHeight = s.Height + 80;
            this.Size = new Size(this._mlvWidth, this._mlvHeight);
            this.Refresh();
        }

        /// <summary>
        /// Rebuilds the whole grid from the target. Each request and answer is one bracketed,
        /// comma-separated line through the Communicator. It sends master, service, count, names,
        /// system mask and per-component masks in turn, then leaves service and master mode. When
        /// not connected, it only warns and leaves the grid with just its header.
        /// </summary>
        private void UpdateListView()
        {
            //Remove any existing row entries
            if (lvLogSelect.Rows.Count > 1)
                lvLogSelect.Rows.RemoveRange(1, lvLogSelect.Rows.Count - 1);

            string recvStr = null;
            string[] recvArr = null;
            int compCount = 0;
            //
            // Get Components
            //
            if (_mCommunicator.Connected)
            {
                //
                //Request Master mode
                //
                _mCommunicator.SendCommand("[CL_SC,RequestMaster]\n");
                // A missing reply to the master request aborts before service mode is requested.
                if (!_mCommunicator.ReceiveResponse(out recvStr))
                {
                    MessageBox.Show("Could not obtain Master mode", "Error");
                    return;
                }
                //
                // Request Service mode
                //
                _mCommunicator.SendCommand("[CL_SC,EnterServiceMode]\n");
                if (!_mCommunicator.ReceiveResponse(out recvStr))
                {
                    MessageBox.Show("Could not obtain Service mode", "Error");
                    return;
                }

                _mCommunicator.SendCommand("[IS,CompCountGet]\n");
                if (_mCommunicator.ReceiveResponse(out recvStr))
                {
                    // Answers are split on commas. Field 1 echoes the command, field 2 carries the
                    // value, and the first character of field 3 is a status where 0 means success.
                    // For "[IS,CompCountGet,12,0]" the fields are "[IS", "CompCountGet", "12",
                    // "0]", so the status is "0" and compCount becomes 12.
                    recvArr = recvStr.Split(new char[] { ',' });
                    try
                    {
                        if (recvArr[1].Equals("CompCountGet") && Convert.ToInt32(recvArr[3].Substring(0, 1)) == 0)
                            compCount = Convert.ToInt32(recvArr[2]);
                        else
                            MessageBox.Show("Error in CompCountGet response message", "Error");
                    }
                    catch (Exception)
                    {
                        // A short or malformed answer throws inside the try. It is reported, and
                        // compCount stays 0, so no names or masks are asked for.
                        MessageBox.Show("Error in CompCountGet response message", "Error");
                    }
                    // The shared name array only grows. Counts at or below its current length
                    // reuse it, and the loops below read only the first compCount entries.
                    if (compCount > _mComponents.Length)
                        _mComponents = new string[compCount];
                    for (int i = 0; i < compCount; i++)
                    {
                        // Names are asked for by index from 0 to compCount − 1 and stored at the
                        // same index. The later mask query and grid row then use that same index.
                        _mCommunicator.SendCommand("[IS,CompNameGet," + i + "]\n");
                        if (_mCommunicator.ReceiveResponse(out recvStr))
                        {
                            recvArr = recvStr.Split(new char[] { ',' });
                            try
                            {
                                if (recvArr[1].Equals("CompNameGet") && Convert.ToInt32(recvArr[3].Substring(0, 1)) == 0)
                                    _mComponents.SetValue(recvArr[2], i);
                                else
                                    MessageBox.Show("Error in CompNameGet response message", "Error");
                            }
                            catch (Exception)
                            {
                                MessageBox.Show("Error in CompNameGet response message", "Error");
                            }
                        }
                    }
                    //
                    //Get System Log mask
                    //
                    _mCommunicator.SendCommand("[IS,SystemConLogMaskGet]\n");
                    // Grid rows are only built when this answer arrives. Without it the grid stays
                    // empty even though the names were read.
                    if (_mCommunicator.ReceiveResponse(out recvStr))
                    {
                        recvArr = recvStr.Split(new char[] { ',' });
                        try
                        {
                            // Unlike the count and name queries, this answer is checked only for
                            // the command name, not for a status field.
                            if (recvArr[1].Equals("SystemConLogMaskGet"))
                                _msystemConLogMask = Convert.ToInt32(recvArr[2]);
                            else
                                MessageBox.Show("Error in SystemConLogMaskGet response message", "Error");
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Error in SystemConLogMaskGet response message", "Error");
                        }
                        //
                        //Get each component's log Mask
                        //
                        for (int i = 0; i < compCount; i++)
                        {
                            // Each component's mask is asked for by name. A failed or empty reply
                            // leaves compLogMask at 0, so the row shows only the system-mask bits.
                            this._mCommunicator.SendCommand("[IS,CompConLogMaskGet," + _mComponents[i] + "]\n");
                            this._mCommunicator.ReceiveResponse(out recvStr);
                            int compLogMask = 0;
                            if (recvStr != null && recvStr != "")
                            {
                                recvArr = recvStr.Split(new char[] { ',' });
                                try
                                {
                                    compLogMask = Convert.ToInt32(recvArr[2]);
                                }
                                catch (Exception)
                                {
                                    MessageBox.Show("Error in CompConLogMaskGet response", "Error");
                                }
                            }
                            // Component i goes to row i + 1 because row 0 is the header.
                            lvLogSelect.Rows.Insert(i + 1);
                            lvLogSelect[i + 1, 0] = new SourceGrid.Cells.Cell(_mComponents[i]);
                            lvLogSelect[i + 1, 1] = new SourceGrid.Cells.CheckBox(null, (((compLogMask | _msystemConLogMask) & (int)LogMask.WARNING) == (int)LogMask.WARNING));
                            // Same rule as UpdateListView(string, int): checked from the combined
                            // masks, grey when the system mask alone sets the bit.
                            lvLogSelect[i + 1, 1].View = ((_msystemConLogMask & (int)LogMask.WARNING) == (int)LogMask.WARNING) ? _mdisabledCheckBoxView : _menabledCheckBoxView; 
                            
                            lvLogSelect[i + 1, 2] = new SourceGrid.Cells.CheckBox(null, ((compLogMask | _msystemConLogMask) & (int)LogMask.INTERFACE) == (int)LogMask.INTERFACE);
                            lvLogSelect[i + 1, 2].View = ((_msystemConLogMask & (int)LogMask.INTERFACE) == (int)LogMask.INTERFACE) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
                            
                            lvLogSelect[i + 1, 3] = new SourceGrid.Cells.CheckBox(null, ((compLogMask | _msystemConLogMask) & (int)LogMask.STATE) == (int)LogMask.STATE);
                            lvLogSelect[i + 1, 3].View = ((_msystemConLogMask & (int)LogMask.STATE) == (int)LogMask.STATE) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
                            
                            lvLogSelect[i + 1, 4] = new SourceGrid.Cells.CheckBox(null, ((compLogMask | _msystemConLogMask) & (int)LogMask.INFO) == (int)LogMask.INFO);
                            lvLogSelect[i + 1, 4].View = ((_msystemConLogMask & (int)LogMask.INFO) == (int)LogMask.INFO) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
                            
                            lvLogSelect[i + 1, 5] = new SourceGrid.Cells.CheckBox(null, ((compLogMask | _msystemConLogMask) & (int)LogMask.EVENTIN) == (int)LogMask.EVENTIN);
                            lvLogSelect[i + 1, 5].View = ((_msystemConLogMask & (int)LogMask.EVENTIN) == (int)LogMask.EVENTIN) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
                            
                            lvLogSelect[i + 1, 6] = new SourceGrid.Cells.CheckBox(null, ((compLogMask | _msystemConLogMask) & (int)LogMask.EVENTOUT) == (int)LogMask.EVENTOUT);
                            lvLogSelect[i + 1, 6].View = ((_msystemConLogMask & (int)LogMask.EVENTOUT) == (int)LogMask.EVENTOUT) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
                            
                            lvLogSelect[i + 1, 7] = new SourceGrid.Cells.CheckBox(null, ((compLogMask | _msystemConLogMask) & (int)LogMask.EVENTIN_HIFREQ) == (int)LogMask.EVENTIN_HIFREQ);
                            lvLogSelect[i + 1, 7].View = ((_msystemConLogMask & (int)LogMask.EVENTIN_HIFREQ) == (int)LogMask.EVENTIN_HIFREQ) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
                           
                            lvLogSelect[i + 1, 8] = new SourceGrid.Cells.CheckBox(null, ((compLogMask | _msystemConLogMask) & (int)LogMask.EVENTOUT_HIFREQ) == (int)LogMask.EVENTOUT_HIFREQ);
                            lvLogSelect[i + 1, 8].View = ((_msystemConLogMask & (int)LogMask.EVENTOUT_HIFREQ) == (int)LogMask.EVENTOUT_HIFREQ) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
                            
                            lvLogSelect[i + 1, 9] = new SourceGrid.Cells.CheckBox(null, ((compLogMask | _msystemConLogMask) & (int)LogMask.FREE1) == (int)LogMask.FREE1);
                            lvLogSelect[i + 1, 9].View = ((_msystemConLogMask & (int)LogMask.FREE1) == (int)LogMask.FREE1) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
                            
                            lvLogSelect[i + 1, 10] = new SourceGrid.Cells.CheckBox(null, ((compLogMask | _msystemConLogMask) & (int)LogMask.FREE2) == (int)LogMask.FREE2);
                            lvLogSelect[i + 1, 10].View = ((_msystemConLogMask & (int)LogMask.FREE2) == (int)LogMask.FREE2) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
                            
                            lvLogSelect[i + 1, 11] = new SourceGrid.Cells.CheckBox(null, ((compLogMask | _msystemConLogMask) & (int)LogMask.FREE3) == (int)LogMask.FREE3);
                            lvLogSelect[i + 1, 11].View = ((_msystemConLogMask & (int)LogMask.FREE3) == (int)LogMask.FREE3) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
                            
                            lvLogSelect[i + 1, 12] = new SourceGrid.Cells.CheckBox(null, ((compLogMask | _msystemConLogMask) & (int)LogMask.FREE4) == (int)LogMask.FREE4);
                            lvLogSelect[i + 1, 12].View = ((_msystemConLogMask & (int)LogMask.FREE4) == (int)LogMask.FREE4) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
                            
                            lvLogSelect[i + 1, 13] = new SourceGrid.Cells.CheckBox(null, ((compLogMask | _msystemConLogMask) & (int)LogMask.FREE5) == (int)LogMask.FREE5);
                            lvLogSelect[i + 1, 13].View = ((_msystemConLogMask & (int)LogMask.FREE5) == (int)LogMask.FREE5) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
                            
                            lvLogSelect[i + 1, 14] = new SourceGrid.Cells.CheckBox(null, ((compLogMask | _msystemConLogMask) & (int)LogMask.FREE6) == (int)LogMask.FREE6);
                            lvLogSelect[i + 1, 14].View = ((_msystemConLogMask & (int)LogMask.FREE6) == (int)LogMask.FREE6) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
                            
                            lvLogSelect[i + 1, 15] = new SourceGrid.Cells.CheckBox(null, ((compLogMask | _msystemConLogMask) & (int)LogMask.SPECIAL) == (int)LogMask.SPECIAL);
                            lvLogSelect[i + 1, 15].View = ((_msystemConLogMask & (int)LogMask.SPECIAL) == (int)LogMask.SPECIAL) ? _mdisabledCheckBoxView : _menabledCheckBoxView;
                            
                        }
                        Size s;
                        SourceGrid.Range r = new Range(0, 0, this.lvLogSelect.RowsCount - 1, this.lvLogSelect.ColumnsCount - 1);
                        s = lvLogSelect.RangeToSize(r);
                        _mlvWidth = s.Width + 24;
                        _mlvHeight = s.Height + 80;
                        // The form is resized to the grid plus the same padding used for a
                        // single-row update.
                        Size = new Size(_mlvWidth, _mlvHeight);
                        this.Refresh();
                    }
                }
                //
                //leave Service mode
                //
                _mCommunicator.SendCommand("[CL_SC,LeaveServiceMode]\n");
                // The modes are left in the reverse of the order they were entered:
                // service mode first, then master, even when a query above failed.
                if (!_mCommunicator.ReceiveResponse(out recvStr))
                {
                    MessageBox.Show("Could not leave Service mode", "Error");
                }
                //
                //leave Master mode
                //
                _mCommunicator.SendCommand("[CL_SC,ReleaseMaster]\n");
                if (!_mCommunicator.ReceiveResponse(out recvStr))
                {
                    MessageBox.Show("Could not release Master mode", "Error");
                    return;
                }
            }
            else
            {
                MessageBox.Show("Target is not connected", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
        }
        /// <summary>
        /// Intercepts two window messages. For 0x10 the form disconnects, hides and refreshes
        /// _mParent, then returns before base.WndProc, so the default handling of that message does
        /// not run. For 0x18 it may connect automatically and then lets the default handling run.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x10)
            {
                if (_mCommunicator.Connected)
                {
                    _mCommunicator.Disconnect();
                    ShowConnectStatus(false);
                }
                this.Hide();
                ((Form)_mParent).Refresh();
                return;
            }
            else if (m.Msg == 0x18)
            {
                // Auto-connect needs a non-empty host name, a positive port and the AutoConnect
                // setting all at once.
                if (preferences.Hostname.Length > 0 && preferences.Port > 0 &&
                    preferences.AutoConnect)
                {
                    if (_mCommunicator.Connect(preferences.Hostname, preferences.Port,
                        preferences.Server))
                    {
                        // The status is shown from Connected as read after the half-second pause,
                        // not from Connect's return value.
                        System.Threading.Thread.Sleep(500);
                        ShowConnectStatus(_mCommunicator.Connected);
                        UpdateListView();
                    }
                }
            }
            base.WndProc(ref m);
        }
        /// <summary>
        /// Writes one component's log mask to the target from the current checkbox states of its
        /// row, then redraws the row from the mask the target reports back. A call from a non-UI
        /// thread is queued to the UI thread instead.
        /// </summary>
        private void SetSelectedPosition(Position p, bool enable)
        {

            if (this.InvokeRequired)
            {
                SetSelectedPositionCallback d = new SetSelectedPositionCallback(SetSelectedPosition);
                try
                {
                    // BeginInvoke returns without waiting. Any exception it throws is ignored, and
                    // that change is then never sent.
                    this.BeginInvoke(d, new object[] { p, enable });
                }
                catch (Exception)
                {
                }
            }
            else
            {
                string comp = (string)lvLogSelect[p.Row, 0].Value;
                // Every flag checkbox in the row is read, not only the clicked one. Each checked
                // box adds its bit: Warning and State checked gives 0x1 | 0x100 = 257. Checked
                // cells forced on by the system mask are included too.
                ushort logMask = (ushort)(((bool)lvLogSelect[p.Row, 5].Value == true ? (int)LogMask.EVENTIN : 0) |
                                    ((bool)lvLogSelect[p.Row, 7].Value == true ? (int)LogMask.EVENTIN_HIFREQ : 0) |
                                    ((bool)lvLogSelect[p.Row, 6].Value == true ? (int)LogMask.EVENTOUT : 0) |
                                    ((bool)lvLogSelect[p.Row, 8].Value == true ? (int)LogMask.EVENTOUT_HIFREQ : 0) |
                                    ((bool)lvLogSelect[p.Row, 9].Value == true ? (int)LogMask.FREE1 : 0) |
                                    ((bool)lvLogSelect[p.Row, 10].Value == true ? (int)LogMask.FREE2 : 0) |
                                    ((bool)lvLogSelect[p.Row, 11].Value == true ? (int)LogMask.FREE3 : 0) |
                                    ((bool)lvLogSelect[p.Row, 12].Value == true ? (int)LogMask.FREE4 : 0) |
                                    ((bool)lvLogSelect[p.Row, 13].Value == true ? (int)LogMask.FREE5 : 0) |
                                    ((bool)lvLogSelect[p.Row, 14].Value == true ? (int)LogMask.FREE6 : 0) |
                                    ((bool)lvLogSelect[p.Row, 4].Value == true ? (int)LogMask.INFO : 0) |
                                    ((bool)lvLogSelect[p.Row, 2].Value == true ? (int)LogMask.INTERFACE : 0) |
                                    ((bool)lvLogSelect[p.Row, 15].Value == true ? (int)LogMask.SPECIAL : 0) |
                                    ((bool)lvLogSelect[p.Row, 3].Value == true ? (int)LogMask.STATE : 0) |
                                    ((bool)lvLogSelect[p.Row, 1].Value == true ? (int)LogMask.WARNING : 0));
                string recvStr = null;
                if (_mCommunicator.Connected)
                {
                    // The mask is sent in decimal after a comma and a space, for example
                    // "[IS,CompConLogMaskSet,Name, 257]".
                    this._mCommunicator.SendCommand("[IS,CompConLogMaskSet," 
                        + comp + ", " + logMask + "]\n");
                    if (this._mCommunicator.ReceiveResponse(out recvStr))
                    {
                        // The read-back goes through the same reply parsing as UpdateListView():
                        // the mask comes from field 2, and a malformed reply leaves newLogMask at
                        // 0.
                        this._mCommunicator.SendCommand("[IS,CompConLogMaskGet,"
                                        + comp + ", " + logMask + "]\n");
                        if (this._mCommunicator.ReceiveResponse(out recvStr) && recvStr != null)
                        {
                            int newLogMask = 0;
                            if (recvStr != null)
                            {
                                string[] recvArr = recvStr.Split(new char[] { ',' });
                                try
                                {
                                    newLogMask = Convert.ToInt32(recvArr[2]);
                                }
                                catch (Exception)
                                {
                                    MessageBox.Show("Error in CompConLogMaskGet response", "Error");
                                }
                            }
                            // The row is redrawn from the value the target returned, so the grid
                            // shows the target's state rather than the clicked values.
                            UpdateListView(comp, newLogMask);
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Target is not connected", "Warning", MessageBoxButtons.OK,
                        MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                }
            }
        }
        /// <summary>
        /// Disconnects when the window closes, and shows the state Connected reports afterwards.
        /// </summary>
        private void LogSelectForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            this._mCommunicator.Disconnect();
            ShowConnectStatus(this._mCommunicator.Connected);
        }
        private void LogSelectForm_VisibleChanged(object sender, EventArgs e)
        {
        }
        private void toolStripBtnSettings_Click(object sender, EventArgs e)
        {
            preferences.ShowDialog();
        }
        /// <summary>
        /// Toggles the connection. A successful connect is followed by a full grid load. A
        /// disconnect only changes the status display and leaves the rows in place, disabled.
        /// </summary>
        private void toolStripBtnConnect_Click(object sender, EventArgs e)
        {
            if ( _mCommunicator.Connected == false )
            {
                if (_mCommunicator.Connect(preferences.Hostname, preferences.Port,preferences.Server ) )
                {
                    System.Threading.Thread.Sleep(500);
                    ShowConnectStatus(_mCommunicator.Connected);
                    UpdateListView();
                }
            }
            else
            { 
                _mCommunicator.Disconnect();
                ShowConnectStatus(false);
            }
        }

        /// <summary>
        /// Sets the connect icon, status text and grid enabled state together. The grid is
        /// clickable only while connected, so checkbox clicks, and the commands they send, happen
        /// only while connected.
        /// </summary>
        private void ShowConnectStatus(bool connected)
        {
            if (connected)
            {
                this.toolStripBtnConnect.Image = Resources.connect_icon;
                this.statusStripStatusConnection.Text = "Connected";
                this.lvLogSelect.Enabled = true;
            }
            else
            {
                this.toolStripBtnConnect.Image = Resources.disconnect_icon;
                this.statusStripStatusConnection.Text = "Disconnected";
                this.lvLogSelect.Enabled = false;
            }
        }
        
    }
}
