/*
 * Builds the COM ProgID strings for three Office applications by adding ".Application" to each
 * property's own name, so Excel yields "Excel.Application".
 */
namespace IxreLio.Common.Util
{
    public static class COMNames
    {
        
        public static string Excel
        {
            get { return GetAppName(nameof(Excel)); }
        }
        public static string PowerPoint
        {
            get { return GetAppName(nameof(PowerPoint)); }
        }
        public static string Word
        {
            get { return GetAppName(nameof(Word)); }
        }

        private static string GetAppName(string appName)
        {
            return $"{appName}.Application";
        }
    }
}
