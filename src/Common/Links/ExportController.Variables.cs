using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;
using IxreLio.Common.Util;

namespace IxreLio.Common.Links
{
    internal partial class ExportController
    {
        /// <summary>
        /// The document variable holding the text of a link, if it exists already
        /// </summary>
        internal static Variable FindExistingTextDocVariable(Document d, string name)
        {
            // Only the Variables collection is released here; the returned Variable belongs to the
            // caller, which must release it.
            Variables vars = null;
            try
            {
                vars = d?.Variables;
                return WordUtil.GetVariableByName(vars, name);
            }
            finally
            {
                if (vars != null) { Marshal.ReleaseComObject(vars); }
            }
        }
    }
}
