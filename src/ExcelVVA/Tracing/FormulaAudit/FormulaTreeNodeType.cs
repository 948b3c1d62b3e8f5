namespace IxreLio.Excel.Tracing.FormulaAudit
{
    internal enum FormulaTreeNodeType
    {
        Other,
        Operation,
        Logical,
        Function,
        Formula,
        Reference,
        NamedRange,
        Empty,
    }
}
