/*
 * Keeps the active filters of the cleaner list, each as a dictionary entry keyed by its
 * user-facing title and as a panel shown in the active-filters area. AddFilter, RemoveFilter and
 * RemoveAll keep the dictionary and the panel controls in step, then rebuild the list's model
 * filter from every entry. An item passes only when it matches every active filter, and the
 * predicate also writes each item's IsDisplayed flag as it tests it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BrightIdeasSoftware;
using IxreLio.Common.Errors;
using IxreLio.Common.Links.Updating;
using System.Windows.Forms;
using Object = System.Object;

namespace IxreLio.Excel.FileCleaner
{
    [ClassInterface(ClassInterfaceType.None)]
    public class FilterController : Dictionary<string, FilterItem>
    {
        private FlowLayoutPanel Filters;
        private FastObjectListView List;
        private FileCleanerPane Pane;
        private ToolStripStatusLabel StatusLabel;

        public FilterController(FlowLayoutPanel activeFilters, FastObjectListView listView, ToolStripStatusLabel statusLabel, FileCleanerPane pane)
        {
            StatusLabel = statusLabel;
            Filters = activeFilters;
            List = listView;
            Pane = pane;
        }

        /// <summary>
        /// Only one filter exists per title: calling again with the same title swaps in the new
        /// value and label instead of adding a second filter.
        /// </summary>
        public void AddFilter(string userTitle, string propertyName, string userfriendlyValueName, Object value, bool fuzzyFilter = false)
        {
            if (List == null)
            {
                return;
            }
            
            if (!TryGetValue(userTitle, out FilterItem filter))
            {
                Add(userTitle, new FilterItem(this, userTitle, propertyName, userfriendlyValueName, value, fuzzyFilter));
            }
            else
            {
                if (!filter.Value.Equals(value))
                {
                    filter.UpdateValue(value, userfriendlyValueName);
                }
            }
            
            ApplyFilter();
        }

        /// <summary>
        /// Hides the dictionary's Add so the filter's panel joins the active-filters area, but only
        /// when called through a FilterController reference.
        /// </summary>
        public new void Add(string key, FilterItem value)
        {
            base.Add(key, value);
            Filters.Controls.Add(value);
        }

        public void RemoveAll()
        {
            if (List == null)
            {
                return;
            }
            
            // Dropping the model filter shows every item again, and IsDisplayed is reset by hand
            // because no predicate runs to set it.
            List.ModelFilter = null;

            Filters.Controls.Clear();
            Clear();

            foreach (CleaningNode node in List.Objects)
            {
                node.IsDisplayed = true;
            }
        }

        public void RemoveFilter(string key)
        {
            if (!ContainsKey(key))
            {
                return;
            }

            Filters.Controls.Remove(this[key]);
            Remove(key);
            // When the last filter is removed, the rebuilt predicate loops over no entries and so
            // accepts every non-null item.
            ApplyFilter();
        }

        private void ApplyFilter()
        {
            if (List == null)
            {
                return;
            }
            
            try
            {
                List.UseFiltering = true;
                List.ModelFilter = new ModelFilter(x =>
                {
                    StatusLabel.Text = "Filtering...";

                    if (x == null)
                    {
                        return false;
                    }

                    var valid = false;

                    foreach (FilterItem filter in this.Values)
                    {
                        // PropertyName is looked up by reflection on the item's runtime type, so
                        // it must name a public property of that item.
                        var value = x.GetType().GetProperty(filter.PropertyName).GetValue(x, null);

                        if (filter.IsFuzzy)
                        {
                            // Fuzzy matching is a case-blind substring test: with value "Picture
                            // 3" and filter "pic", "PICTURE 3" contains "PIC" and the item passes.
                            valid = Convert.ToString(value).ToUpper().Contains(Convert.ToString(filter.Value).ToUpper());
                        }
                        else
                        {
                            valid = Equals(value, filter.Value);
                        }
                        
                        x.GetType().GetProperty("IsDisplayed").SetValue(x, valid);

                        // Filters are combined with AND, so the first filter that fails hides the
                        // item and the remaining filters are not checked.
                        if (!valid)
                        {
                            return false;
                        }
                    }

                    x.GetType().GetProperty("IsDisplayed").SetValue(x, true);
                    return true;
                });

                List.EndUpdate();
                Pane.UpdateStatusLabelToItemCount();
               
            }
            catch (Exception e)
            {
                // Errors are logged rather than thrown, so a bad filter leaves the list as it was.
                ErrorLogger.LogError(e, MethodSource.Excel, false, "ApplyFilter");
            }
        }
    }
}
