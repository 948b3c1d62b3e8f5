/*
 * Builds and drives the source picker of the reconnect page: a read-only text box with a range
 * link's address, or a chart drop-down with a Highlight button that lists the charts on a chosen
 * worksheet. RefreshLink must run first, because it stores the Updateable whose link type
 * GetControl and UpdateChartListToWorksheet read. GetControl creates the Highlight button, so the
 * chart layout exists only after it has been called. UpdateChartListToWorksheet reads the sheet's
 * shapes through Excel interop, keeps the valid charts in sorted order and preselects the one the
 * link currently uses. GetChartFromComboBox later hands that selection to the reconnect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using IxreLio.Common.Errors;
using IxreLio.Common.Links;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.UI;
using IxreLio.Common.UI.TaskPanes;
using IxreLio.Common.Util;

namespace IxreLio.Common.ExcelLinks.Reconnect.ReconnectOptions
{
    using Excel = Microsoft.Office.Interop.Excel;
    class ReconnectToFileSourceController
    {
        /// <summary>
        /// Created once per controller and reused by every GetControl call. Both start disabled;
        /// the combo is enabled only after a chart list has loaded.
        /// </summary>
        private readonly ComboBox ChartCombo;
        private readonly TextBox RangeTextBox;

        /// <summary>
        /// Set only by GetControl for chart links; read by the combo's selection handler and by
        /// UpdateChartListToWorksheet.
        /// </summary>
        private Button HighlightChartButton;
        private Updateable Updateable;

        internal ReconnectToFileSourceController()
        {
            ChartCombo = new ComboBox()
            {
                Dock = DockStyle.Fill,
                Enabled = false
            };
            // After a selection, focus moves to the Highlight button, which GetControl must
            // already have created.
            ChartCombo.SelectedIndexChanged += (s, e) =>
            {
                HighlightChartButton.Focus();
            };

            // Disabled, so it only displays the address; GetRangeAddress returns the link's stored
            // address, not this text.
            RangeTextBox = new TextBox
            {
                Dock = DockStyle.Fill,
                Enabled = false,
                Text = "No Address"
            };
        }

        /// <summary>
        /// Stores the link even when it has no Link, then syncs the display. For chart links this
        /// happens only when fromReconnect is set: the chart that is now the link's source is
        /// reselected in the list already loaded. For range links the text box always shows the
        /// link's address. Other types leave the controls unchanged.
        /// </summary>
        internal void RefreshLink(Updateable link, bool fromReconnect)
        {
            Updateable = link;

            if (link.Link == null) return;

            switch (Updateable.Link.Type)
            {
                case LinkType.Chart:
                    {
                        if (fromReconnect)
                        {
                            if (link.Link.Source == null) return;
                            UpdateChartComboSelectionToChart(link.Link.Source.ChartSource);
                        }
                    }
                    break;

                case LinkType.Range:
                    {
                        RangeTextBox.Text = link.Link.Address;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Selects the entry equal to target and falls back to the first entry when target is null
        /// or nothing matches; entries that are not ExportableChart are skipped. Example: with
        /// items [A, B, C] and target equal to C, the loop stops at i = 2; with no match, index
        /// stays 0.
        /// </summary>
        private void UpdateChartComboSelectionToChart(ExportableChart target)
        {
            if (ChartCombo == null) return;
            if (ChartCombo.Items == null) return;

            ChartCombo.SelectedIndex = 0;
            if (target == null) return;

            int index = 0;
            for (int i = 0; i < ChartCombo.Items.Count; i++)
            {
                var chart = ChartCombo.Items[i] as ExportableChart;
                if (chart == null || !chart.IsEqual(target)) continue;
                index = i;
                break;
            }

            ChartCombo.SelectedIndex = index;
        }

        /// <summary>
        /// For chart links, builds a fresh panel: the combo sits in a column that takes the
        /// remaining width and a new Highlight button in a 100-pixel column. Every other type gets
        /// the shared range text box. Each chart call replaces HighlightChartButton, so the focus
        /// handler targets the newest button.
        /// </summary>
        internal Control GetControl()
        {
            switch (Updateable.Link.Type)
            {
                case LinkType.Chart:
                    var container = new TableLayoutPanel
                    {
                        Dock = DockStyle.Fill,
                        RowCount = 1,
                        ColumnCount = 2,
                        AutoSize = true,
                        Padding = new Padding(0),
                        Margin = new Padding(0)
                    };
                    container.ColumnStyles.Clear();
                    container.ColumnStyles.Add(new ColumnStyle { SizeType = SizeType.Percent, Width = 100 });
                    container.ColumnStyles.Add(new ColumnStyle { SizeType = SizeType.Absolute, Width = 100 });

                    container.Controls.Add(ChartCombo, 0, 0);

                    HighlightChartButton = ButtonFactory.GetButton("Highlight", HighlightChartButton_Click, DockStyle.Right, 90);
                    container.Controls.Add(HighlightChartButton, 1, 0);
                    return container;

                default:
                    return RangeTextBox;
            }
        }

        private void HighlightChartButton_Click(object sender, EventArgs e)
        {
            // Does nothing when no chart is selected.
            GetChartFromComboBox()?.Activate(false, false);
        }

        /// <summary>
        /// Returns null when nothing is selected or the selected item is not an ExportableChart.
        /// </summary>
        internal ExportableChart GetChartFromComboBox()
        {
            if (ChartCombo.SelectedItem == null) return null;
            return ChartCombo.SelectedItem as ExportableChart;
        }

        internal string GetRangeAddress()
        {
            return Updateable?.Link?.Address;
        }

        /// <summary>
        /// Reloads the combo with one worksheet's charts and does nothing for non-chart links. The
        /// combo and the Highlight button stay disabled during the load. They are re-enabled only
        /// when at least one valid chart is found, so every early return leaves them disabled with
        /// a status text in the combo.
        /// </summary>
        internal void UpdateChartListToWorksheet(string workbookName, string worksheetName)
        {
            if (Updateable.Link.Type != LinkType.Chart)
            {
                return;
            }

            if (HighlightChartButton != null)
                HighlightChartButton.Enabled = false;

            Excel.Workbook wb = null;
            Excel.Worksheet ws = null;
            Excel.Shapes shapes = null;

            try
            {
                Cursor.Current = Cursors.WaitCursor;
                ChartCombo.Text = "Please wait, loading...";
                ChartCombo.Enabled = false;
                ChartCombo.Items.Clear();

                // Every Excel object taken here is released in the outer finally, including on
                // early returns.
                wb = ExcelUtil.GetWorkbook(workbookName);
                ws = ExcelUtil.GetWorksheet(worksheetName, wb.Name);
                if (ws == null) return;

                if (ws.Shapes == null || ws.Shapes.Count <= 0)
                {
                    ChartCombo.Text = "No Shapes in Worksheet.";
                    return;
                }

                shapes = ws.Shapes;
                if (shapes == null || shapes.Count <= 0)
                {
                    return;
                }

                // Each key joins row, column and the 1-based shape index. For example, a chart at
                // row 3, column 2 that is shape 5 gives "3_2_5". The index keeps keys unique,
                // because SortedDictionary.Add throws on a duplicate key; NaturalComparer sets the
                // order.
                SortedDictionary<string, ExportableChart> charts = new SortedDictionary<string, ExportableChart>(new Common.UI.NaturalComparer(SortOrder.Ascending));
                ExportableChart currentChart = null;

                // Shapes is a 1-based COM collection. A shape that throws is skipped by the inner
                // catch, and each shape reference is released in the inner finally.
                for (int i = 1; i <= shapes.Count; i++)
                {
                    Excel.Shape shape = null;
                    try
                    {
                        shape = shapes.Item(i);
                        if (shape == null) continue;
                        ExportableChart chart = new ExportableChart(shape, ws, wb, true);
                        if (chart == null) continue;
                        if (!chart.IsValid) continue;
                        string key = string.Format("{0}_{1}_{2}", chart.Row, chart.Column, i);
                        charts.Add(key, chart);

                        // Remembers the chart the link currently points at so it can be
                        // preselected; if several match, the last one wins.
                        if (Updateable.Link.IsSource(chart))
                        {
                            currentChart = chart;
                        }
                    }
                    catch
                    {
                        // do nothing - the shape is skipped
                    }
                    finally
                    {
                        if (shape != null) Marshal.ReleaseComObject(shape);
                    }
                }

                if (charts.Count <= 0)
                {
                    ChartCombo.Text = "No Shapes in Worksheet.";
                    return;
                }

                // Values come out in key order, so the combo lists the charts in the comparer's
                // order.
                ChartCombo.Items.AddRange(charts.Values.ToArray());
                ChartCombo.Enabled = true;
                HighlightChartButton.Enabled = true;
                // A null here (no chart matched the link) selects the first chart.
                UpdateChartComboSelectionToChart(currentChart);

                return;
            }
            catch (Exception e)
            {
                e.LogError();
                ChartCombo.Text = "Charts could not be loaded.";
                return;
            }
            finally
            {
                // Restores the cursor and releases the workbook, worksheet and shapes references
                // on every exit path.
                Cursor.Current = Cursors.Default;
                if (wb != null) Marshal.ReleaseComObject(wb);
                if (ws != null) Marshal.ReleaseComObject(ws);
                if (shapes != null) Marshal.ReleaseComObject(shapes);
            }
        }
    }
}
