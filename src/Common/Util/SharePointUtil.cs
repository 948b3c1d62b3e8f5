using System;

namespace IxreLio.Common.Util
{
    internal static class SharePointUtil
    {
        /// <summary>
        /// True when the file lives on the web (SharePoint / OneDrive), i.e. its FullName is an http(s) URL
        /// </summary>
        internal static bool IsSavedOnWeb(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
                return false;

            // Local and UNC paths parse as file URIs, so only http and https count as web.
            return Uri.TryCreate(fullName, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
    }
}
