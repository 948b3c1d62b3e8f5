using BrightIdeasSoftware;
using IxreLio.Excel.Selection;

namespace IxreLio.Excel.FileCleaner
{
    public abstract class CleaningNode
    {
        internal ExcelItem ExcelSource { get; set; }
        public bool DeleteItem { get; set; }
        public string Name { get; set; }
        public string Source { get; set; }
        public bool IsDisplayed { get; set; } = true;

        /// <summary>
        /// A null Tooltip and an empty one both count as having no tooltip.
        /// </summary>
        public bool HasTooltip { get { return !string.IsNullOrEmpty(this.Tooltip); } }

        public void Activate()
        {
            // Nodes with no Excel source have nothing to activate, so the call returns without
            // doing anything instead of failing on a null source.
            if (this.ExcelSource == null) return;
            this.ExcelSource.Activate(false, false);
        }

        public string Tooltip { get; set; }

        /// <summary>
        /// Deletes the source of this node in Excel
        /// </summary>
        public abstract void Delete();

        /// <summary>
        /// Get an individual tooltip for a specific cell.
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <returns></returns>
        public abstract string GetTooltip(int columnIndex);

    }
}
