// Stand-in for Microsoft Excel: the interop enums the add-in names, with the PIA's numeric values.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlReferenceStyle { xlA1 = 1, xlR1C1 = -4150 }
    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0, xlSheetVeryHidden = 2 }
    public enum XlColorIndex { xlColorIndexAutomatic = -4105, xlColorIndexNone = -4142 }
    public enum XlFindLookIn { xlFormulas = -4123, xlComments = -4144, xlValues = -4163 }
    public enum XlLookAt { xlWhole = 1, xlPart = 2 }
    public enum XlSearchOrder { xlByRows = 1, xlByColumns = 2 }
    public enum XlSearchDirection { xlNext = 1, xlPrevious = 2 }
    public enum XlInsertShiftDirection { xlShiftDown = -4121, xlShiftToRight = -4161 }
    public enum XlDeleteShiftDirection { xlShiftToLeft = -4159, xlShiftUp = -4162 }
    public enum XlPasteType { xlPasteAll = -4104, xlPasteAllExceptBorders = 7, xlPasteColumnWidths = 8, xlPasteComments = -4144, xlPasteFormats = -4122, xlPasteFormulas = -4123, xlPasteFormulasAndNumberFormats = 11, xlPasteValues = -4163, xlPasteValuesAndNumberFormats = 12 }
    public enum XlPasteSpecialOperation { xlPasteSpecialOperationNone = -4142, xlPasteSpecialOperationAdd = 2, xlPasteSpecialOperationSubtract = 3, xlPasteSpecialOperationMultiply = 4, xlPasteSpecialOperationDivide = 5 }
    public enum XlPictureAppearance { xlScreen = 1, xlPrinter = 2 }
    public enum XlCopyPictureFormat { xlBitmap = 2, xlPicture = -4147 }
    public enum XlCellType { xlCellTypeAllValidation = -4174, xlCellTypeConstants = 2, xlCellTypeFormulas = -4123, xlCellTypeBlanks = 4, xlCellTypeLastCell = 11, xlCellTypeVisible = 12 }
    public enum XlLinkType { xlLinkTypeExcelLinks = 1, xlLinkTypeOLELinks = 2 }
    public enum XlWindowState { xlMaximized = -4137, xlMinimized = -4140, xlNormal = -4143 }
    public enum XlBordersIndex { xlDiagonalDown = 5, xlDiagonalUp = 6, xlEdgeLeft = 7, xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10, xlInsideVertical = 11, xlInsideHorizontal = 12 }
    public enum XlFormatConditionType { xlCellValue = 1, xlExpression = 2, xlColorScale = 3, xlDatabar = 4, xlTop10 = 5, xlIconSets = 6, xlUniqueValues = 8, xlTextString = 9, xlBlanksCondition = 10, xlTimePeriod = 11, xlAboveAverageCondition = 12, xlNoBlanksCondition = 13, xlErrorsCondition = 16, xlNoErrorsCondition = 17 }
    public enum XlAboveBelow { xlAboveAverage = 0, xlBelowAverage = 1, xlEqualAboveAverage = 2, xlEqualBelowAverage = 3, xlAboveStdDev = 4, xlBelowStdDev = 5 }
    public enum XlCalcFor { xlAllValues = 0, xlRowGroups = 1, xlColGroups = 2 }
    public enum XlConditionValueTypes { xlConditionValueNone = -1, xlConditionValueNumber = 0, xlConditionValueLowestValue = 1, xlConditionValueHighestValue = 2, xlConditionValuePercent = 3, xlConditionValueFormula = 4, xlConditionValuePercentile = 5, xlConditionValueAutomaticMin = 6, xlConditionValueAutomaticMax = 7 }
    public enum XlContainsOperator { xlContains = 0, xlDoesNotContain = 1, xlBeginsWith = 2, xlEndsWith = 3 }
    public enum XlDataBarBorderType { xlDataBarBorderNone = 0, xlDataBarBorderSolid = 1 }
    public enum XlDataBarFillType { xlDataBarFillSolid = 0, xlDataBarFillGradient = 1 }
    public enum XlDataBarNegativeColorType { xlDataBarColor = 0, xlDataBarSameAsPositive = 1 }
    public enum XlDupeUnique { xlUnique = 0, xlDuplicate = 1 }
    /// <summary>
    /// Excel's XlIcon defines many more icons than these three arrows. An icon value outside them
    /// still casts to this enum, but it has no member name.
    /// </summary>
    public enum XlIcon { xlIconNoCellIcon = -1, xlIconGreenUpArrow = 1, xlIconYellowSideArrow = 2, xlIconRedDownArrow = 3 }
    public enum XlPivotConditionScope { xlSelectionScope = 0, xlFieldsScope = 1, xlDataFieldScope = 2 }
    public enum XlTimePeriods { xlToday = 0, xlYesterday = 1, xlLast7Days = 2, xlThisWeek = 3, xlLastWeek = 4, xlLastMonth = 5, xlTomorrow = 6, xlNextWeek = 7, xlNextMonth = 8, xlThisMonth = 9 }
    public enum XlTopBottom { xlTop10Bottom = 0, xlTop10Top = 1 }
}
