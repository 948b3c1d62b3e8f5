/*
 * Models one part of an Excel formula as a tree node: a function, operator, argument or cell
 * reference, whose children are the list's own items. Constructors build each kind of node, and
 * AddAndUpdateInfo attaches function arguments in order. Once a tree is built, FillFormulaText
 * rebuilds formula and binary operator text from the children upward, FillValue evaluates each
 * node through the Excel application, and FillHighlightIndex records where each node's text sits
 * inside its ancestor's text. Drill-down merges another tree's first child under a reference node
 * and shades it; DrillUp clears it again. COM objects obtained here are released in finally
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using IxreLio.Common.Errors;
using IxreLio.Common.Util;
using IxreLio.Excel.Selection;
using IxreLio.Common.UI;

using Range = Microsoft.Office.Interop.Excel.Range;

namespace IxreLio.Excel.Tracing.FormulaAudit {
   /// <summary>
   /// Because the node is a List of its children, Count, indexing and foreach all act on the direct
   /// children, while Parent points back up.
   /// </summary>
   internal class FormulaTreeNode : List<FormulaTreeNode> {
      /// <summary>
      /// Raw text without Prefix; the Text getter joins the two, and a null Prefix simply adds
      /// nothing.
      /// </summary>
      private string _text;

      public FormulaTreeNode Parent { get; private set; } = null;

      // Location of the node in the spreadsheet.
      public ExcelItem Location { get; private set; } = null;
      public Bitmap Image { get; private set; } = null;
      /// <summary>
      /// Only set for Function nodes; elsewhere it is null, so AddAndUpdateInfo then gives children
      /// a null Information.
      /// </summary>
      private FormulaData Data { get; } = null;


      // Basic information about the node.
      public bool IsRoot { get; private set; } = false;

      public string DrillDownFormula { get; private set; } = null;
      /// <summary>
      /// Null when the node cannot drill down; otherwise the label flips with IsDrilledDown.
      /// </summary>
      public string DrillDownText => CanDrillDown ? IsDrilledDown ? "Drill up" : "Drill down" : null;
      public bool CanDrillDown { get; private set; } = false;
      public bool IsDrilledDown { get; private set; } = false;

      // Text shown for the node.
      public string DisplayText { get; set; } = null;

      public string Information { get; private set; } = null;
      public string Value { get; private set; } = null;
      public string Address { get; set; } = null;

      public bool HasChildren => Count > 0;

      public string Text {
         get => Prefix + _text;
         set => _text = value;
      }

      public bool HasPrefix => !String.IsNullOrEmpty(Prefix);
      public string Prefix { get; set; } = null;

      public bool HasText => !String.IsNullOrEmpty(Text);

      // Where to find each node inside of the root Text variable.
      internal int TextStart { get; private set; }
      /// <summary>
      /// Gives -1 rather than 0 when there is no text.
      /// </summary>
      internal int TextLength => HasText ? Text.Length : -1;

      // Location based properties
      public FormulaTreeNodeType Type { get; private set; } = FormulaTreeNodeType.Other;

      public bool HasLocation => Location != null;

      /// <summary>
      /// An operator node counts as binary only with exactly two children; with any other count,
      /// FillFormulaText leaves its text and display text unchanged.
      /// </summary>
      public bool IsBinary => (Type == FormulaTreeNodeType.Operation ||
                               Type == FormulaTreeNodeType.Logical)
                              && Count == 2;

      public bool HasCustomColor { get; private set; } = false;
      /// <summary>
      /// SetMergeDownColor reads only the red part of this colour to pick a grey shade.
      /// </summary>
      public Color RowColor { get; private set; } = Color.FromArgb(240, 240, 240);
      public Color FontColor { get; private set; } = Color.Black;

      // Constructors (Used for building different types of nodes).
      internal FormulaTreeNode(FormulaTreeNode parent,
         string displayText, string value, string text,
         FormulaTreeNodeType type = FormulaTreeNodeType.Other) {

         Parent = parent;

         DisplayText = displayText;
         Text = text;
         Value = value;
         Type = type;

         if (type == FormulaTreeNodeType.Function) {
            // The argument descriptions are looked up from the function text and then handed out
            // one at a time by AddAndUpdateInfo.
            Data = FormulaDataController.Get(text);

            Image = VVImages.FormulaIcon;

            // The "(...)" marker goes into DisplayText only, so Text stays usable for evaluation
            // and highlighting.
            DisplayText += "(...)";
         } else {
            Image = VVImages.FormulaArgumentIcon;
         }
      }

      internal FormulaTreeNode(FormulaTreeNode parent, string displayText, string value, FormulaTreeNodeType type) {

         Parent = parent;

         DisplayText = displayText;
         Value = value;
         // The value also serves as the text, so FillValue evaluates it and FillHighlightIndex
         // searches for it.
         Text = value;
         Type = type;

         Image = VVImages.FormulaArgumentIcon;
      }

      internal FormulaTreeNode(FormulaTreeNode parent, string operand) {

         Parent = parent;

         // Trim only affects the display, so " + " shows as "x+y"; the switch below compares the
         // untrimmed operand.
         DisplayText = "x" + operand.Trim() + "y";
         Text = operand;
         Type = FormulaTreeNodeType.Operation;

         // Only the six listed one-character operators get an arithmetic or concatenation icon;
         // anything else, such as "<>" or ">=", turns the node into a Logical node.
         switch (operand) {
            case "+":
               Image = VVImages.OperatorAddIcon;
               break;
            case "-":
               Image = VVImages.OperatorSubtractIcon;
               break;
            case "/":
               Image = VVImages.OperatorDivideIcon;
               break;
            case "*":
               Image = VVImages.OperatorMultiplyIcon;
               break;
            case "^":
               Image = VVImages.OperatorPowerIcon;
               break;
            case "&":
               Image = VVImages.OperatorAndIcon;
               break;
            default:
               // It's some other type of operator. Logical likely.
               Type = FormulaTreeNodeType.Logical;
               Image = VVImages.FormulaIcon;
               break;
         }
      }

      internal FormulaTreeNode(Range cell, Worksheet ws,
         string formula, string value,
         bool root = false) {

         IsRoot = root;
         DisplayText = cell.get_Address(ReferenceStyle: XlReferenceStyle.xlA1);
         Value = value;
         Text = formula;

         // The reference node gets a Location at once, so HasLocation is true before FillValue
         // runs.
         Location = new ExcelItem(cell, ws, null);

         Type = FormulaTreeNodeType.Reference;
         Image = VVImages.CellIcon;
      }

      /// <summary>
      /// Copies the node's own fields but not Data, IsDrilledDown or the custom colours, which keep
      /// their defaults; children are copied only when deepCopy is true.
      /// </summary>
      internal FormulaTreeNode(FormulaTreeNode copy, bool deepCopy = false) {
         Parent = copy.Parent;

         DisplayText = copy.DisplayText;
         Information = copy.Information;
         Value = copy.Value;
         Address = copy.Address;

         // Reads _text rather than Text, because Prefix is copied on its own further down and
         // would otherwise appear twice.
         Text = copy._text;
         Type = copy.Type;
         Location = copy.Location;

         TextStart = copy.TextStart;
         Image = copy.Image;

         CanDrillDown = copy.CanDrillDown;
         DrillDownFormula = copy.DrillDownFormula;
         IsRoot = copy.IsRoot;
         Prefix = copy.Prefix;

         if (deepCopy) {
            foreach (var child in copy) {
               // Each copied child is re-pointed at this copy through the initializer, which runs
               // after the constructor has set Parent from the original.
               Add(new FormulaTreeNode(child, true) { Parent = this });
            }
         }
      }

      /// <summary>
      /// Children must be added in argument order, because each call takes the next argument
      /// description from Data; a null child is skipped and takes none.
      /// </summary>
      public void AddAndUpdateInfo(FormulaTreeNode child) {
         if (child == null) {
            return;
         }

         Add(child);
         child.Information = Data?.GetNextArgument();
      }

      internal void MakeRoot(ExcelItem source) {
         // The root gets its own ExcelItem built from the source rather than sharing the source
         // object.
         Location = new ExcelItem(source);
         Address = Location.RangeAddress;
         DisplayText = source.CellAddress;

         IsRoot = true;
         Type = FormulaTreeNodeType.Reference;
      }

      // Fix the highlighting so that the merge down only highlights the actual reference that was drilled into.
      internal void MergeDrillDown(FormulaTreeNode root) {
         // The highlighting and colour are applied to the whole merged tree before its top node's
         // children are moved under this node.
         IsDrilledDown = true;

         FixMergeDownHighlighting(root, this);
         SetMergeDownColor(root, this);

         // Takes the icon of the drilled formula's top node so the row shows what the cell
         // contains.
         Image = root[0].Image;

         foreach (var child in root[0]) {
            Add(child);
         }
      }

      private void FixMergeDownHighlighting(FormulaTreeNode node, FormulaTreeNode root) {
         node.TextStart = root.TextStart;
         node.Text = root.Text;

         foreach (var child in node) {
            FixMergeDownHighlighting(child, root);
         }
      }

      /// <summary>
      /// Changes the way the node looks so that you can tell it is a child of the root it was drill dropped from.
      /// </summary>
      /// <param name="node"></param>
      /// <param name="root"></param>
      private void SetMergeDownColor(FormulaTreeNode node, FormulaTreeNode root) {
         // Every node in the merged tree gets the same shade, taken from this node's colour: with
         // the default red of 240 the shade is 230 with black text, and a node merged inside an
         // earlier merge is darker again, such as 220.
         node.HasCustomColor = true;

         var red = root.RowColor.R;
         var shade = red;

         // The text colour is chosen from the shade before the 10 is subtracted, so a red of 150
         // gives white text on a shade of 140.
         var textColor = shade <= 150 ? Color.White : Color.Black;

         // A red of 0 stays at 0 rather than going negative.
         if (red > 0) {
            shade -= 10;
         }

         node.RowColor = Color.FromArgb(shade, shade, shade);
         node.FontColor = textColor;

         foreach (var child in node) {
            SetMergeDownColor(child, root);
         }
      }

      internal void DrillUp() {
         IsDrilledDown = false;
         // Removes every child of this node, not only the merged ones.
         Clear();
         Image = VVImages.CellIcon;
      }

      /// <summary>
      /// Creates text showing the formula for everything under this node.
      /// </summary>
      internal void FillFormulaText() {
         // Only Formula, Operation and Logical nodes are rebuilt; the text of every other type is
         // left as it is.
         switch (Type) {
            case FormulaTreeNodeType.Formula: {
                  // For Text "SUM" with children "A1" and "B2" this builds "SUM(A1,B2)", with the
                  // trailing comma dropped; with no children it builds "SUM()".
                  string formulaText = this.Text + "(";
                  int argumentCount = 0;
                  foreach (var child in this) {
                     child.FillFormulaText();

                     formulaText += child.Text + ",";
                     argumentCount++;
                  }

                  if (formulaText.Length > 0) {
                     if (argumentCount > 0) {
                        this.Text = formulaText.Remove(formulaText.Length - 1) + ")";
                     } else {
                        this.Text = formulaText + ")";
                     }
                  }
                  break;
               }
            case FormulaTreeNodeType.Operation:
            case FormulaTreeNodeType.Logical:
               if (IsBinary) {
                  foreach (var child in this) {
                     child.FillFormulaText();
                  }

                  var left = this[0];
                  var right = this[1];

                  // The operator is _text: Text begins with the prefix of a unary operation (e.g. "-" of "-(A1+B1)")
                  DisplayText = "(" + left.DisplayText + _text.Trim() + right.DisplayText + ")";
                  // Setting Text stores the result in _text, so for operands "A1" and "B1" with
                  // "+" both _text and the wrapped line below see "A1+B1".
                  Text = left.Text + _text.Trim() + right.Text;

                  // We will want parenthesis here if we are actually showing the children.
                  // There is a root node that the children shouldn't be in parenthesis for.
                  if (Parent != null && Parent.Parent != null) {
                     Text = "(" + _text + ")";
                  }
               }

               break;
         }
      }

      internal void FillValue() {
         // An Empty node is skipped together with its whole subtree.
         if (Type == FormulaTreeNodeType.Empty) {
            return;
         }

         // Children are evaluated first, so every child has a value and location before this node
         // is evaluated.
         foreach (var child in this) {
            child.FillValue();
         }

         // Get the results of running each value
         bool releaseExcel = false;
         var excel = ExcelUtil.GetExcelApp(out releaseExcel);

         try {
            // The unprefixed text decides whether the node points at a range; the prefixed text is
            // evaluated separately so that, for example, a "-" prefix on A1 keeps A1's location
            // but shows the negated value.
            var locationPointer = excel?.Evaluate(_text);
            var formulaPointer = excel?.Evaluate(Text);

            if (COMUtil.IsRange(locationPointer)) {
               FillRange((Range)locationPointer);
            } else {
               Value = FormulaErrorController.GetValue(locationPointer);
            }

            if (HasPrefix) {
               Value = FormulaErrorController.GetValue(formulaPointer);
            }
         } catch (Exception ex) {
            ErrorLogger.LogError(ex, MethodSource.Excel, false, "FillValue");
         } finally {
            if (excel != null && releaseExcel) {
               Marshal.ReleaseComObject(excel);
            }
         }

         // Update the icons, now that we know more about them.
         if (HasLocation && Type != FormulaTreeNodeType.Function) {
            try {
               if (Location.CellCount == 1) {
                  Image = VVImages.CellIcon;
               } else {
                  Image = VVImages.RangeIcon;
               }
            } catch (Exception ex) {
               ErrorLogger.LogError(ex, MethodSource.Excel, false, "FillValue");
            }
         }
      }

      /// <summary>
      /// The range is released in the finally block along with its worksheet and the active sheet,
      /// so callers must not use it after this call.
      /// </summary>
      private void FillRange(Range range) {
         Worksheet ws = null;
         Worksheet activeSheet = ExcelUtil.GetWorksheet();
         try {
            ws = range?.Worksheet;
            if (ws == null) {
               return;
            }

            ExcelItem location = new ExcelItem(range, ws, null);

            // Only a single cell shows its displayed text; a multi-cell range shows "[Range]".
            Value = location.CellCount == 1 ? Convert.ToString(range.Text) : "[Range]";
            Address = location.CellAddress;
            try {
               // The address is prefixed with the quoted sheet name only when the range is on a
               // different sheet from the active one.
               if (!ws.Name.Equals(activeSheet?.Name)) {
                  Address = "'" + ws.Name + "'!" + Address;
               }
            } catch (Exception ex) {
               ErrorLogger.LogError(ex, MethodSource.Excel, false, "FillRange");
            }
            Location = location;


            // Make sure this node and not its parent gets the drill down text instead.
            if (location.CellCount == 1) {
               // Drill-down is offered only for a single cell that has a formula which is not
               // hidden.
               if (COMUtil.GetBoolFromDynamic(range.HasFormula) && !ExcelUtil.FormulaHidden(range)) {
                  CanDrillDown = true;
                  try {
                     DrillDownFormula = Convert.ToString(range.Formula);
                  } catch (Exception ex) {
                     ErrorLogger.LogError(ex, MethodSource.Excel, false, "FillRange");
                  }
               }
            }
         } catch (Exception ex) {
            ErrorLogger.LogError(ex, MethodSource.Excel, false, "FillRange");
         } finally {
            if (range != null) {
               Marshal.ReleaseComObject(range);
            }
            if (ws != null) {
               Marshal.ReleaseComObject(ws);
            }
            if (activeSheet != null) {
               Marshal.ReleaseComObject(activeSheet);
            }
         }
      }


      /// <summary>
      /// Setup document navigation by highlighted the relavant parts of the formula.
      /// </summary>
      internal void FillHighlightIndex(int start = 0) {
         // Leaf nodes have nothing to place, which ends the recursion.
         if (Count <= 0) {
            return;
         }

         // Function argument separators are variable and therefore unpredictable to match correctly.
         // They will need recursive matching.
         // This is why we re-initialize for each root function argument.
         if (Type == FormulaTreeNodeType.Function || Type == FormulaTreeNodeType.Logical) {
            // These nodes restart the search at the beginning of their own text instead of
            // carrying on from the offset passed in.
            start = 0;
         }

         // Offsets are measured in the nearest ancestor-or-self that is not an Operation, because
         // operator nodes have no text of their own to search in.
         var parent = GetNonOperationParent(this);

         foreach (var child in this) {
            if (parent.HasText && child.HasText) {
               // Record this node's position within its parent's text.
               start = parent.Text.IndexOf(child.Text, start);
               child.TextStart = start + parent.TextStart;
            }

            // Ignore operations, they get replaced by their operands.
            // This is much easier and more conistent to do than to make specialized expressions for each operator
            if (child.Type != FormulaTreeNodeType.Operation) {
               start = start + child.Text.Length;
            }

            // Recursive call on each child node.
            child.FillHighlightIndex(start);
         }
      }

      /// <summary>
      /// Follows first children down through Operation nodes; an operation with no children gives
      /// null, and a Logical node is returned as it is.
      /// </summary>
      internal FormulaTreeNode GetFirstOperand(FormulaTreeNode node = null) {
         if (node == null) {
            node = this;
         }

         if (node.Type == FormulaTreeNodeType.Operation) {
            if (node.Count > 0) {
               return GetFirstOperand(node[0]);
            }

            return null;
         }

         return node;
      }

      /// <summary>
      /// Follows second children down through Operation nodes and gives null when an operation has
      /// fewer than two children.
      /// </summary>
      internal FormulaTreeNode GetLastOperand(FormulaTreeNode node = null) {
         if (node == null) {
            node = this;
         }

         if (node.Type == FormulaTreeNodeType.Operation) {
            if (node.Count > 1) {
               return GetLastOperand(node[1]);
            }

            return null;
         }

         return node;
      }

      /// <summary>
      /// Gives null if every node up to the top is an Operation.
      /// </summary>
      private FormulaTreeNode GetNonOperationParent(FormulaTreeNode node) {
         if (node == null) {
            return null;
         }

         if (node.Type == FormulaTreeNodeType.Operation) {
            return GetNonOperationParent(node.Parent);
         }

         return node;
      }

      public override string ToString() {
         return $"{DisplayText} - {Text} - {Value} - {Count} - {Enum.GetName(typeof(FormulaTreeNodeType), Type)}";
      }

      internal void FillRootText() {
         if (!IsRoot || Count <= 0) {
            return;
         }

         // For example, a first child with text "A1+B1" makes the root text "=A1+B1".
         Text = "=" + this[0].Text;
      }

      /// <summary>
      /// Locations come in pre-order, each node before its descendants.
      /// </summary>
      internal List<ExcelItem> GetFlatMap() {
         var map = new List<ExcelItem>();

         if (HasLocation) {
            map.Add(Location);
         }

         foreach (FormulaTreeNode child in this) {
            map.AddRange(child.GetFlatMap());
         }

         return map;
      }

      /// <summary>
      /// Scrolls the active window to the right when the first child lies in the right half of the visible columns.
      /// Returns the number of columns scrolled, or -1 when nothing was scrolled.
      /// </summary>
      internal int ActivateRoot() {
         bool releaseExcel;
         var excel = ExcelUtil.GetExcelApp(out releaseExcel);
         Window window = null;
         Range visible = null;
         Range columns = null;

         try {
            // This check sits inside the try so that the Excel application is still released on
            // the early return.
            if (Count <= 0) {
               return -1;
            }

            window = excel.ActiveWindow;
            visible = window?.VisibleRange;
            columns = visible?.Columns;
            var columnCount = columns?.Count ?? 0;

            // The first child must have a Location; with 20 visible columns starting at column 1,
            // a child in column 15 gives 15 > 10, so the window scrolls by 5, while column 8 gives
            // -1.
            if (this[0].Location.Column - (visible?.Column ?? 1) + 1 <= columnCount / 2) {
               return -1;
            }

            var scroll = columnCount / 4;
            window.SmallScroll(ToRight: scroll);
            return scroll;
         } finally {
            if (excel != null && releaseExcel) {
               Marshal.ReleaseComObject(excel);
            }
            if (window != null) {
               Marshal.ReleaseComObject(window);
            }
            if (visible != null) {
               Marshal.ReleaseComObject(visible);
            }
            if (columns != null) {
               Marshal.ReleaseComObject(columns);
            }
         }
      }

      /// <summary>
      /// A non-root node follows only its first child, so a non-root leaf gives null.
      /// </summary>
      internal string GetRootFormula() {
         if (IsRoot) {
            return Text;
         }

         // Only the first child is followed.
         foreach (var child in this) {
            return child.GetRootFormula();
         }

         return null;
      }
   }
}
