/*
 * Reads a shape's alternative text as its link ID through late binding, returning null when the
 * text is empty or the object cannot supply it.
 */
using Microsoft.Office.Interop.Word;

namespace IxreLio.Word.Shapes
{
    static partial class ShapeController
    {
        internal static string GetIdFromShape(dynamic withAlternativeText)
        {
            try
            {
                string result = withAlternativeText.AlternativeText;
                if (string.IsNullOrEmpty(result))
                {
                    return null;
                } else
                {
                    return result;
                }
            } catch
            {
                return null;
            }
        }
    }
}
