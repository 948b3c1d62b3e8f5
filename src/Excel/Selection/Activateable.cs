/*
 * Declares the single Activate contract that selectable Excel items implement.
 */
namespace IxreLio.Excel.Selection
{
    internal abstract class Activateable
    {
        internal abstract void Activate(bool scroll = false, bool offset = false);
    }
}
