/*
 * Builds one block of the link info pane as a table layout. The link constructor puts the filename
 * across the top row, with the sheet, date and address beneath it. The filename, sheet and address
 * labels act as hyperlinks: a click calls GoToSource on the stored link for the file, the sheet or
 * the item, and hovering underlines them. The parameterless constructor instead shows an error
 * icon beside a "No sources found" label. It leaves _link null and wires no click or hover
 * handlers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Properties_Resources = IxreLio.Properties.Resources;

namespace IxreLio.Common.ExcelLinks.Information
{
    internal class LinkInfoItem : TableLayoutPanel
    {
        const int FontSize = 8;
        const string FontName = "Arial";

        ExcelLink _link;

        /// <summary>
        /// Fonts are created per instance and shared by its labels. The hover handlers swap between
        /// LabelFontBold and LabelFontUnderline, while the date label uses LabelFont and gets no
        /// hover events.
        /// </summary>
        Font LabelFontBold = new Font(FontName, FontSize, FontStyle.Bold);
        Font LabelFont = new Font(FontName, FontSize, FontStyle.Regular);
        Font LabelFontUnderline = new Font(FontName, FontSize, FontStyle.Underline | FontStyle.Bold);

        internal LinkInfoItem(ExcelLink link)
        {
            BackColor = Color.White;
            _link = link;
            Dock = DockStyle.Fill;
            AutoSize = true;
            RowCount = 2;
            ColumnCount = 3;

            // Layout: row 0 holds the filename, spanning all three columns; row 1 holds the sheet,
            // date and address in columns 0, 1 and 2.
            var filenameLabel = GetLabel(Color.Black, link.Filename, LabelFontBold);
            var sheetLabel = GetLabel(Color.Black, link.Sheet, LabelFontBold);
            var dateLabel = GetLabel(Color.Black, link.Date, LabelFont);
            var addressLabel = GetLabel(Color.Black, link.Address, LabelFontBold);

            AddLabelEvents(filenameLabel, File_Click);
            AddLabelEvents(sheetLabel, Sheet_Click);
            AddLabelEvents(addressLabel, Address_Click);

            Controls.Add(filenameLabel, 0, 0);
            Controls.Add(sheetLabel, 0, 1);
            Controls.Add(dateLabel, 1, 1);
            Controls.Add(addressLabel, 2, 1);

            SetColumnSpan(filenameLabel, 3);

            foreach (ColumnStyle style in ColumnStyles)
            {
                style.SizeType = SizeType.AutoSize;
            }
        }

        /// <summary>
        /// For a warning label when there are exports at the highest level in the selection that don't itself have a link
        /// </summary>
        public LinkInfoItem()
        {
            Dock = DockStyle.Fill;
            AutoSize = true;
            RowCount = 2;
            ColumnCount = 3;

            var pic = new PictureBox
            {
                Image = Properties_Resources.Error,
                Size = new Size(24, 24),
                Dock = DockStyle.Fill,
                SizeMode = PictureBoxSizeMode.Zoom
            };

            // The icon takes column 0 of row 0 and the label spans columns 1 and 2 beside it, with
            // its text vertically centred.
            var label = GetLabel(Color.Black, "No sources found", LabelFontBold);
            label.TextAlign = ContentAlignment.MiddleLeft;
            Controls.Add(label, 1, 0);
            Controls.Add(pic, 0, 0);
            SetColumnSpan(label, 2);

            foreach (ColumnStyle style in ColumnStyles)
            {
                style.SizeType = SizeType.AutoSize;
            }
        }

        private void AddLabelEvents(Label label, EventHandler onClick)
        {
            label.Click += onClick;
            label.MouseEnter += LinkedLabel_MouseEnter;
            label.MouseLeave += LinkedLabel_MouseLeave;
            label.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Always restores bold, which matches the starting font, because every label given hover
        /// events was created with LabelFontBold.
        /// </summary>
        private void LinkedLabel_MouseLeave(object sender, EventArgs e)
        {
            ((Label)sender).Font = LabelFontBold;
        }

        private void LinkedLabel_MouseEnter(object sender, EventArgs e)
        {
            ((Label)sender).Font = LabelFontUnderline;
        }

        private void Address_Click(object sender, EventArgs e)
        {
            _link?.GoToSource(SourceType.Item, false);
        }

        private void File_Click(object sender, EventArgs e)
        {
            _link?.GoToSource(SourceType.File, false);
        }

        private void Sheet_Click(object sender, EventArgs e)
        {
            _link?.GoToSource(SourceType.Sheet, false);
        }

        /// <summary>
        /// Every label auto-sizes to its text and fills its cell; the caller supplies colour, text
        /// and font.
        /// </summary>
        private Label GetLabel(Color color, string text, Font font)
        {
            return new Label
            {
                Dock = DockStyle.Fill,
                ForeColor = color,
                Text = text,
                Font = font,
                AutoSize = true
            };
        }
    }
}
