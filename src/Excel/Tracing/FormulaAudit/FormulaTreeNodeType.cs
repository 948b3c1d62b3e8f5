namespace IxreLio.Excel.Tracing.FormulaAudit
{
    /// <summary>
    /// Formula and Function share one value, so a switch can list only one of them.
    /// </summary>
    internal enum FormulaTreeNodeType
    {
        Other,
        Operation,
        Logical,
        Function,
        Formula = Function, // the code names the function node by both (FormulaTreeParser makes it, FormulaTreeNode reads it)
        Reference,
        NamedRange,
        Empty,
    }
}
