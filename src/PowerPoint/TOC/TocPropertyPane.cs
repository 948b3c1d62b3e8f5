/*
 * A task pane that lists every slide of a presentation, except the ToC slide being edited and any
 * other ToC slides, with check boxes marking which slides that ToC covers. UpdateSlide must run
 * before Save: it remembers the ToC slide, builds Slides in the same order as the check-box rows,
 * and sets the initial checks. Save writes the selected slides back as the ToC slide's range and
 * refreshes its table of contents; the ItemCheck handler keeps each TocSlide's IsSelected in step
 * with its row by index.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using IxreLio.Common.UI.TaskPanes;
using IxreLio.Common.UX;
using IxreLio.Common.Util;
using IxreLio.PowerPoint.Selection;
using PP = Microsoft.Office.Interop.PowerPoint;

namespace IxreLio.PowerPoint.TOC
{
    /// <summary>
    /// "Edit ToC slides": choose the slides listed on a Table-of-Contents slide
    /// </summary>
    public class TocPropertyPane : JalmeRiaTaskPane
    {
        private readonly CheckedListBox SlideList;
        private readonly Button SaveButton;
        /// <summary>
        /// Kept in the same order as the SlideList rows, because the ItemCheck handler finds a
        /// slide by the row index.
        /// </summary>
        private List<TocSlide> Slides = new List<TocSlide>();
        private PPItem TocSlideItem;
        /// <summary>
        /// Passed to RefreshTocSlide; after the first Save it is false, so later saves update the
        /// ToC as an existing one.
        /// </summary>
        private bool IsCreation;

        public TocPropertyPane() : base("Edit ToC slides", 500)
        {
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3, BackColor = Color.White };
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            SlideList = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
            // ItemCheck is raised before the box changes, so the new state is read from NewValue.
            SlideList.ItemCheck += (s, e) => Slides[e.Index].IsSelected = e.NewValue == CheckState.Checked;
            SaveButton = ButtonFactory.GetButton("Apply and update ToC", (s, e) => Save(), DockStyle.None, 180);
            layout.Controls.Add(LabelFactory.GetLabel("Slides listed in this Table of Contents:", LabelFactory.LabelFont.Bold), 0, 0);
            layout.Controls.Add(SlideList, 0, 1);
            layout.Controls.Add(SaveButton, 0, 2);
            Controls.Add(layout);
        }

        /// <summary>
        /// Lists the slides of p, checked if they are in the range of the ToC slide s (on creation: all titled slides after it)
        /// </summary>
        public void UpdateSlide(PP.Slide s, PP.Presentation p, bool isCreation)
        {
            HideMessageView();
            IsCreation = isCreation;
            // Keeps a PPItem rather than the slide object; Save looks the slide up again from it.
            TocSlideItem = new PPItem(s, p);
            int tocIndex = PPUtil.GetSlideIndex(s);
            List<string> range = TocController.GetTocSlideRangeFromTocSlide(s) ?? new List<string>();
            Slides = new List<TocSlide>();
            PP.Slides slides = p.Slides;
            try
            {
                // PowerPoint slide indexes start at 1, the same numbering as tocIndex.
                for (int i = 1; i <= slides.Count; i++)
                {
                    PP.Slide slide = slides[i];
                    try
                    {
                        // The continue still runs the finally block, so the skipped slide's COM
                        // reference is released too.
                        if (i == tocIndex || TocController.IsTocSlide(slide)) continue;
                        var t = new TocSlide(slide, p);
                        // Example: on creation with the ToC at index 2, titled slides at index 3
                        // and after start checked and slide 1 does not; otherwise a slide is
                        // checked only if its TocID is in the stored range.
                        t.IsSelected = isCreation ? t.IsValid && i > tocIndex : range.Contains(t.TocID);
                        Slides.Add(t);
                    }
                    finally
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(slide);
                    }
                }
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(slides);
            }
            SlideList.BeginUpdate();
            SlideList.Items.Clear();
            foreach (TocSlide t in Slides)
            {
                // The row shows the slide's SlideID, not its position in the presentation.
                SlideList.Items.Add($"{t.SlideID}. {(t.IsValid ? t.Name : "(slide has no title)")}", t.IsSelected);
            }
            SlideList.EndUpdate();
        }

        /// <summary>
        /// Stores the checked slides as the range of the ToC slide and refreshes its table of contents
        /// </summary>
        internal void Save()
        {
            // Save before any UpdateSlide, or with a ToC slide that can no longer be found, shows
            // the error and stores nothing.
            PP.Slide slide = TocSlideItem == null ? null : PPUtil.GetSlide(TocSlideItem);
            if (slide == null)
            {
                Notifications.ShowKnownError(KnownError.NoTocSlideSelected);
                return;
            }
            TocController.SetTocSlideRangeForTocSlide(slide, Slides.Where(x => x.IsSelected).ToList());
            TocController.RefreshTocSlide(slide, IsCreation); // releases slide
            IsCreation = false;
        }
    }
}
