/*
 * Shows the modal login dialog and remembers the last member name. That name is seeded from the
 * stored license when the class is first used and updated by the form controller on each submitted
 * login.
 */
using System;

using IxreLio.Common.Licensing.Local;
using IxreLio.Common.Licensing.Security;

namespace IxreLio.Common.Licensing.LogIn
{
    internal static class LogInController
    {
        internal static string LastMemberName = LocalLicenseController.TryGetLocalUsername();

        internal static LogInData RequestLogIn()
        {
            using ( var form = new LogInForm() )
            {
                form.ShowDialog();
                return form.LogInData;
            }
        }

        internal static bool HasLastMemberName()
        {
            return !String.IsNullOrEmpty( LastMemberName );
        }

    }
}
