// Stand-in for the Office host programs: the in-process clipboard that CopyPicture/Copy and Paste/PasteSpecial share.
using System.Collections.Generic;

namespace OfficeStandIn
{
    /// <summary>What was copied: a picture of a range or chart, or cells, or text.</summary>
    public class ClipItem
    {
        /// <summary>"picture", "cells" or "text".</summary>
        public string Kind;
        /// <summary>Where it was copied from, e.g. "[Book.xlsx]Sheet1!$A$1:$B$2" or "[Book.xlsx]Sheet1!Chart 1".</summary>
        public string Source;
        /// <summary>The cell texts of a copied range (rows of columns); empty for a chart.</summary>
        public List<List<string>> Cells = new List<List<string>>();
        /// <summary>Plain text of the copy.</summary>
        public string Text;
        public double Width;
        public double Height;
    }

    public static class Clipboard
    {
        public static ClipItem Current { get; set; }
        public static void Clear() => Current = null;

        /// <summary>How many of the next pastes fail, as when another program holds the clipboard: Office then throws.</summary>
        public static int BusyPastes { get; set; }

        /// <summary>What a paste takes from the clipboard.</summary>
        internal static ClipItem ForPaste()
        {
            if (BusyPastes > 0)
            {
                BusyPastes--;
                throw new System.Runtime.InteropServices.COMException("OpenClipboard Failed", unchecked((int)0x800401D0));
            }
            return Current ?? throw new System.InvalidOperationException("The clipboard is empty.");
        }

        /// <summary>A copied picture: as Office does, it is also put on the system clipboard as an enhanced metafile.</summary>
        public static void SetPicture(ClipItem picture)
        {
            Current = picture;
            // Only the source text is stored under the metafile format here. Office puts a drawn
            // picture there.
            System.Windows.Forms.Clipboard.SetData(System.Windows.Forms.DataFormats.EnhancedMetafile, picture.Source);
        }
    }
}
