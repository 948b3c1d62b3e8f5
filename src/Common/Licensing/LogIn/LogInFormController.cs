/*
 * Wires the login form's button to a handler that checks both fields are filled and builds
 * LogInData from them plus the ID from UserIDController. It then records the username as
 * LastMemberName and closes the form.
 */
using System;
using System.Windows.Forms;

using IxreLio.Common.Api;
using IxreLio.Common.Licensing.Security;
using IxreLio.Common.Errors;

namespace IxreLio.Common.Licensing.LogIn
{
    internal class LogInFormController
    {
        private readonly LogInForm _form;
        public LogInData LogInData { get; internal set; }

        internal LogInFormController( LogInForm f )
        {
            _form = f;
            _form.LogInButton.Click += LogIn;
        }

        private void LogIn( object sender, EventArgs e )
        {
            var username = _form.UserTxt.Text;
            var password = _form.PWTxt.Text;

            // An empty field keeps the form open with a hint; whitespace-only text passes this
            // check.
            if ( String.IsNullOrEmpty( username ) )
            {
                MessageBox.Show( "Please enter your username or your email.", "Please fill all fields" );
                return;
            }

            if ( String.IsNullOrEmpty( password ) )
            {
                MessageBox.Show( "Please enter your password.", "Please fill all fields" );
                return;
            }

            string id = UserIDController.GetUniqueUserID();
            // No token is set here; the password carries the login.
            LogInData = new LogInData( username, id, password, null );

            LogInController.LastMemberName = username;

            _form.Close();
        }
    }
}
