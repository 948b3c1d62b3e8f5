/*
 * Turns an XLParser parse tree of a cell's formula into a FormulaTreeNode tree, and can copy such
 * a tree into a fresh one rooted at the cell. CreateTree builds the root for the cell, lets
 * FillTree walk the parse tree recursively, and then runs the text, highlight and value passes in
 * a fixed order. FillTree turns function calls and most operators into inner nodes whose children
 * come from their arguments. Cell references, ranges, names, constants and empty arguments become
 * leaves, and comparison and range operators go through GetBinaryOperation. In drill-down mode,
 * unqualified cell and range references get the root cell's sheet as a prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Irony.Parsing;
using Microsoft.Office.Interop.Excel;
using IxreLio.Common.Util;
using IxreLio.Excel.Selection;
using XLParser;

namespace IxreLio.Excel.Tracing.FormulaAudit
{
    internal static class FormulaTreeParser
    {
        /// <summary>
        /// Operators built by GetBinaryOperation; ':' is the range operator and becomes a single
        /// reference node instead of an operator node.
        /// </summary>
        private static readonly string[] LogicalOperators = {":", "<", ">", "=", "<>", "<=", ">="};

        /// <summary>
        /// The root node carries the cell, its sheet, formula and value. After FillTree the passes
        /// run in this order: formula text for the nodes enumerated from the root, root text,
        /// highlight indices starting at 0, then values.
        /// </summary>
        internal static FormulaTreeNode CreateTree(Range cell, string value, string formula, ParseTreeNode tree, bool isDrillDown)
        {
            Worksheet ws = null;
            try
            {
                ws = cell.Worksheet;
                if (ws == null)
                {
                    return null;
                }
                var root = new FormulaTreeNode(cell, ws, formula, value, true);
                FillTree(ref root, tree, isDrillDown, ws.Name);
                foreach (var child in root) child.FillFormulaText();
                root.FillRootText();
                root.FillHighlightIndex(0);
                foreach (var child in root) child.FillValue();
                return root;
            }
            finally
            {
                // Only the worksheet COM object is released here; the cell range stays with the
                // caller.
                if (ws != null) Marshal.ReleaseComObject(ws);
            }
        }

        private static bool IsLogicalOperator(string name)
        {
            // A null or empty name is never treated as an operator.
            if (string.IsNullOrEmpty(name)) return false;
            return LogicalOperators.Contains(name);
        }

        private static void FillTree(ref FormulaTreeNode root, ParseTreeNode tree, bool isDrillDown, string rootSheet)
        {
            var type = ExcelFormulaParser.Type(tree);
            FormulaTreeNode element;
            // XLParser reports operators as functions too, so this branch covers both function
            // calls and operations.
            if (ExcelFormulaParser.IsFunction(tree))
            {
                var functionElement = ExcelFormulaParser.GetFunction(tree);
                var arguments = ExcelFormulaParser.GetFunctionArguments(tree);
                var continueToNextLoop = true;
                if (ExcelFormulaParser.IsOperation(tree))
                {
                    // Percent is postfix and becomes one leaf made of the operand token plus '%',
                    // e.g. '50%'; its operand is not parsed further.
                    if (functionElement.Equals("%"))
                    {
                        var formulaText = tree.ChildNodes[0].ChildNodes[0].FindTokenAndGetText() + functionElement;
                        element = new FormulaTreeNode(root, formulaText, formulaText, FormulaTreeNodeType.Other);
                        continueToNextLoop = false;
                    }
                    else
                    {
                        var isLogicalOperator = IsLogicalOperator(functionElement);
                        // Comparison and range operations are fully built by GetBinaryOperation,
                        // so their arguments are not walked again below.
                        continueToNextLoop = !isLogicalOperator;
                        if (isLogicalOperator)
                        {
                            element = GetBinaryOperation(root, arguments, functionElement, isDrillDown, rootSheet);
                        }
                        else
                        {
                            // A two-child operation whose first child is the operator token is a
                            // prefix unary operator; e.g. '-A1' gives formulaText '-A1' and
                            // operand 'A1'.
                            if (tree.ChildNodes.Count == 2 && tree.ChildNodes[0].FindTokenAndGetText().Equals(functionElement))
                            {
                                // for unary operators that come *before* the operand (e.g. "-A1", "+B1" etc.) 
                                var operand = tree.ChildNodes[1].FindTokenAndGetText();
                                var formulaText = functionElement + operand;
                                var operationElement = new FormulaTreeNode(root, formulaText, operand, FormulaTreeNodeType.Other)
                                {
                                    Prefix = functionElement
                                };

                                // The operand is parsed into a temporary node, and its first child
                                // is then rebuilt with the prefix and added directly to root, so
                                // no separate operator node appears. If the operand produced
                                // nothing, nothing is added.
                                FillTree(ref operationElement, tree.ChildNodes[1], isDrillDown, rootSheet);
                                if (operationElement.Count <= 0) return;
                                var rootElement = new FormulaTreeNode(operationElement[0], true)
                                {
                                    Prefix = functionElement,
                                    DisplayText = formulaText
                                };
                                root.AddAndUpdateInfo(rootElement);
                                return;
                            }

                            // Other operators such as '+' or '*' become an inner node named by the
                            // operator, and each argument is walked into it.
                            element = new FormulaTreeNode(root, functionElement);
                        }
                    }
                }
                else
                {
                    // A function call becomes a Formula node named by the function, e.g. SUM, with
                    // its arguments as children.
                    element = new FormulaTreeNode(root, functionElement, null, functionElement,
                        FormulaTreeNodeType.Formula);
                }

                root.AddAndUpdateInfo(element);
                if (!continueToNextLoop) return;
                foreach (ParseTreeNode argument in arguments)
                {
                    if (element != null)
                        FillTree(ref element, argument, isDrillDown, rootSheet);
                    else
                        FillTree(ref root, argument, isDrillDown, rootSheet);
                }
            }
            else
            {
                // Any parse type not listed here adds no node.
                switch (type)
                {
                    // Wrapper nodes get no node of their own; their first child is walked into the
                    // same parent.
                    case "Formula":
                    case "Argument":
                        FillTree(ref root, tree.ChildNodes[0], isDrillDown, rootSheet);
                        break;
                    case "Reference":
                        string refPrefix = null;
                        string refName = null;
                        // Two children mean a prefix plus the reference, e.g. Sheet2!B1, and the
                        // text from GetPrefixInfo is put in front of the reference token.
                        if (tree.ChildNodes.Count == 2)
                        {
                            refPrefix = ExcelFormulaParser.GetPrefixInfo(tree.ChildNodes[0]).ToString();
                            refName = tree.ChildNodes[1].FindTokenAndGetText();
                        }
                        else if (tree.ChildNodes.Count == 1)
                        {
                            type = ExcelFormulaParser.Type(tree.ChildNodes[0]);
                            if (type.Equals("Cell"))
                            {
                                refName = tree.ChildNodes[0].FindTokenAndGetText();
                                // In drill-down, a bare cell is qualified with the root sheet,
                                // quoted and with apostrophes doubled: a sheet named Q1's gives
                                // 'Q1''s'!A1.
                                if (isDrillDown && !string.IsNullOrEmpty(rootSheet)) refPrefix = "'" + rootSheet.Replace("'", "''") + "'!";
                            }
                            else
                            {
                                // Any other single child is walked into root and adds no Reference
                                // node here.
                                FillTree(ref root, tree.ChildNodes[0], isDrillDown, rootSheet);
                                break;
                            }
                        }

                        // With any other child count, both parts stay null and the node text is
                        // empty, because concatenating nulls gives an empty string.
                        element = new FormulaTreeNode(root, refPrefix + refName, "Reference", refPrefix + refName, FormulaTreeNodeType.Reference);
                        root.AddAndUpdateInfo(element);

                        break;
                    case "Constant":
                    case "NamedRange":
                        var name = tree.FindTokenAndGetText();
                        // Named ranges are marked as such, and constants are stored with the
                        // Reference type.
                        var nodeType = type.Equals("NamedRange")
                            ? FormulaTreeNodeType.NamedRange
                            : FormulaTreeNodeType.Reference;
                        element = new FormulaTreeNode(root, name, name, nodeType);
                        root.AddAndUpdateInfo(element);
                        break;
                    case "EmptyArgument":
                        // An omitted argument, as between two adjacent commas, still gets a child
                        // node, so later arguments keep their position among the children.
                        element = new FormulaTreeNode(root, "<empty>", "<empty>", "", FormulaTreeNodeType.Empty);
                        root.AddAndUpdateInfo(element);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the node for a comparison or range operation, or returns null when fewer than two
        /// arguments are present.
        /// </summary>
        private static FormulaTreeNode GetBinaryOperation(FormulaTreeNode root, IEnumerable<ParseTreeNode> arguments, string operatorText, bool isDrillDown, string rootSheet)
        {
            // The arguments are materialised once so they can be counted and indexed.
            var argumentNodes = arguments as ParseTreeNode[] ?? arguments.ToArray();
            if (argumentNodes.Length < 2) return null;

            // Each side is the first child of its argument node; for ':' only the left side is
            // checked for a sheet prefix.
            var logicalA = argumentNodes[0].ChildNodes[0];
            var logicalB = argumentNodes[1].ChildNodes[0];

            if (operatorText.Equals(":"))
            {
                // the whole of each end, with its sheet; an unqualified range of a drilled cell is on that cell's sheet, as a cell is
                var rangeStart = argumentNodes[0].Print();
                var rangeEnd = argumentNodes[1].Print();
                // Example: drilling into a cell on sheet Data, 'A1:B2' gives 'Data'!A1:B2, and
                // when the left end already has a Prefix node no sheet is added.
                var prefix = isDrillDown && !string.IsNullOrEmpty(rootSheet) && ExcelFormulaParser.Type(logicalA) != "Prefix" ? "'" + rootSheet.Replace("'", "''") + "'!" : null;
                var value = prefix + rangeStart + ":" + rangeEnd;
                return new FormulaTreeNode(root, value, value, FormulaTreeNodeType.Reference);
            }

            // Comparison operators get an operator node with the left side walked into it before
            // the right, so child order follows the formula.
            var element = new FormulaTreeNode(root, operatorText);
            FillTree(ref element, logicalA, isDrillDown, rootSheet);
            FillTree(ref element, logicalB, isDrillDown, rootSheet);
            return element;
        }

        /// <summary>
        /// Copies a parsed tree into a new one whose nodes are built with the false flag. When the
        /// first child is an operation, it is rebuilt as the cell's root via MakeRoot and its
        /// subtree is copied under it; otherwise the whole tree is copied under one extra node.
        /// </summary>
        internal static FormulaTreeNode GetCleanTree(Range range, FormulaTreeNode tree)
        {
            Worksheet ws = null;
            try
            {
                ws = range.Worksheet;
                if (ws == null)
                {
                    return null;
                }
                var cleanTree = new FormulaTreeNode(tree, false);
                if (tree[0].Type == FormulaTreeNodeType.Operation)
                {
                    var rootNode = new FormulaTreeNode(tree[0], false);
                    rootNode.MakeRoot(new ExcelItem(range, ws));
                    cleanTree.Add(rootNode);
                    AddCleanNode(ref rootNode, tree[0]);
                }
                else
                {
                    var unknownNode = new FormulaTreeNode(tree, false);
                    cleanTree.Add(unknownNode);
                    AddCleanNode(ref unknownNode, tree);
                }

                return cleanTree;
            }
            finally
            {
                if (ws != null) Marshal.ReleaseComObject(ws);
            }
        }

        /// <summary>
        /// Depth-first copy: each child of source is rebuilt with the false flag, added to root,
        /// and has its own children copied under it, so shape and order match the source.
        /// </summary>
        internal static void AddCleanNode(ref FormulaTreeNode root, FormulaTreeNode source)
        {
            foreach (var node in source)
            {
                var newNode = new FormulaTreeNode(node, false);
                root.Add(newNode);
                AddCleanNode(ref newNode, node);
            }
        }
    }
}
