namespace IxreLio.Common.ExcelLinks
{
    //Numbers are stored in link strings and names
    internal enum LinkType
    {
        None = 0,
        Range = 1,
        Chart = 2,
    }

    internal enum LinkVersion
    {
        First,
    }

    internal enum SourceType
    {
        Item,
        Sheet,
        File,
    }
}
