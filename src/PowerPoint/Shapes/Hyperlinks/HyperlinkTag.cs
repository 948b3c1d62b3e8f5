/*
 * Holds a shape ID that only the class itself can set.
 */
namespace IxreLio.PowerPoint.Shapes.Hyperlinks
{
    internal class HyperlinkTag
    {
        internal int ShapeID { get; private set; }
        public HyperlinkTag () {}
    }
}
