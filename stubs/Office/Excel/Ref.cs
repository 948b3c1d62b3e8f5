// Stand-in for Microsoft Excel: A1/R1C1 cell addresses and the references inside formulas.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>One rectangular area, optionally qualified by workbook and sheet.</summary>
    internal class Area
    {
        public const int MaxRow = 1048576, MaxCol = 16384;
        public string Book, Sheet;
        public int R1, C1, R2, C2;

        public static string ColName(int c)
        {
            var s = "";
            for (; c > 0; c = (c - 1) / 26) s = (char)('A' + (c - 1) % 26) + s;
            return s;
        }

        public static int ColNumber(string s)
        {
            int n = 0;
            foreach (var ch in s.ToUpperInvariant()) n = n * 26 + ch - 'A' + 1;
            return n;
        }

        private static readonly Regex Qualified = new Regex(@"^(?:'((?:[^']|'')+)'|([^'!]+))!(.+)$");
        private static readonly Regex A1 = new Regex(@"^\$?([A-Za-z]{1,3})\$?(\d+)(?::\$?([A-Za-z]{1,3})\$?(\d+))?$");
        private static readonly Regex A1Cols = new Regex(@"^\$?([A-Za-z]{1,3}):\$?([A-Za-z]{1,3})$");
        private static readonly Regex A1Rows = new Regex(@"^\$?(\d+):\$?(\d+)$");
        private static readonly Regex R1C1 = new Regex(@"^(?:R(\[-?\d+\]|\d+)?)?(?:C(\[-?\d+\]|\d+)?)?$", RegexOptions.IgnoreCase);

        /// <summary>Parses "A1", "$A$1:$B$2", "A:C", "1:3", "Sheet1!A1", "'[Book.xlsx]My Sheet'!$A$1", R1C1 forms when r1c1 is set.
        /// Relative R1C1 parts (R[1]C[-1]) count from baseRow/baseCol. Returns null when the text is no reference.</summary>
        public static Area Parse(string text, bool r1c1 = false, int baseRow = 1, int baseCol = 1)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            var t = text.Trim();
            if (t.StartsWith("=")) t = t.Substring(1).Trim();
            var a = new Area();
            var q = Qualified.Match(t);
            if (q.Success)
            {
                var sheet = q.Groups[1].Success ? q.Groups[1].Value.Replace("''", "'") : q.Groups[2].Value;
                var m = Regex.Match(sheet, @"^(?:.*[\\/])?\[([^\]]+)\](.*)$");
                if (m.Success) { a.Book = m.Groups[1].Value; sheet = m.Groups[2].Value; }
                a.Sheet = sheet;
                t = q.Groups[3].Value;
            }
            return r1c1 ? a.ParseR1C1(t, baseRow, baseCol) : a.ParseA1(t);
        }

        private Area ParseA1(string t)
        {
            var m = A1.Match(t);
            if (m.Success)
            {
                C1 = ColNumber(m.Groups[1].Value); R1 = int.Parse(m.Groups[2].Value);
                C2 = m.Groups[3].Success ? ColNumber(m.Groups[3].Value) : C1;
                R2 = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : R1;
                return Normalize();
            }
            m = A1Cols.Match(t);
            if (m.Success) { R1 = 1; R2 = MaxRow; C1 = ColNumber(m.Groups[1].Value); C2 = ColNumber(m.Groups[2].Value); return Normalize(); }
            m = A1Rows.Match(t);
            if (m.Success) { C1 = 1; C2 = MaxCol; R1 = int.Parse(m.Groups[1].Value); R2 = int.Parse(m.Groups[2].Value); return Normalize(); }
            return null;
        }

        private Area ParseR1C1(string t, int baseRow, int baseCol)
        {
            var parts = t.Split(':');
            if (parts.Length > 2) return null;
            var ends = new List<int[]>();
            foreach (var p in parts)
            {
                var m = R1C1.Match(p);
                if (!m.Success || p.Length == 0) return null;
                bool hasR = p.StartsWith("R", StringComparison.OrdinalIgnoreCase), hasC = p.IndexOf('C') >= 0 || p.IndexOf('c') >= 0;
                int r = Part(m.Groups[1], baseRow), c = Part(m.Groups[2], baseCol);
                ends.Add(new[] { hasR ? r : 0, hasC ? c : 0 });
            }
            var e2 = ends[ends.Count - 1];
            R1 = ends[0][0]; C1 = ends[0][1]; R2 = e2[0]; C2 = e2[1];
            if (R1 == 0) { R1 = 1; R2 = MaxRow; }
            if (C1 == 0) { C1 = 1; C2 = MaxCol; }
            return Normalize();
        }

        private static int Part(Group g, int b)
        {
            if (!g.Success || g.Value.Length == 0) return b;
            return g.Value.StartsWith("[") ? b + int.Parse(g.Value.Trim('[', ']')) : int.Parse(g.Value);
        }

        private Area Normalize()
        {
            if (R1 > R2) { var x = R1; R1 = R2; R2 = x; }
            if (C1 > C2) { var x = C1; C1 = C2; C2 = x; }
            if (R1 < 1 || C1 < 1 || R2 > MaxRow || C2 > MaxCol) return null;
            return this;
        }

        public bool Contains(int r, int c) => r >= R1 && r <= R2 && c >= C1 && c <= C2;

        /// <summary>The address as Excel writes it (absolute parts with '$' in A1).</summary>
        public static string Format(int r1, int c1, int r2, int c2, bool rowAbs, bool colAbs, bool r1c1)
        {
            string rd = rowAbs ? "$" : "", cd = colAbs ? "$" : "";
            bool allRows = r1 == 1 && r2 == MaxRow, allCols = c1 == 1 && c2 == MaxCol;
            // In R1C1 form this stub ignores rowAbs and colAbs and always writes absolute R1C1
            // parts. Excel's Address writes relative parts such as R[1]C[-1] when the row or
            // column is not absolute.
            if (r1c1)
            {
                if (allRows && !allCols) return c1 == c2 ? "C" + c1 : "C" + c1 + ":C" + c2;
                if (allCols && !allRows) return r1 == r2 ? "R" + r1 : "R" + r1 + ":R" + r2;
                var a = "R" + r1 + "C" + c1;
                return r1 == r2 && c1 == c2 ? a : a + ":R" + r2 + "C" + c2;
            }
            if (allRows && !allCols) return cd + ColName(c1) + ":" + cd + ColName(c2);
            if (allCols && !allRows) return rd + r1 + ":" + rd + r2;
            var s = cd + ColName(c1) + rd + r1;
            return r1 == r2 && c1 == c2 ? s : s + ":" + cd + ColName(c2) + rd + r2;
        }

        /// <summary>Sheet prefix as Excel writes it: Sheet1! or '[Book 1.xlsx]My Sheet'!</summary>
        public static string Prefix(string book, string sheet)
        {
            var s = (book != null ? "[" + book + "]" : "") + sheet;
            // Sheet names that look like cell references, such as "A1", pass this pattern and stay
            // unquoted here. Excel quotes such names, as in 'A1'!B2.
            bool quote = !Regex.IsMatch(sheet ?? "", @"^[A-Za-z_][\w\.]*$") || (book != null && !Regex.IsMatch(book, @"^[\w\.]+$"));
            return (quote ? "'" + s.Replace("'", "''") + "'" : s) + "!";
        }

        // A reference inside a formula: optional sheet (quoted or plain, optionally with [Book]) then a cell, area, column or row range.
        internal static readonly Regex FormulaRef = new Regex(
            @"(?<![\w\.\$!:])(?:(?:'(?<q>(?:[^']|'')+)'|(?<s>(?:\[[^\]]+\])?[A-Za-z_][\w\.]*))!)?(?<a>\$?[A-Za-z]{1,3}\$?\d+(?::\$?[A-Za-z]{1,3}\$?\d+)?|\$?[A-Za-z]{1,3}:\$?[A-Za-z]{1,3}|\$?\d+:\$?\d+)(?![\w\(!])");

        /// <summary>All references in a formula (string literals skipped); Sheet is null where the formula names no sheet.</summary>
        public static List<Area> InFormula(string formula)
        {
            var list = new List<Area>();
            if (string.IsNullOrEmpty(formula)) return list;
            var text = Regex.Replace(formula, "\"(?:[^\"]|\"\")*\"", m => new string(' ', m.Length));
            foreach (Match m in FormulaRef.Matches(text))
            {
                var sheet = m.Groups["q"].Success ? "'" + m.Groups["q"].Value + "'" : m.Groups["s"].Success ? m.Groups["s"].Value : null;
                var a = Parse(sheet != null ? sheet + "!" + m.Groups["a"].Value : m.Groups["a"].Value);
                if (a != null) list.Add(a);
            }
            return list;
        }

        /// <summary>External workbook names referenced by a formula ("[Book2.xlsx]Sheet1!A1" or "'C:\dir\[Book2.xlsx]Sheet1'!A1").</summary>
        public static IEnumerable<string> ExternalBooks(string formula)
        {
            if (string.IsNullOrEmpty(formula)) return Enumerable.Empty<string>();
            var text = Regex.Replace(formula, "\"(?:[^\"]|\"\")*\"", "\"\"");
            return Regex.Matches(text, @"'?((?:[A-Za-z]:)?[^'\[\]=,(]*)\[([^\]]+)\]").Cast<Match>()
                .Select(m => (m.Groups[1].Value.Trim() + m.Groups[2].Value).Trim()).Distinct();
        }

        public static string Num(double d) => d.ToString("R", CultureInfo.InvariantCulture);
    }
}
