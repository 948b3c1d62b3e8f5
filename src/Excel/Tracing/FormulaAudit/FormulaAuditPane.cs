/*
 * Shows one formula as text above a tree of its parsed parts and keeps the two in step. UpdateData
 * loads the text and a FormulaTreeNode tree, opens the top two levels, colors reference spans red
 * and refits the columns. Selecting a row underlines and greys that node's span in the text and
 * activates its location. The Drill button column parses the formula at a node's location and
 * merges it in under that node, or reverts it. Each node enumerates its own children, and the tree
 * getters and the recursive walks rely on that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BrightIdeasSoftware;
using Microsoft.Office.Interop.Excel;
using IxreLio.Common.UI.TaskPanes;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace IxreLio.Excel.Tracing.FormulaAudit
{
    public class FormulaAuditPane : JalmeRiaTaskPane
    {
        /// <summary>
        /// The formula last passed to UpdateData; GetFormulaStartIndex searches it for a node's
        /// text.
        /// </summary>
        private string _formula;

        private Button ExpandAllBtn;
        private TableLayoutPanel tableLayoutPanel1;
        private TreeListView FormulaTree;
        private OLVColumn ElementColumn;
        private OLVColumn InfoColumn;
        private OLVColumn RangeColumn;
        private OLVColumn ValueColumn;
        private Panel panel1;
        private RichTextBox FormulaText;
        private Button ContractAllBtn;
        private OLVColumn DrillColumn;
        /// <summary>
        /// A row gets an expander only when its model is a FormulaTreeNode that has children.
        /// </summary>
        private readonly TreeListView.CanExpandGetterDelegate CanExpandGetter = delegate (object x)
        {
            FormulaTreeNode node = x as FormulaTreeNode;
            return node != null && node.HasChildren;
        };

        /// <summary>
        /// A node enumerates its own children, so the node itself is handed back as the child
        /// collection; null means it has no children.
        /// </summary>
        private readonly TreeListView.ChildrenGetterDelegate ChildrenGetter = delegate (object x)
        {
            FormulaTreeNode node = x as FormulaTreeNode;
            if (node == null || !node.HasChildren) return null;
            return node;
        };

        /// <summary>
        /// For drillable nodes every cell's tooltip shows DrillDownFormula; other rows get no
        /// tooltip.
        /// </summary>
        private readonly CellToolTipGetterDelegate ToolTipGetter = delegate (OLVColumn col, object x)
        {
            FormulaTreeNode node = x as FormulaTreeNode;
            if (node == null || !node.CanDrillDown) return null;
            return node.DrillDownFormula;
        };

        public FormulaAuditPane()
        {
            this.InitializeComponent();

            this.FormulaTree.CanExpandGetter = this.CanExpandGetter;
            this.FormulaTree.ChildrenGetter = this.ChildrenGetter;
            this.FormulaTree.ExpandedObjects = this.FormulaTree.Roots;
            this.FormulaTree.CellToolTipGetter = this.ToolTipGetter;

            if (this.FormulaTree.AllColumns.Count > 0)
            {
                // Each row's icon comes from the node's Image property, shown in the first column.
                this.FormulaTree.AllColumns[0].ImageAspectName = "Image";
            }

            this.FormulaTree.Expanded += new EventHandler<TreeBranchExpandedEventArgs>(this.FormulaTree_Expanded);
            this.FormulaTree.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(this.FormulaTree_SelectionChanged);
            this.FormulaTree.FormatRow += new EventHandler<FormatRowEventArgs>(this.FormulaTree_FormatRow);
            this.Resize += new EventHandler(this.FormulaForm_ResizeEnd);
            this.FormulaTree.ButtonClick += new EventHandler<CellClickEventArgs>(this.FormulaTree_ButtonClick);

            ButtonFactory.ApplyStyle(this.ContractAllBtn);
            ButtonFactory.ApplyStyle(this.ExpandAllBtn);

        }

        /// <summary>
        /// Roots must be set before the expansion, which works on the loaded models. Highlighting
        /// starts from the tree's first child, so the tree needs at least one child. Resizing comes
        /// last so the widths fit the expanded rows.
        /// </summary>
        internal void UpdateData(string formula, FormulaTreeNode tree)
        {
            this._formula = formula;
            this.FormulaText.Text = formula;
            this.FormulaTree.Roots = tree;
            this.ExpandSecondLevelOnStart(tree);
            this.HighlightReferencesInText(tree[0]);
            this.AutoResize();
        }

        private void FormulaTree_ButtonClick(object sender, CellClickEventArgs e)
        {
            if (e.Item == null || e.Item.RowObject == null) return;

            FormulaTreeNode node = e.Item.RowObject as FormulaTreeNode;
            if (node == null) return;
            if (!node.CanDrillDown) return;

            // A second click reverts the drill: DrillUp resets the node, then the row is collapsed
            // and the tree rebuilt so the old rows go away.
            if (node.IsDrilledDown)
            {
                node.DrillUp();
                this.FormulaTree.Collapse(node);
                this.FormulaTree.RebuildAll(true);
            }
            else
            {
                Range sheetRange = Common.Util.ExcelUtil.GetRange(node.Location);

                try
                {
                    // Parses the formula of the cell the node points to. The tree is rebuilt
                    // before Expand so the merged children exist as rows that can be opened.
                    FormulaTreeNode drillDownTree = FormulaTraceController.ParseFormulaTree(sheetRange, true, false, false);

                    node.MergeDrillDown(drillDownTree);

                    this.FormulaTree.RebuildAll(true);
                    this.FormulaTree.Expand(node);
                }
                finally
                {
                    // Releases this code's COM reference to the range even when parsing or merging
                    // throws.
                    if (sheetRange != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(sheetRange);
                }
            }

            this.AutoResize();
        }

        /// <summary>
        /// Opens the tree's top-level nodes and their children, rebuilding after each step with
        /// expansion state kept; deeper levels stay closed.
        /// </summary>
        private void ExpandSecondLevelOnStart(FormulaTreeNode root)
        {
            foreach (FormulaTreeNode node in root)
            {
                this.FormulaTree.Expand(node);
                this.FormulaTree.RebuildAll(true);
                foreach (FormulaTreeNode grandchild in node)
                {
                    this.FormulaTree.Expand(grandchild);
                    this.FormulaTree.RebuildAll(true);
                }
            }
        }

        /// <summary>
        /// Walks depth-first over every descendant of parent and turns each Reference node's span
        /// red. A start or length of -1 marks a node with no place in the text, and that node is
        /// skipped.
        /// </summary>
        private void HighlightReferencesInText(FormulaTreeNode parent)
        {
            foreach (FormulaTreeNode node in parent)
            {
                if (node.Type == FormulaTreeNodeType.Reference)
                {
                    int start = node.TextStart;
                    int length = node.TextLength;
                    if (start > -1 && length > -1)
                    {
                        this.FormulaText.Select(node.TextStart, node.TextLength);
                        this.FormulaText.SelectionColor = System.Drawing.Color.FromArgb(230, 61, 66);
                        this.FormulaText.Update();
                    }
                }

                this.HighlightReferencesInText(node);
            }
        }

        private void FormulaForm_ResizeEnd(object sender, EventArgs e)
        {
            this.AutoResize();
        }

        private void FormulaTree_Expanded(object sender, TreeBranchExpandedEventArgs e)
        {
            this.AutoResize();
        }

        private void AutoResize()
        {
            this.FormulaTree.BeginUpdate();
            this.FormulaTree.AutoResizeColumns();
            this.FormulaTree.EndUpdate();
        }

        private void FormulaTree_FormatRow(object sender, FormatRowEventArgs e)
        {
            try
            {

                // Any cast or property failure is swallowed by the empty catch so row formatting
                // cannot throw. Rows without a custom color keep the alternating defaults.
                FormulaTreeNode node = (FormulaTreeNode)e.Model;

                if (node.HasCustomColor)
                {
                    e.Item.BackColor = node.RowColor;
                    e.Item.ForeColor = node.FontColor;
                }
            }
            catch
            {
            }
        }

        private void FormulaTree_SelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            try
            {
                OLVListItem listItem = ((TreeListView)sender).SelectedItem;
                // The current selection is still the previously highlighted span, so resetting its
                // font and back color here clears the old underline and grey before the new span
                // is marked.
                this.FormulaText.SelectionFont = this.FormulaText.Font;
                this.FormulaText.SelectionBackColor = System.Drawing.Color.Transparent;
                this.FormulaText.DeselectAll();
                this.FormulaText.Update();
                if (listItem != null)
                {
                    FormulaTreeNode node = (FormulaTreeNode)listItem.RowObject;
                    this.SelectFormula(node);
                    // Activates the node's location, if it has one, after its text is marked.
                    if (node.Location != null) node.Location.Activate(false, false);
                }
            }
            catch
            {
            }
        }

        private void SelectFormula(FormulaTreeNode node)
        {
            if (node != null)
            {
                // An operation's span runs from its first operand's start to its last operand's
                // end. In "=A1+B22", with A1 at 1 and B22 at 4 with length 3, the length is 3 + 4
                // - 1 = 6, which selects "A1+B22".
                if (node.Type == FormulaTreeNodeType.Operation)
                {
                    FormulaTreeNode first = node.GetFirstOperand(null);
                    FormulaTreeNode last = node.GetLastOperand(null);
                    if (first != null && last != null)
                    {
                        int start = first.TextStart;
                        int length = last.TextLength + last.TextStart - start;
                        this.SelectText(start, length);
                    }
                }
                else if (node.HasText)
                {
                    int start = node.TextStart;
                    int length = node.TextLength;
                    this.SelectText(start, length);
                }
            }
        }

        private void SelectText(int start, int length)
        {
            // A negative start or length means the node has no place in the text, so nothing is
            // marked.
            if (start > -1 && length > -1)
            {
                this.FormulaText.Select(start, length);
                this.FormulaText.SelectionFont = new System.Drawing.Font(this.FormulaText.Font, System.Drawing.FontStyle.Underline);
                this.FormulaText.SelectionBackColor = System.Drawing.Color.FromArgb(200, 200, 200);
                this.FormulaText.Update();
            }
        }

        /// <summary>
        /// Walks up the parents to the nearest Formula node that has text and returns where that
        /// text first occurs in _formula. Returns -1 when no ancestor qualifies or the text is not
        /// found.
        /// </summary>
        private int GetFormulaStartIndex(FormulaTreeNode node)
        {
            if (node != null)
            {
                if (node.Type == FormulaTreeNodeType.Formula &&
                    node.HasText)
                {
                    return this._formula.IndexOf(node.Text);
                }
                else
                {
                    return this.GetFormulaStartIndex(node.Parent);
                }
            }

            return -1;
        }

        private void ExpandAllBtn_Click(object sender, EventArgs e)
        {
            this.FormulaTree.ExpandAll();
        }

        private void CollapseAllBtn_Click(object sender, EventArgs e)
        {
            this.FormulaTree.CollapseAll();
            this.FormulaTree.Expand(this.FormulaTree.Roots);
        }

        /// <summary>
        /// Builds a three-row table: the read-only formula box on top, the tree filling most of the
        /// height, and a 36-pixel row holding the two 80-pixel buttons. The Drill column is drawn
        /// as buttons labelled from DrillDownText.
        /// </summary>
        private void InitializeComponent()
        {
            this.ExpandAllBtn = new Button();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.FormulaTree = new TreeListView();
            this.ElementColumn = new OLVColumn();
            this.InfoColumn = new OLVColumn();
            this.RangeColumn = new OLVColumn();
            this.DrillColumn = new OLVColumn();
            this.ValueColumn = new OLVColumn();
            this.panel1 = new Panel();
            this.FormulaText = new RichTextBox();
            this.ContractAllBtn = new Button();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.FormulaTree)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ExpandAllBtn
            // 
            this.ExpandAllBtn.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.ExpandAllBtn.Dock = DockStyle.Fill;
            this.ExpandAllBtn.FlatStyle = FlatStyle.Flat;
            this.ExpandAllBtn.ForeColor = System.Drawing.Color.Black;
            this.ExpandAllBtn.Location = new System.Drawing.Point(3, 363);
            this.ExpandAllBtn.Name = "ExpandAllBtn";
            this.ExpandAllBtn.Size = new System.Drawing.Size(74, 31);
            this.ExpandAllBtn.TabIndex = 6;
            this.ExpandAllBtn.Text = "Expand all";
            this.ExpandAllBtn.UseVisualStyleBackColor = false;
            this.ExpandAllBtn.Click += new EventHandler(this.ExpandAllBtn_Click);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.BackColor = System.Drawing.Color.White;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80f));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80f));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            this.tableLayoutPanel1.Controls.Add(this.FormulaTree, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.ExpandAllBtn, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.ContractAllBtn, 1, 2);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 16.30435f));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 83.69565f));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 36f));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(734, 397);
            this.tableLayoutPanel1.TabIndex = 3;
            // 
            // FormulaTree
            // 
            this.FormulaTree.AllColumns.Add(this.ElementColumn);
            this.FormulaTree.AllColumns.Add(this.InfoColumn);
            this.FormulaTree.AllColumns.Add(this.RangeColumn);
            this.FormulaTree.AllColumns.Add(this.DrillColumn);
            this.FormulaTree.AllColumns.Add(this.ValueColumn);
            this.FormulaTree.AlternateRowBackColor = System.Drawing.Color.FromArgb(252, 252, 252);
            this.FormulaTree.BorderStyle = BorderStyle.FixedSingle;
            this.FormulaTree.CellEditUseWholeCell = false;
            this.FormulaTree.Columns.AddRange(new ColumnHeader[] {
            this.ElementColumn,
            this.InfoColumn,
            this.RangeColumn,
            this.DrillColumn,
            this.ValueColumn});
            this.tableLayoutPanel1.SetColumnSpan(this.FormulaTree, 3);
            this.FormulaTree.Cursor = Cursors.Default;
            this.FormulaTree.Dock = DockStyle.Fill;
            this.FormulaTree.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormulaTree.ForeColor = System.Drawing.Color.Black;
            this.FormulaTree.FullRowSelect = true;
            this.FormulaTree.HideSelection = false;
            this.FormulaTree.Location = new System.Drawing.Point(3, 61);
            this.FormulaTree.MultiSelect = false;
            this.FormulaTree.Name = "FormulaTree";
            this.FormulaTree.ShowGroups = false;
            this.FormulaTree.Size = new System.Drawing.Size(728, 296);
            this.FormulaTree.TabIndex = 3;
            this.FormulaTree.UseAlternatingBackColors = true;
            this.FormulaTree.UseCompatibleStateImageBehavior = false;
            this.FormulaTree.View = View.Details;
            this.FormulaTree.VirtualMode = true;
            // 
            // ElementColumn
            // 
            this.ElementColumn.AspectName = "DisplayText";
            this.ElementColumn.Sortable = false;
            this.ElementColumn.Text = "Element";
            this.ElementColumn.Width = 100;
            // 
            // InfoColumn
            // 
            this.InfoColumn.AspectName = "Information";
            this.InfoColumn.Sortable = false;
            this.InfoColumn.Text = "Info";
            this.InfoColumn.Width = 100;
            // 
            // RangeColumn
            // 
            this.RangeColumn.AspectName = "Address";
            this.RangeColumn.Sortable = false;
            this.RangeColumn.Text = "Range";
            this.RangeColumn.Width = 100;
            // 
            // DrillColumn
            // 
            this.DrillColumn.AspectName = "DrillDownText";
            this.DrillColumn.ButtonSizing = OLVColumn.ButtonSizingMode.CellBounds;
            this.DrillColumn.IsButton = true;
            this.DrillColumn.Text = "Drill";
            // 
            // ValueColumn
            // 
            this.ValueColumn.AspectName = "Value";
            this.ValueColumn.FillsFreeSpace = true;
            this.ValueColumn.Sortable = false;
            this.ValueColumn.Text = "Value";
            this.ValueColumn.TextAlign = HorizontalAlignment.Right;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.BorderStyle = BorderStyle.FixedSingle;
            this.tableLayoutPanel1.SetColumnSpan(this.panel1, 3);
            this.panel1.Controls.Add(this.FormulaText);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new Padding(2);
            this.panel1.Size = new System.Drawing.Size(728, 52);
            this.panel1.TabIndex = 7;
            // 
            // FormulaText
            // 
            this.FormulaText.BackColor = System.Drawing.Color.White;
            this.FormulaText.BorderStyle = BorderStyle.None;
            this.FormulaText.Dock = DockStyle.Fill;
            this.FormulaText.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormulaText.Location = new System.Drawing.Point(2, 2);
            this.FormulaText.Name = "FormulaText";
            this.FormulaText.ReadOnly = true;
            this.FormulaText.Size = new System.Drawing.Size(722, 46);
            this.FormulaText.TabIndex = 4;
            this.FormulaText.Text = "";
            // 
            // ContractAllBtn
            // 
            this.ContractAllBtn.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.ContractAllBtn.Dock = DockStyle.Fill;
            this.ContractAllBtn.FlatStyle = FlatStyle.Flat;
            this.ContractAllBtn.ForeColor = System.Drawing.Color.Black;
            this.ContractAllBtn.Location = new System.Drawing.Point(83, 363);
            this.ContractAllBtn.Name = "ContractAllBtn";
            this.ContractAllBtn.Size = new System.Drawing.Size(74, 31);
            this.ContractAllBtn.TabIndex = 5;
            this.ContractAllBtn.Text = "Collapse All";
            this.ContractAllBtn.UseVisualStyleBackColor = false;
            this.ContractAllBtn.Click += new EventHandler(this.CollapseAllBtn_Click);
            // 
            // FormulaAuditPane
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.MinimumSize = new System.Drawing.Size(360, 300);
            this.Name = "FormulaAuditPane";
            this.Size = new System.Drawing.Size(734, 397);
            this.tableLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.FormulaTree)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
