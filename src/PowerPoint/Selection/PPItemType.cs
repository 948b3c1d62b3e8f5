/*
 * Names two kinds of PowerPoint item, text and shape.
 */
namespace IxreLio.PowerPoint.Selection
{
    internal enum PPItemType
    {
        Text,
        Shape,
    }
}
