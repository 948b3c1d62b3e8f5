/*
 * Decides whether the user holds a valid license, either offline from the stored license file or
 * online by logging in to the API and taking the server's answer. Every check follows the same
 * chain: read or fetch LicenseData, verify its signature, then run CheckLicenseDate for both the
 * 30-day server-contact window and the license end date. CurrentLicense is shared state that each
 * public check overwrites with what it read or fetched. When VerificationFailedSilently is set,
 * the next VerifyLicense call shows VerificationFailMessage and runs an interactive login.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IxreLio.Common.Api;

using IxreLio.Common.Licensing.Local;
using IxreLio.Common.Licensing.LogIn;

using System.Windows.Forms;
using System.Security.Cryptography;

using IxreLio.Common.LocalStorage;
using IxreLio.Common.Usage;
using IxreLio.Common.Errors;

namespace IxreLio.Common.Licensing.License
{
    public static class LicenseController
    {
        #region Public Properties
        /// <summary>
        /// Overwritten by every public check, so it holds the last license read or fetched,
        /// including a null or failed one.
        /// </summary>
        public static LicenseData CurrentLicense { get; private set; }

        public static Boolean VerificationFailedSilently { get; set; } = false;

        public static String VerificationFailMessage { get; set; } = null;
        #endregion

        #region Public Functions
        /// <summary>
        /// looks at the current license without connecting to the API
        /// </summary>
        /// <returns>License is correct and within date</returns>
        public static bool VerifyLocalLicense( bool vba = false)
        {
            // Returns true only when a license file exists, its signature verifies and
            // CheckLicenseDate passes in silent mode; every other outcome is false. With vba set,
            // exceptions go to the caller instead of being logged.
            try
            {
                CurrentLicense = LocalLicenseController.ReadLicense();
                if ( CurrentLicense != null )
                {
                    if ( CurrentLicense.VerifySignature() )
                    {
                        return CheckLicenseDate( CurrentLicense, true );
                    }
                }
            }
            catch ( Exception e )
            {
                if ( vba )
                {
                    throw e;
                }
                else
                {
                    ErrorLogger.LogError( e, MethodSource.Library, false, "VerifyLocalLicense" );
                }
            }

            return false;
        }

        /// <summary>
        /// looks at the current license of a specific model, if it's downloaded
        /// </summary>
        /// <returns>License is correct and within date</returns>
        public static bool VerifyModelLicense( String model, bool vba = false )
        {
            try
            {
                // The file is read again after VerifyLocalLicense has loaded it, and that license
                // is then asked whether the given model is covered.
                if ( VerifyLocalLicense() )
                {
                    CurrentLicense = LocalLicenseController.ReadLicense();
                    return CurrentLicense.IsModelLicensed( model );
                }
            }
            catch ( Exception e)
            {
                if (vba)
                {
                    throw e;
                }
                else
                {
                    ErrorLogger.LogError( e, MethodSource.Library, false, "VerifyModelLicense" );
                }
            } 

            return false;
        }

        public static string GetModelVersion( String model )
        {
            try
            {
                if ( VerifyLocalLicense() )
                {
                    CurrentLicense = LocalLicenseController.ReadLicense();
                    return CurrentLicense.GetModelVersion( model );
                }
            }
            catch ( Exception e )
            {
                ErrorLogger.LogError( e, MethodSource.Library, false, "GetModelVersion" );
            }

            // Fixed marker returned when the local license does not verify or reading it throws.
            return "NO_LICENSE";
        }

        /// <summary>
        /// Verifies the license if is correct and requests login if it needs to be verified
        /// </summary>
        /// <param name="silent">shows error messages or not</param>
        /// <returns>License correct or not</returns>
        public static async Task<bool> VerifyLicense( bool silent = false, bool fromUserAction = false )
        {
            // When the flag is set, the stored message is shown unless the call came from a user
            // action. The flag is cleared before recursing so the retry cannot loop on it, and the
            // retry runs non-silently, which opens the login dialog.
            if ( VerificationFailedSilently )
            {
                if (!fromUserAction)
                {
                    MessageBox.Show( $"Your local license does not match the one stored on the JalmeRia server:\n\n{VerificationFailMessage}\n\nYou have been logged out, please sign in again. Please note that you can only log in on one device at a time.", "JalmeRia Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
                }

                VerificationFailedSilently = false;
                return await VerifyLicense( false );
            }

            bool licensed = false;
            LogInData logInData = null;

            try
            {
                CurrentLicense = LocalLicenseController.ReadLicense();

                // A silent check needs stored credentials, so without a license file it stops here
                // without contacting the server.
                if ( silent )
                {
                    if ( CurrentLicense == null )
                    {
                        return false;
                    }
                }

                // Each pass gets credentials, posts them to the API and validates the result. In
                // silent mode the credentials come from the stored license; otherwise the login
                // dialog is shown on every pass. A null result ends the check with false.
                do
                {
                    logInData = GetLogInData( CurrentLicense, silent );
                    if (logInData == null)
                    {
                        return false;
                    }

                    var license = await FetchCurrentLicense( logInData, silent );

                    // A null reply keeps the license read from disk, so a failed request falls
                    // back to the local copy.
                    if ( license != null )
                    {
                        CurrentLicense = license;
                    }

                    if ( CurrentLicense == null || CurrentLicense.IsEmpty() )
                    {
                        // With fromUserAction, continue jumps to the loop condition. That
                        // condition still holds because logInData is set and licensed is false, so
                        // the user is prompted again.
                        if ( fromUserAction )
                        {
                            continue;
                        }
                        else
                        {
                            return false;
                        }
                    }

                    // verify license signature
                    if ( !CurrentLicense.VerifySignature() )
                    {
                        // Interactive calls drop the bad license and prompt again; silent calls
                        // give up.
                        if ( !silent )
                        {
                            MessageBox.Show( $"Your current login and license data could not be verified and seem to be damaged or wrong. Please try logging in again!", "Error verifying JalmeRia license", MessageBoxButtons.OK, MessageBoxIcon.Warning );
                            CurrentLicense = null;
                            continue;
                        }
                        else
                        {
                            return false;
                        }
                    }

                    // Date failures return at once, so the loop ends normally only with licensed
                    // true.
                    licensed = CheckLicenseDate( CurrentLicense, silent );
                    if ( !licensed )
                    {
                        return false;
                    }
                }
                while ( logInData != null && !licensed );
                
            }
            catch ( Exception e )
            {
                // A non-numeric timestamp in the license also lands here, because CheckLicenseDate
                // converts it outside its own try block.
                if ( !silent )
                {
                    MessageBox.Show( "There was an error during the licensing process. Please try again at a later time", "Error during licensing", MessageBoxButtons.OK, MessageBoxIcon.Error );
                }
                ErrorLogger.LogError( e, MethodSource.Library, false, "VerifyLicense" );
                licensed = false;
            }

            try
            {
                // Reached with licensed false only through the catch block, because all other
                // failures return earlier. The stored license is then deleted without a
                // confirmation prompt.
                if ( !licensed && logInData != null )
                {
                    LocalLicenseController.RemoveLicense( true );
                }
            }
            catch
            {
            }
            
            return licensed;
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Checks the date of the license
        /// </summary>
        /// <returns>License correct or not</returns>
        private static bool CheckLicenseDate( LicenseData l, bool silent )
        {
            // Both fields are required; a license missing either one is treated as invalid.
            if ( String.IsNullOrEmpty( l.timestamp ) || String.IsNullOrEmpty( l.license_dt ) )
            {
                return false;
            }

            //is last verification more than 30 days ago?
            Int64 unixTimeStampLastServerContact = Convert.ToInt64( l.timestamp );
            DateTime currTime = DateTime.Now;
            DateTime lastServerContact = DateTimeOffset.FromUnixTimeSeconds( unixTimeStampLastServerContact ).DateTime;
            // The license must have reached the server within the last 30 days: with the last
            // contact 29 days ago the check continues, and at 30 days or more it fails.
            DateTime oldestPossibleLicense = lastServerContact.AddDays( 30 );

            if ( DateTime.Compare( currTime, oldestPossibleLicense ) >= 0 )
            {
                if ( !silent )
                {
                    MessageBox.Show( "The last time you received an update from the JalmeRia-Server was more than 30 days ago. Please connect to the internet.", "JalmeRia Update pending", MessageBoxButtons.OK, MessageBoxIcon.Error );
                }
                return false;
            }
            else
            {
                //check is valid date
                try
                {
                    // One day is added so the license stays valid for the whole of its last day:
                    // for a license_dt of day D the cutoff is midnight at the start of D+1. The
                    // expiry message is shown whatever silent says.
                    var licenseDate = DateTime.ParseExact( l.license_dt, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture ).AddDays(1);
                    if ( DateTime.Compare( licenseDate, currTime ) < 0 )
                    {
                        MessageBox.Show( $"Your license has expired! Please resubscribe.", "JalmeRia license expired", MessageBoxButtons.OK, MessageBoxIcon.Error );
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                catch ( Exception e )
                {
                    // A license_dt that is not in yyyyMMdd form makes ParseExact throw, and the
                    // license is treated as invalid.
                    ErrorLogger.LogError( e, MethodSource.Library, false, "CheckLicenseDate" );
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the log in data of the user, it can be fetched from the current license or requested from the user
        /// </summary>
        /// <returns>Log in data of the user</returns>
        private static LogInData GetLogInData( LicenseData l, bool silent )
        {
            // Silent mode with a license reuses its stored credentials, and silent mode without
            // one returns null. Any non-silent call opens the login dialog, even when a license
            // exists.
            if ( l != null & silent )
            {
                return l.GetLogInData();
            }
            else
            {
                if ( silent )
                {
                    return null;
                }
                else
                {
                    return LogInController.RequestLogIn();
                }
            }
        }

        /// <summary>
        /// Fetches the current license from the API
        /// </summary>
        private static async Task<LicenseData> FetchCurrentLicense( LogInData l, bool silent )
        {
            if ( l != null )
            {
                // A null response means no license was obtained. Otherwise the response's Show is
                // called with the silent flag before its license data is returned.
                var loginResponse = await ApiController.PostLogIn( l );

                if ( loginResponse != null )
                {
                    loginResponse.Show( silent );
                    return loginResponse.LicenseData;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the local license file
        /// </summary>
        public static bool LogOut()
        {
            // Asks the user to confirm before deleting the license file; returns false if the user
            // declines or the deletion fails.
            return LocalLicenseController.RemoveLicense();
        }
        #endregion

        #region Form Controller Functions
        /// <summary>
        /// Gets the current license information
        /// </summary>
        /// <returns>Returns license information</returns>
        public static string GetLicenseText()
        {
            // Builds the text for the license form: a fixed header, then either a login hint or
            // the license's own summary, then the website resource and a closing note.
            string licenseText = $"This add-in is created by JalmeRia\n\n";

            var license = LocalLicenseController.ReadLicense();
            if ( license == null )
            {
                licenseText += "Please log in to use this add-in and open our models.\nIf you have no account, get it at our website:";
            }
            else
            {
                licenseText += license.GetLicenseInfo();
            }

            licenseText += $"\n{Properties.Resources.Website}\n\nThis is the latest version of our add-in. We will notify you of updates as soon as they are available.";

            return licenseText;
        }
        #endregion
    }
}
