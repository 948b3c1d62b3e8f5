/*
 * Declares a dual COM interface, so its members are reachable both through a vtable and through
 * IDispatch by name, as late-bound VBA uses. Reordering or inserting members shifts the vtable
 * slots that early-bound clients were compiled against.
 */
using System.Runtime.InteropServices;

namespace IxreLio
{
    // The public API of the add-in, called from Excel VBA through the COM add-in's Object.
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IJalmeRiaFunctions
    {
        string OpenWebPane(string title, string url);
        string GetLicenseData();
        bool IsAddInLicensed();
        bool IsModelLicensed(string model);
        string GetFilePassword();
        string GetSheetPassword();
        string GetModelVersion(string model);
        void CallApi(string name, object parameters);
        bool GetApiSuccessStatus();
        string GetApiMessage();
        int GetApiResponseRows();
        string[] GetApiResponseColumnHeaders();
        object[] GetApiResponseRow(int row);
        int GetApiResponseColumns();
    }
}
