namespace IxreLio.Common.Util
{
    //Names are the COM TypeName() of the object (COMUtil.GetType)
    public enum ComType
    {
        /// <summary>
        /// None is the fallback for unknown or null objects. Renaming any other member breaks
        /// matching against TypeName.
        /// </summary>
        None,
        Worksheet,
        Workbook,
        ChartObject,
        ChartArea,
        PlotArea,
        Range,
        Slide,
        Databar,
        AboveAverage,
        UniqueValues,
        ColorScale,
        Top10,
        IconSetCondition,
        FormatCondition,
    }
}
