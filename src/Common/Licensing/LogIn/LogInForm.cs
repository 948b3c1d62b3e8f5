/*
 * Builds a fixed-size log-in dialog with user and password boxes and a Log In button. When a last
 * member name is known, the user box is prefilled and focus starts in the password box.
 */
using System.Drawing;
using System.Windows.Forms;

namespace IxreLio.Common.Licensing.LogIn
{
    internal class LogInForm : Form
    {
        private readonly LogInFormController _controller;

        internal TextBox UserTxt;
        internal TextBox PWTxt;
        internal Button LogInButton;

        internal LogInData LogInData => _controller.LogInData;

        internal LogInForm()
        {
            InitializeComponent();

            if (LogInController.HasLastMemberName())
            {
                UserTxt.Text = LogInController.LastMemberName;
                ActiveControl = PWTxt;
            }

            // The controller is created last, once UserTxt, PWTxt and LogInButton exist.
            _controller = new LogInFormController(this);
        }

        private void InitializeComponent()
        {
            var userLabel = new Label { Text = "Username or email", Location = new Point(12, 15), AutoSize = true };
            UserTxt = new TextBox { Name = "UserTxt", Location = new Point(12, 35), Width = 280 };
            var pwLabel = new Label { Text = "Password", Location = new Point(12, 65), AutoSize = true };
            PWTxt = new TextBox { Name = "PWTxt", Location = new Point(12, 85), Width = 280, PasswordChar = '*' };
            LogInButton = new Button { Name = "LogInButton", Text = "Log In", Location = new Point(12, 120), Width = 280, Height = 28 };

            Text = "JalmeRia Log In";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(304, 162);
            AcceptButton = LogInButton;
            Controls.AddRange(new Control[] { userLabel, UserTxt, pwLabel, PWTxt, LogInButton });
        }
    }
}
