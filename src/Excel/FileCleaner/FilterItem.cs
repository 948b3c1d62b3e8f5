/*
 * Draws one active filter as a bordered white panel holding a title label, a blue value label and
 * a red "X" label in a single table row. The panel keeps the property name, value and fuzzy flag
 * that FilterController reads when it tests items. Clicking the X asks the controller to remove
 * the filter by its title and then disposes the panel. Pointing at the X turns the whole panel red
 * until the pointer leaves.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace IxreLio.Excel.FileCleaner
{
    public class FilterItem : Panel
    {
        private readonly Label _filterText;
        private readonly Label _delete;
        public string PropertyName { get; }

        private readonly Label _filterValueLabel;

        public object Value { get; private set; }

        /// <summary>True if the filter shows the items whose property contains the value, ignoring case, rather than equals it</summary>
        public bool IsFuzzy { get; }

        /// <summary>
        /// The text is the title that FilterController uses as its dictionary key, which is why the
        /// delete handler passes it back to RemoveFilter.
        /// </summary>
        public FilterItem(FilterController filterController, string text, string propertyName, string valueName,  object value, bool isFuzzy = false)
        {
            var layout = new TableLayoutPanel();

            Value = value;
            IsFuzzy = isFuzzy;
            PropertyName = propertyName;

            _filterText = new Label()
            {
                Text = text + ": ",
                AutoSize = true,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft
            };

            _filterValueLabel = new Label
            {
                Text = valueName, 
                ForeColor = System.Drawing.Color.Blue,
                AutoSize = true,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft
            };

            _delete = new Label()
            {
                Text = "X",
                ForeColor = System.Drawing.Color.Red,
                AutoSize = true,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft
            };

            _delete.Click += (sender, e) =>
            {
                filterController.RemoveFilter(text);
                // Dispose comes after RemoveFilter, so the panel is already out of the controller
                // and its controls when it is destroyed.
                Dispose();
            };

            _delete.MouseEnter += _delete_MouseEnter;
            // MouseHover also highlights, so the red state returns if the pointer rests on the X
            // after something else has changed the look.
            _delete.MouseHover += _delete_MouseHover;
            _delete.MouseLeave += _delete_MouseLeave;

            layout.RowCount = 1;
            layout.ColumnCount = 3;
            layout.Dock = DockStyle.Fill;
            layout.ColumnStyles.Clear();
            // Three AutoSize columns together with AutoSize on the panel let it grow or shrink to
            // fit the title and value text.
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.Controls.Add(_filterText, 0, 0);
            layout.Controls.Add(_filterValueLabel, 1, 0);
            layout.Controls.Add(_delete, 2, 0);
            layout.AutoSize = true;

            AutoSize = true;
            Controls.Add(layout);
            BorderStyle = BorderStyle.FixedSingle;
            BackColor = System.Drawing.Color.White;
        }

        private void _delete_MouseLeave(object sender, EventArgs e)
        {
            UnhighlightDelete();
        }

        private void _delete_MouseHover(object sender, EventArgs e)
        {
            HighlightDelete();
        }

        private void _delete_MouseEnter(object sender, EventArgs e)
        {
            HighlightDelete();
        }

        private void HighlightDelete()
        {
            // A new Font is built from the current one on each highlight and unhighlight, so the
            // underline and bold go on and come off without touching the font family or size.
            _delete.Font = new Font(_delete.Font, FontStyle.Bold | FontStyle.Underline);
            BackColor = System.Drawing.Color.Red;
            _delete.ForeColor = System.Drawing.Color.White;
            _filterValueLabel.ForeColor = System.Drawing.Color.White;
            _filterText.ForeColor = System.Drawing.Color.White;
        }

        private void UnhighlightDelete()
        {
            _delete.Font = new Font(_delete.Font, FontStyle.Regular);
            BackColor = System.Drawing.Color.White;
            _delete.ForeColor = System.Drawing.Color.Red;
            _filterValueLabel.ForeColor = System.Drawing.Color.Blue;
            _filterText.ForeColor = System.Drawing.Color.Black;
        }

        /// <summary>
        /// Changes only the stored value and its label; FilterController.AddFilter applies the
        /// filter again after calling this.
        /// </summary>
        public void UpdateValue(object value, string name)
        {
            _filterValueLabel.Text = name;
            Value = value;
        }
    }
}
