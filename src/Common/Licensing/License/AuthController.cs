/*
 * Tracks whether the user counts as logged in and keeps the add-in's dynamic buttons in step with
 * that flag. IsLoggedIn is written under a shared lock, and it has three sources: the local
 * license file alone (CheckAuthStatus), a server check (VerifyLicense, which CheckAuthStatusSilent
 * also runs in the background), or a logout, which clears it. Each path ends by asking the add-in
 * to refresh its buttons.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using IxreLio.Common.Licensing.Local;
using IxreLio.Common.LocalStorage;
using IxreLio.Common.Usage;

using IxreLio.Common.Errors;

namespace IxreLio.Common.Licensing.License
{
    internal static class AuthController
    {
        #region Private Properties
        private static BackgroundWorker VerificationWorker { get; set; }
        #endregion

        #region Public Properties
        static internal bool IsLoggedIn { get; set; }
        #endregion

        #region Public functions
        private static readonly object _lock = new object();

        internal static void CheckAuthStatusSilent()
        {
            if ( VerificationWorker == null )
            {
                // Created once and reused; calling RunWorkerAsync again while it is still busy
                // throws InvalidOperationException.
                VerificationWorker = new BackgroundWorker();
                VerificationWorker.DoWork += VerificationWorker_DoWork;
            }

            VerificationWorker.RunWorkerAsync();
        }

        internal static void CheckAuthStatus()
        {
            lock (_lock)
            {
                IsLoggedIn = LicenseController.VerifyLocalLicense();
                ThisAddIn.Instance?.InvalidateDynamicButtons();
            }
        }

        internal static async System.Threading.Tasks.Task VerifyLicense( bool silent = true, bool fromUserAction = false )
        {
            try
            {
                bool success = await LicenseController.VerifyLicense( silent, fromUserAction );

                lock (_lock)
                {
                    // If the check throws, IsLoggedIn keeps its previous value; only a completed
                    // check overwrites it.
                    IsLoggedIn = success;
                }

            }
            catch ( Exception e )
            {
                ErrorLogger.LogError( e, MethodSource.Library, false, "VerifyLicense" );
            }
            finally
            {
                ThisAddIn.Instance?.InvalidateDynamicButtons();
            }
        }

        internal static void LogOut()
        {
            try
            {
                if ( !LicenseController.LogOut() )
                {
                    return;
                }

                // Usage data is sent only after the license file was actually removed.
                UsageController.Send( true );
            }
            catch ( Exception e )
            {
                ErrorLogger.LogError( e, MethodSource.Library, false, "LogOut" );
            }
            finally
            {
                // This also runs after the early return above, so IsLoggedIn becomes false and the
                // buttons refresh whatever LicenseController.LogOut returned.
                lock ( _lock )
                {
                    IsLoggedIn = false;
                }

                ThisAddIn.Instance?.InvalidateDynamicButtons();
            }
        }
        #endregion

        #region Private Functions
        private static async void VerificationWorker_DoWork( Object sender, DoWorkEventArgs e )
        {
            // Runs with silent true, so a stored license supplies the credentials instead of a
            // login prompt, unless VerificationFailedSilently is set.
            await VerifyLicense();
        }
        #endregion
    }
}
