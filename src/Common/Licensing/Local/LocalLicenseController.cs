/*
 * Reads, writes and deletes the license as a JSON file at the path LocalStorageController gives
 * for StorageLocation.License. Failures are logged and turned into null or false rather than
 * thrown, so callers only learn whether a usable license exists. RemoveLicense is the one member
 * that talks to the user, asking for confirmation unless silent.
 */
using System;
using Newtonsoft.Json;

using System.IO;
using IxreLio.Common.LocalStorage;
using IxreLio.Common.Licensing.License;
using System.Windows.Forms;

using IxreLio.Common.Errors;

namespace IxreLio.Common.Licensing.Local
{
    internal static class LocalLicenseController
    {
        internal static LicenseData ReadLicense()
        {
            try
            {
                string licenseFilePath = LocalStorageController.GetFilePath( StorageLocation.License );

                // An empty path or a missing file both mean no license and return null. A file
                // that deserializes to nothing also yields null.
                if ( !String.IsNullOrEmpty( licenseFilePath ) && File.Exists( licenseFilePath ) )
                {
                    using ( StreamReader r = File.OpenText( licenseFilePath ) )
                    {
                        JsonSerializer serializer = new JsonSerializer();
                        return ( LicenseData ) serializer.Deserialize( r, typeof( LicenseData ) );
                    }
                }
                else
                {
                    return null;
                }
            }
            catch ( Exception e )
            {
                ErrorLogger.LogError( e, MethodSource.Library, false, "ReadLicense" );
                return null;
            }
        }

        internal static void WriteLicense( LicenseData l)
        {
            try
            {
                string licenseFilePath = LocalStorageController.GetFilePath( StorageLocation.License );

                if ( !String.IsNullOrEmpty( licenseFilePath ) )
                {
                    try
                    {
                        // Overwrites any previous license file with the whole serialized object.
                        File.WriteAllText( licenseFilePath, JsonConvert.SerializeObject( l ) );
                    }
                    catch ( Exception e )
                    {
                        ErrorLogger.LogError( e, MethodSource.Library, false, "WriteLicense" );
                    }
                }
            }
            catch ( Exception e )
            {
                ErrorLogger.LogError( e, MethodSource.Library, false, "WriteLicense" );
            }
        }

        internal static bool RemoveLicense( bool silent = false)
        {
            bool logout = false;

            // Silent callers skip the confirmation and always go on to delete.
            if ( !silent )
            {
                logout = MessageBox.Show( "Do you really want to log out?", "Confirm log out", MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.Yes;
            }
            else
            {
                logout = true;
            }

            if ( logout)
            {
                string licenseFilePath = LocalStorageController.GetFilePath( StorageLocation.License );

                try
                {
                    if ( !String.IsNullOrEmpty( licenseFilePath ) )
                    {
                        // File.Delete does not throw when the file is already gone, so a second
                        // logout also succeeds.
                        File.Delete( licenseFilePath );
                    }

                    // Only a non-silent call reports a file that survived deletion; a silent call
                    // returns true even then. An empty path also returns true, because nothing is
                    // deleted and File.Exists is false.
                    if ( File.Exists( licenseFilePath ) && !silent )
                    {
                        MessageBox.Show( "There was an Error while logging out. Please try again later." );
                    }
                    else
                    {
                        return true;
                    }
                }
                catch ( Exception e )
                {
                    ErrorLogger.LogError( e, MethodSource.Library, false, "RemoveLicense" );
                }
            }

            // Reached when the user declined, when deletion threw, or when the file survived a
            // non-silent delete.
            return false;
        }

        internal static String TryGetLocalUsername()
        {
            try
            {
                // Read fresh from disk each time; the result is null when no license exists,
                // otherwise whatever member_nm holds.
                LicenseData licData = ReadLicense();

                if ( licData != null )
                {
                    return licData.member_nm;
                }
            }
            catch ( Exception e )
            {
                ErrorLogger.LogError( e, MethodSource.Library, false, "TryGetLocalUsername" );
            }

            return null;
        }
    }
}
