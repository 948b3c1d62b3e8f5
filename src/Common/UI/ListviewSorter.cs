/*
 * Sorts strings and ObjectListView rows in logical order through the Windows shlwapi call
 * StrCmpLogicalW. NaturalComparer orders plain strings. NaturalColumnSorter orders list items by
 * the text of one column's value. ApplySorter hooks a view so that each sort request builds a new
 * NaturalColumnSorter for the requested column and order. Both comparers flip the sign of the
 * native result to sort in descending order.
 */
using BrightIdeasSoftware;
using System.Windows.Forms;
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace IxreLio.Common.UI
{
    public class NaturalComparer : System.Collections.Generic.IComparer<string>
    {
        /// <summary>
		/// Compares two strings and returns a value indicating whether one is less than, equal to,
		/// or greater than the other.
		/// </summary>
		/// <param name="psz1">The first string to be compared.</param>
		/// <param name="psz2">The second string to be compared.</param>
		[DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int StrCmpLogicalW(string psz1, string psz2);

        public SortOrder Order { get; private set; }

        public NaturalComparer(SortOrder order)
        {
            Order = order;
        }

        public int Compare(string x, string y)
        {
            return CompareValues(x, y);
        }

        private int CompareValues(string a, string b)
        {
            // StrCmpLogicalW compares runs of digits as numbers, so "item2" sorts before "item10",
            // although plain character comparison puts it after.
            int ret = StrCmpLogicalW(a, b);

            if (Order == SortOrder.Descending) { return -ret; }
            else { return ret; }
        }
    }


    public class NaturalColumnSorter : IComparer
    {
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int StrCmpLogicalW(string psz1, string psz2);

        public static void ApplySorter(ObjectListView view)
        {
            if (view == null) { return; }
            // Setting ListViewItemSorter makes the WinForms ListView sort right away, so each
            // request sorts by the column and order passed to this callback.
            view.CustomSorter = (column, order) =>
            {
                view.ListViewItemSorter = new NaturalColumnSorter(column, order);
            };
        }

        public OLVColumn Column { get; private set; }
        public SortOrder Order { get; private set; }

        public NaturalColumnSorter(OLVColumn col, SortOrder order)
        {
            Column = col;
            Order = order;
        }

        public int Compare(object x, object y)
        {
            // An item of any other type compares as equal to everything, so it has no defined
            // place in the order.
            if (!(x is OLVListItem)) { return 0; }
            if (!(y is OLVListItem)) { return 0; }

            return CompareValues(x as OLVListItem, y as OLVListItem);
        }

        private int CompareValues(OLVListItem x, OLVListItem y)
        {
            // Convert.ToString turns a null column value into an empty string, so rows without a
            // value sort as empty text.
            string a = Convert.ToString(Column.GetValue(x.RowObject));
            string b = Convert.ToString(Column.GetValue(y.RowObject));

            int ret = StrCmpLogicalW(a, b);

            if (Order == System.Windows.Forms.SortOrder.Descending) { return -ret; }
            else { return ret; }
        }

        /// <summary>
        /// Gives other code the same ascending logical comparison without building a sorter.
        /// </summary>
        public static int CompareStringsLogical(string a, string b)
        {
            return StrCmpLogicalW(a, b);
        }
    }
}
