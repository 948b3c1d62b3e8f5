/*
 * Holds a link's original text end and its current end, so later positions can be shifted by the
 * difference.
 */
namespace IxreLio.PowerPoint.Shapes.Hyperlinks
{
    internal class HyperlinkEnd
    {
        public int InitialEnd { get; set; }
        public int CurrentEnd { get; set; }

        public HyperlinkEnd(int end)
        {
            this.InitialEnd = end;
            this.CurrentEnd = end;
        }

        public void UpdateCurrentEnd(int end)
        {
            this.CurrentEnd = end;
        }
    }
}
