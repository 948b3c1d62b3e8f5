// Stand-in for System.Runtime.InteropServices.Marshal's COM calls: the add-in's build points ReleaseComObject, IsComObject and GetActiveObject here.
using System.Runtime.InteropServices;
using OfficeStandIn;
using InteropMarshal = System.Runtime.InteropServices.Marshal;

namespace ComRelease
{
    /// <summary>Stand-in Office objects count as COM objects already released; real COM objects go on to Marshal.</summary>
    public static class Marshal
    {
        /// <summary>
        /// Marshal itself would throw ArgumentException for these non-COM objects.
        /// </summary>
        public static int ReleaseComObject(object o) => o is ComObject ? 0 : InteropMarshal.ReleaseComObject(o);

        public static int FinalReleaseComObject(object o) => o is ComObject ? 0 : InteropMarshal.FinalReleaseComObject(o);

        public static bool IsComObject(object o) => o is ComObject || InteropMarshal.IsComObject(o);

        /// <summary>The stand-in application registered under progID ("Excel.Application", ...), else COMException as Marshal throws (MK_E_UNAVAILABLE).</summary>
        public static object GetActiveObject(string progID)
            => RunningApplications.Get(progID) ?? throw new COMException("Operation unavailable (" + progID + ")", unchecked((int)0x800401E3));
    }
}
