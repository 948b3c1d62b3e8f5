using Microsoft.Office.Interop.PowerPoint;
using System.Windows.Forms;
using IxreLio.PowerPoint.Selection;
using PP = Microsoft.Office.Interop.PowerPoint;

namespace IxreLio.PowerPoint.TOC
{
    /// <summary>
    /// A slide entry for the table of contents, backed by the slide's item data.
    /// </summary>
    public class TocSlide
    {
        #region Properties
        internal PPItem Source { get; set; }

        public string Name { get { return Source?.SlideTitle ?? ""; } }
        public int SlideID
        {
            get
            {
                return Source?.SlideID ?? -1;
            }
        }
        public string TocID { get; private set; }
        public bool IsSelected { get; set; }
        public bool IsValid
        {
            get
            {
                // A missing Source gives "" and -1, so the entry is never valid without a titled
                // slide.
                return !string.IsNullOrEmpty(Name) && SlideID > 0;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Has a side effect: a slide without a TocID gets one written by this constructor.
        /// </summary>
        internal TocSlide(PP.Slide slide, PP.Presentation p, bool isSelectedInitially = false)
        {
            // If there is a TocID on the slide, it means it's already a TocSlide
            TocID = TocController.GetTocIdFromSlide(slide);

            // If it's not a TocSlide yet, set it by creating a new TocID
            if (string.IsNullOrEmpty(TocID))
                TocID = TocController.SetTocIdForSlide(slide);

            Source = new PPItem(slide, p);

            IsSelected = isSelectedInitially;
        } 
        #endregion
    }
}
