// Stand-in for Microsoft Excel: cell formats (interior, font, borders) and conditional formats.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using OfficeStandIn;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>Reads and writes format properties ("Interior.Color", "Font.Bold", "Borders.7.LineStyle"...) of a range or conditional format.</summary>
    internal class StyleBag
    {
        private readonly string _prefix;
        private readonly Func<string, object> _get;
        private readonly Action<string, object> _set;
        public StyleBag(string prefix, Func<string, object> get, Action<string, object> set) { _prefix = prefix; _get = get; _set = set; }
        public StyleBag Sub(string prefix) => new StyleBag(_prefix + prefix, _get, _set);
        public object Get(string key, object dflt) => _get(_prefix + key) ?? dflt;
        public void Set(string key, object v) => _set(_prefix + key, v);
        public static StyleBag Own(Dictionary<string, object> d, string prefix) => new StyleBag(prefix, k => d.TryGetValue(k, out var v) ? v : null, (k, v) => d[k] = v);
    }

    public class Interior : ComObject
    {
        private readonly StyleBag _s;
        internal Interior(StyleBag s) { _s = s; }
        public dynamic Color { get => _s.Get("Color", 16777215.0); set => _s.Set("Color", Convert.ToDouble(value)); }
        public dynamic ColorIndex { get => _s.Get("ColorIndex", -4142); set => _s.Set("ColorIndex", value); }
        public dynamic Pattern { get => _s.Get("Pattern", -4142); set => _s.Set("Pattern", value); }
        public dynamic PatternColor { get => _s.Get("PatternColor", 0.0); set => _s.Set("PatternColor", value); }
        public dynamic PatternColorIndex { get => _s.Get("PatternColorIndex", -4105); set => _s.Set("PatternColorIndex", value); }
        public dynamic ThemeColor { get => _s.Get("ThemeColor", null); set => _s.Set("ThemeColor", Convert.ToInt32(value)); }
        public dynamic TintAndShade { get => _s.Get("TintAndShade", 0.0); set => _s.Set("TintAndShade", value); }
        public dynamic InvertIfNegative { get => _s.Get("InvertIfNegative", false); set => _s.Set("InvertIfNegative", value); }
    }

    public class Font : ComObject
    {
        private readonly StyleBag _s;
        internal Font(StyleBag s) { _s = s; }
        /// <summary>
        /// An unset Name or Size gives Calibri 11 in this stub, whatever the workbook's Normal
        /// style says. Excel reports the font the cell actually has.
        /// </summary>
        public dynamic Name { get => _s.Get("Name", "Calibri"); set => _s.Set("Name", value); }
        public dynamic Size { get => _s.Get("Size", 11.0); set => _s.Set("Size", value); }
        public dynamic Bold { get => _s.Get("Bold", false); set => _s.Set("Bold", value); }
        public dynamic Italic { get => _s.Get("Italic", false); set => _s.Set("Italic", value); }
        public dynamic Underline { get => _s.Get("Underline", -4142); set => _s.Set("Underline", value); }
        public dynamic Strikethrough { get => _s.Get("Strikethrough", false); set => _s.Set("Strikethrough", value); }
        public dynamic Subscript { get => _s.Get("Subscript", false); set => _s.Set("Subscript", value); }
        public dynamic Superscript { get => _s.Get("Superscript", false); set => _s.Set("Superscript", value); }
        public dynamic Color { get => _s.Get("Color", 0.0); set => _s.Set("Color", value); }
        public dynamic ColorIndex { get => _s.Get("ColorIndex", 1); set => _s.Set("ColorIndex", value); }
        public dynamic ThemeColor { get => _s.Get("ThemeColor", null); set => _s.Set("ThemeColor", value); }
        public dynamic ThemeFont { get => _s.Get("ThemeFont", 2); set => _s.Set("ThemeFont", value); }
        public dynamic TintAndShade { get => _s.Get("TintAndShade", 0.0); set => _s.Set("TintAndShade", value); }
        public dynamic FontStyle { get => _s.Get("FontStyle", "Regular"); set => _s.Set("FontStyle", value); }
        public dynamic OutlineFont { get => _s.Get("OutlineFont", false); set => _s.Set("OutlineFont", value); }
        public dynamic Shadow { get => _s.Get("Shadow", false); set => _s.Set("Shadow", value); }
        public dynamic Background { get => _s.Get("Background", -4105); set => _s.Set("Background", value); }
    }

    public class Border : ComObject
    {
        private readonly StyleBag _s;
        internal Border(StyleBag s) { _s = s; }
        public dynamic LineStyle { get => _s.Get("LineStyle", -4142); set => _s.Set("LineStyle", value); }
        public dynamic Weight { get => _s.Get("Weight", 2); set => _s.Set("Weight", value); }
        public dynamic Color { get => _s.Get("Color", 0.0); set => _s.Set("Color", value); }
        public dynamic ColorIndex { get => _s.Get("ColorIndex", -4142); set => _s.Set("ColorIndex", value); }
        public dynamic ThemeColor { get => _s.Get("ThemeColor", null); set => _s.Set("ThemeColor", value); }
        public dynamic TintAndShade { get => _s.Get("TintAndShade", 0.0); set => _s.Set("TintAndShade", value); }
    }

    /// <summary>All borders (setting a property sets the four edges); indexed by XlBordersIndex.</summary>
    public class Borders : Border, IEnumerable
    {
        private static readonly XlBordersIndex[] Edges = { XlBordersIndex.xlEdgeLeft, XlBordersIndex.xlEdgeTop, XlBordersIndex.xlEdgeBottom, XlBordersIndex.xlEdgeRight };
        private readonly StyleBag _s;
        internal Borders(StyleBag s) : base(new StyleBag("", k => s.Sub(((int)XlBordersIndex.xlEdgeLeft) + ".").Get(k, null), (k, v) => { foreach (var e in Edges) s.Sub((int)e + ".").Set(k, v); })) { _s = s; }
        public Border this[XlBordersIndex Index] => new Border(_s.Sub((int)Index + "."));
        public int Count => 8;
        public IEnumerator GetEnumerator() { foreach (XlBordersIndex i in Enum.GetValues(typeof(XlBordersIndex))) yield return this[i]; }
    }

    /// <summary>Conditional formats of a worksheet whose AppliesTo meets the range.</summary>
    public class FormatConditions : ComObject, IEnumerable
    {
        private readonly Worksheet _ws;
        private readonly Range _range;
        internal FormatConditions(Worksheet ws, Range range) { _ws = ws; _range = range; }
        private List<CondFormat> List => _ws.FormatConditionList.Cast<CondFormat>().Where(f => Meets(f.Applies)).OrderBy(f => f.Priority).ToList();
        private bool Meets(Range a) => a.R1 <= _range.R2 && a.R2 >= _range.R1 && a.C1 <= _range.C2 && a.C2 >= _range.C1;
        public int Count => List.Count;
        public dynamic Item(object Index) => Convert.ToInt32(Index) >= 1 && Convert.ToInt32(Index) <= Count ? List[Convert.ToInt32(Index) - 1]
            : throw new COMException("Invalid procedure call or argument", unchecked((int)0x800A0005));

        private T New<T>(T f) where T : CondFormat
        {
            f.Sheet = _ws; f.Applies = _range;
            f.Priority = _ws.FormatConditionList.Count + 1;
            _ws.FormatConditionList.Add(f);
            _ws.Book.Saved = false;
            return f;
        }

        public dynamic Add(XlFormatConditionType Type, object Operator = null, object Formula1 = null, object Formula2 = null, object String = null,
            object TextOperator = null, object DateOperator = null, object ScopeType = null)
        {
            object v(object o) => o == System.Type.Missing ? null : o;
            // A Formula1 or Formula2 passed as a number becomes null here because of the `as
            // string` cast. Excel accepts a constant value there as well as formula text.
            return New(new FormatCondition
            {
                Type = (int)Type, Operator = v(Operator) == null ? 0 : Convert.ToInt32(Operator), Formula1 = v(Formula1) as string, Formula2 = v(Formula2) as string, Text = v(String) as string,
                TextOperator = v(TextOperator) == null ? 0 : (XlContainsOperator)Convert.ToInt32(TextOperator), DateOperator = v(DateOperator) == null ? 0 : (XlTimePeriods)Convert.ToInt32(DateOperator),
                ScopeType = v(ScopeType) == null ? 0 : (XlPivotConditionScope)Convert.ToInt32(ScopeType)
            });
        }

        public dynamic AddAboveAverage() => New(new AboveAverage());
        public dynamic AddColorScale(object ColorScaleType) => New(new ColorScale(Convert.ToInt32(ColorScaleType)));
        public dynamic AddDatabar() => New(new Databar());
        public dynamic AddIconSetCondition() => New(new IconSetCondition());
        public dynamic AddTop10() => New(new Top10());
        public dynamic AddUniqueValues() => New(new UniqueValues());
        public void Delete() { foreach (var f in List) f.Delete(); }
        public IEnumerator GetEnumerator() => List.GetEnumerator();
    }

    /// <summary>What every kind of conditional format shares.</summary>
    public abstract class CondFormat : ComObject
    {
        internal Worksheet Sheet;
        internal Range Applies;
        internal readonly Dictionary<string, object> StyleData = new Dictionary<string, object>();
        public Range AppliesTo => Applies;
        public int Priority { get; set; }
        public bool StopIfTrue { get; set; }
        public XlPivotConditionScope ScopeType { get; set; }
        public Interior Interior => new Interior(StyleBag.Own(StyleData, "Interior."));
        public Font Font => new Font(StyleBag.Own(StyleData, "Font."));
        public Borders Borders => new Borders(StyleBag.Own(StyleData, "Borders."));
        public void ModifyAppliesToRange(Range Range) { Applies = Range; }
        public void Delete() { Sheet.FormatConditionList.Remove(this); Sheet.Book.Saved = false; }
    }

    public class FormatCondition : CondFormat
    {
        public int Type { get; internal set; }
        public int Operator { get; internal set; }
        public string Formula1 { get; internal set; }
        public string Formula2 { get; internal set; }
        public string Text { get; internal set; }
        public XlContainsOperator TextOperator { get; internal set; }
        public XlTimePeriods DateOperator { get; internal set; }
    }

    public class AboveAverage : CondFormat
    {
        public int Type => (int)XlFormatConditionType.xlAboveAverageCondition;
        public XlAboveBelow AboveBelow { get; set; }
        public XlCalcFor CalcFor { get; set; }
        public dynamic NumberFormat { get; set; }
        public int NumStdDev { get; set; }
    }

    public class Top10 : CondFormat
    {
        public int Type => (int)XlFormatConditionType.xlTop10;
        public XlCalcFor CalcFor { get; set; }
        public dynamic NumberFormat { get; set; }
        public bool Percent { get; set; }
        public int Rank { get; set; } = 10;
        public XlTopBottom TopBottom { get; set; } = XlTopBottom.xlTop10Top;
    }

    public class UniqueValues : CondFormat
    {
        public int Type => (int)XlFormatConditionType.xlUniqueValues;
        public XlDupeUnique DupeUnique { get; set; }
        public dynamic NumberFormat { get; set; }
    }

    public class ColorScale : CondFormat
    {
        internal ColorScale(int n) { ColorScaleCriteria = new ColorScaleCriteria(n); }
        public int Type => (int)XlFormatConditionType.xlColorScale;
        public string Formula { get; set; }
        public ColorScaleCriteria ColorScaleCriteria { get; }
    }

    public class ColorScaleCriteria : ComObject, IEnumerable
    {
        private readonly List<ColorScaleCriterion> _list;
        internal ColorScaleCriteria(int n) { _list = Enumerable.Range(0, n).Select(i => new ColorScaleCriterion()).ToList(); }
        public int Count => _list.Count;
        public ColorScaleCriterion this[object Index] => _list[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => _list.GetEnumerator();
    }

    public class ColorScaleCriterion : ComObject
    {
        public XlConditionValueTypes Type { get; set; }
        public dynamic Value { get; set; }
        public FormatColor FormatColor { get; } = new FormatColor();
    }

    public class FormatColor : ComObject
    {
        public dynamic Color { get; set; }
    }

    public class Databar : CondFormat
    {
        public int Type => (int)XlFormatConditionType.xlDatabar;
        public DataBarBorder BarBorder { get; } = new DataBarBorder();
        public XlDataBarFillType BarFillType { get; set; } = XlDataBarFillType.xlDataBarFillGradient;
        public int Direction { get; set; } = -5000;
        public string Formula { get; set; }
        public ConditionValue MaxPoint { get; } = new ConditionValue(XlConditionValueTypes.xlConditionValueAutomaticMax);
        public ConditionValue MinPoint { get; } = new ConditionValue(XlConditionValueTypes.xlConditionValueAutomaticMin);
        public NegativeBarFormat NegativeBarFormat { get; } = new NegativeBarFormat();
        public int PercentMax { get; set; } = 100;
        public int PercentMin { get; set; }
        public bool ShowValue { get; set; } = true;
    }

    public class DataBarBorder : ComObject
    {
        public XlDataBarBorderType Type { get; set; }
    }

    public class NegativeBarFormat : ComObject
    {
        public XlDataBarNegativeColorType ColorType { get; set; }
        public XlDataBarNegativeColorType BorderColorType { get; set; }
    }

    public class ConditionValue : ComObject
    {
        internal ConditionValue(XlConditionValueTypes t) { Type = t; }
        public XlConditionValueTypes Type { get; private set; }
        public dynamic Value { get; private set; }
        public void Modify(XlConditionValueTypes newtype, object newvalue = null) { Type = newtype; Value = newvalue; }
    }

    public class IconSetCondition : CondFormat
    {
        public int Type => (int)XlFormatConditionType.xlIconSets;
        public string Formula { get; set; }
        public IconCriteria IconCriteria { get; } = new IconCriteria();
        public dynamic IconSet { get; set; }
        public bool PercentileValues { get; set; } = true;
        public bool ReverseOrder { get; set; }
        public bool ShowIconOnly { get; set; }
    }

    public class IconCriteria : ComObject, IEnumerable
    {
        /// <summary>
        /// This stub always holds exactly three criteria, whatever IconSet is set to. In Excel,
        /// IconCriteria.Count follows the icon set, so four- and five-icon sets give four or five
        /// criteria.
        /// </summary>
        private readonly List<IconCriterion> _list = Enumerable.Range(0, 3).Select(i => new IconCriterion()).ToList();
        public int Count => _list.Count;
        public IconCriterion this[object Index] => _list[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => _list.GetEnumerator();
    }

    public class IconCriterion : ComObject
    {
        public XlIcon Icon { get; set; }
        public int Operator { get; set; }
        public XlConditionValueTypes Type { get; set; }
        public dynamic Value { get; set; }
    }
}
