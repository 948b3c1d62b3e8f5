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
        private static readonly string[] LogicalOperators = {":", "<", ">", "=", "<>", "<=", ">="};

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
                foreach (var n in root) n.FillFormulaText();
                root.FillRootText();
                root.FillHighlightIndex(0);
                foreach (var n in root) n.FillValue();
                return root;
            }
            finally
            {
                if (ws != null) Marshal.ReleaseComObject(ws);
            }
        }

        private static bool IsLogicalOperator(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            return LogicalOperators.Contains(name);
        }

        private static void FillTree(ref FormulaTreeNode root, ParseTreeNode tree, bool isDrillDown, string rootSheet)
        {
            var type = ExcelFormulaParser.Type(tree);
            FormulaTreeNode element;
            if (ExcelFormulaParser.IsFunction(tree))
            {
                var functionElement = ExcelFormulaParser.GetFunction(tree);
                var arguments = ExcelFormulaParser.GetFunctionArguments(tree);
                var continueToNextLoop = true;
                if (ExcelFormulaParser.IsOperation(tree))
                {
                    if (functionElement.Equals("%"))
                    {
                        var formulaText = tree.ChildNodes[0].ChildNodes[0].FindTokenAndGetText() + functionElement;
                        element = new FormulaTreeNode(root, formulaText, formulaText, FormulaTreeNodeType.Other);
                        continueToNextLoop = false;
                    }
                    else
                    {
                        var isLogicalOperator = IsLogicalOperator(functionElement);
                        continueToNextLoop = !isLogicalOperator;
                        if (isLogicalOperator)
                        {
                            element = GetBinaryOperation(root, arguments, functionElement, isDrillDown, rootSheet);
                        }
                        else
                        {
                            if (tree.ChildNodes.Count == 2 && tree.ChildNodes[0].FindTokenAndGetText().Equals(functionElement))
                            {
                                // for unary operators that come *before* the operand (e.g. "-A1", "+B1" etc.) 
                                var operand = tree.ChildNodes[1].FindTokenAndGetText();
                                var formulaText = functionElement + operand;
                                var operationElement = new FormulaTreeNode(root, formulaText, operand, FormulaTreeNodeType.Other)
                                {
                                    Prefix = functionElement
                                };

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

                            element = new FormulaTreeNode(root, functionElement);
                        }
                    }
                }
                else
                {
                    element = new FormulaTreeNode(root, functionElement, null, functionElement,
                        FormulaTreeNodeType.Formula);
                }

                root.AddAndUpdateInfo(element);
                if (!continueToNextLoop) return;
                foreach (ParseTreeNode tn in arguments)
                {
                    if (element != null)
                        FillTree(ref element, tn, isDrillDown, rootSheet);
                    else
                        FillTree(ref root, tn, isDrillDown, rootSheet);
                }
            }
            else
            {
                switch (type)
                {
                    case "Formula":
                    case "Argument":
                        FillTree(ref root, tree.ChildNodes[0], isDrillDown, rootSheet);
                        break;
                    case "Reference":
                        string refPrefix = null;
                        string refName = null;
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
                                if (isDrillDown && !string.IsNullOrEmpty(rootSheet)) refPrefix = "'" + rootSheet.Replace("'", "''") + "'!";
                            }
                            else
                            {
                                FillTree(ref root, tree.ChildNodes[0], isDrillDown, rootSheet);
                                break;
                            }
                        }

                        element = new FormulaTreeNode(root, refPrefix + refName, "Reference", refPrefix + refName, FormulaTreeNodeType.Reference);
                        root.AddAndUpdateInfo(element);

                        break;
                    case "Constant":
                    case "NamedRange":
                        var name = tree.FindTokenAndGetText();
                        var nodeType = type.Equals("NamedRange")
                            ? FormulaTreeNodeType.NamedRange
                            : FormulaTreeNodeType.Reference;
                        element = new FormulaTreeNode(root, name, name, nodeType);
                        root.AddAndUpdateInfo(element);
                        break;
                    case "EmptyArgument":
                        element = new FormulaTreeNode(root, "<empty>", "<empty>", "", FormulaTreeNodeType.Empty);
                        root.AddAndUpdateInfo(element);
                        break;
                }
            }
        }

        private static FormulaTreeNode GetBinaryOperation(FormulaTreeNode root, IEnumerable<ParseTreeNode> args, string op, bool isDrillDown, string rootSheet)
        {
            var pArgs = args as ParseTreeNode[] ?? args.ToArray();
            if (pArgs.Length < 2) return null;

            var logicalA = pArgs[0].ChildNodes[0];
            var logicalB = pArgs[1].ChildNodes[0];

            if (op.Equals(":"))
            {
                // the whole of each end, with its sheet; an unqualified range of a drilled cell is on that cell's sheet, as a cell is
                var a = pArgs[0].Print();
                var b = pArgs[1].Print();
                var prefix = isDrillDown && !string.IsNullOrEmpty(rootSheet) && ExcelFormulaParser.Type(logicalA) != "Prefix" ? "'" + rootSheet.Replace("'", "''") + "'!" : null;
                var value = prefix + a + ":" + b;
                return new FormulaTreeNode(root, value, value, FormulaTreeNodeType.Reference);
            }

            var element = new FormulaTreeNode(root, op);
            FillTree(ref element, logicalA, isDrillDown, rootSheet);
            FillTree(ref element, logicalB, isDrillDown, rootSheet);
            return element;
        }

        internal static FormulaTreeNode GetCleanTree(Range r, FormulaTreeNode n)
        {
            Worksheet ws = null;
            try
            {
                ws = r.Worksheet;
                if (ws == null)
                {
                    return null;
                }
                var res = new FormulaTreeNode(n, false);
                if (n[0].Type == FormulaTreeNodeType.Operation)
                {
                    var fn = new FormulaTreeNode(n[0], false);
                    var source = new ExcelItem(r, ws);
                    fn.MakeRoot(source);
                    res.Add(fn);
                    AddCleanNode(ref fn, n[0]);
                }
                else
                {
                    var unknownNode = new FormulaTreeNode(n, false);
                    res.Add(unknownNode);
                    AddCleanNode(ref unknownNode, n);
                }

                return res;
            }
            finally
            {
                if (ws != null) Marshal.ReleaseComObject(ws);
            }
        }

        internal static void AddCleanNode(ref FormulaTreeNode root, FormulaTreeNode n)
        {
            foreach (var node in n)
            {
                var newNode = new FormulaTreeNode(node, false);
                root.Add(newNode);
                AddCleanNode(ref newNode, node);
            }
        }
    }
}
