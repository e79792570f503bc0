/*
 * Builds a log view around a LogDataSource. Filter buttons for each trace event type and a Clear
 * button send their changes to the data source, and a read-only grid is bound to it. The data
 * source's ListChanged event scrolls the grid to the newest row, and each grid selection change
 * fills the details box with the selected message. Setting MessageBus passes the bus straight to
 * the data source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.WinApp.Controls;
using SoltaNor.WinApp.Properties;

namespace SoltaNor.WinApp.Views
{
    /// <summary>
    /// Lists the messages of a message bus: a filter per message type, a table of the messages and
    /// the full text, location and data of the selected message.
    /// </summary>
    internal class LogList : Control
    {
        private readonly LogDataSource dataSource = new LogDataSource();
        private readonly DataGridView grid;
        private readonly TextBox details;

        public LogList()
        {
            dataSource.SyncControl = this;

            var toolStrip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.Top };
            AddFilterButton(toolStrip, TraceEventType.Error, Resources.img_Error);
            AddFilterButton(toolStrip, TraceEventType.Warning, Resources.img_Warning);
            AddFilterButton(toolStrip, TraceEventType.Information, Resources.img_Info);
            // The verbose image is an icon, so it is turned into a bitmap for the button.
            AddFilterButton(toolStrip, TraceEventType.Verbose, Resources.ico_Verbose.ToBitmap());
            toolStrip.Items.Add(new ToolStripSeparator());
            toolStrip.Items.Add(new ToolStripButton("Clear", Resources.img_Delete, (s, e) => dataSource.Clear()));

            grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AutoGenerateColumns = false,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false,
                BackgroundColor = SystemColors.Window,
            };
            // AutoGenerateColumns is off, so the grid shows only these five columns, each filled
            // from the bound item property named in DataPropertyName.
            grid.Columns.Add(new DataGridViewImageColumn { DataPropertyName = "TypIcon", Width = 24, HeaderText = "" });
            // "T" is the long time pattern, so the cell shows the time of day without the date.
            grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Time", HeaderText = "Time", Width = 70, DefaultCellStyle = { Format = "T" } });
            grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Id", HeaderText = "Id", Width = 40 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Source", HeaderText = "Source", Width = 80 });
            // The text column takes whatever width the four fixed columns leave.
            grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "FirstTextLine", HeaderText = "Text", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });
            grid.DataSource = dataSource;
            grid.SelectionChanged += GridSelectionChanged;
            dataSource.ListChanged += DataSourceListChanged;

            details = new TextBox { Dock = DockStyle.Bottom, Height = 40, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            var splitter = new Splitter { Dock = DockStyle.Bottom };

            // Docked controls are laid out starting from the one added last. The tool strip
            // therefore takes the top, the details box the bottom, the splitter sits above the
            // details, and the grid fills the rest.
            Controls.Add(grid);
            Controls.Add(splitter);
            Controls.Add(details);
            Controls.Add(toolStrip);
        }

        /// <summary>
        /// Sets the bus whose messages are listed, including the ones it has stored so far.
        /// </summary>
        public MessageBus MessageBus
        {
            get { return dataSource.MessageBus; }
            set { dataSource.MessageBus = value; }
        }

        private void AddFilterButton(ToolStrip toolStrip, TraceEventType type, Image image)
        {
            // Buttons start checked, so every type is listed at first, and each click toggles the
            // check.
            var button = new ToolStripButton(type.ToString(), image) { CheckOnClick = true, Checked = true };
            // Each change passes only the toggled type and its new checked state.
            button.CheckedChanged += (s, e) =>
                dataSource.AdjustFilter(new Dictionary<TraceEventType, bool> { { type, button.Checked } });
            toolStrip.Items.Add(button);
        }

        /// <summary>
        /// Keeps the newest message in sight.
        /// </summary>
        private void DataSourceListChanged(object sender, ListChangedEventArgs e)
        {
            // Only additions scroll the grid, while removals and resets leave the view where it
            // is.
            if (e.ListChangedType == ListChangedType.ItemAdded)
                ScrollToNewest();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Rows added while hidden were not scrolled to, so the grid catches up when the
            // control is shown again.
            if (Visible)
                ScrollToNewest();
        }

        private void ScrollToNewest()
        {
            // With 120 rows the first displayed row becomes 119. Without rows the index would be
            // -1, and without a handle or while hidden the scroll waits for OnVisibleChanged.
            if (grid.RowCount > 0 && grid.IsHandleCreated && grid.Visible)
                grid.FirstDisplayedScrollingRowIndex = grid.RowCount - 1;
        }

        private void GridSelectionChanged(object sender, EventArgs e)
        {
            // CurrentRow is null when the grid has no rows, and the details are then cleared.
            var msg = grid.CurrentRow != null ? grid.CurrentRow.DataBoundItem as LogMessageWrapper : null;
            if (msg == null)
            {
                details.Text = "";
                return;
            }
            // The location line appears only when the message has a location.
            details.Text = msg.Text + Environment.NewLine
                + (msg.Location != null ? Resources.Location + ": " + msg.Location + Environment.NewLine : "")
                + msg.DataText;
        }
    }
}
