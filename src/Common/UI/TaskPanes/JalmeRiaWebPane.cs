/*
 * Shows any absolute URL in an embedded browser and switches to a full-size error label when the
 * text is not an absolute URI or navigation throws. Both controls are created in OnAfterCreate, so
 * UpdateUrl needs that call first. Using the parameterless base constructor means no title and no
 * resize debouncing.
 */
using System;
using System.Windows.Forms;

namespace IxreLio.Common.UI.TaskPanes
{
    public class JalmeRiaWebPane : JalmeRiaTaskPane
    {

        private WebBrowser Browser { get; set; }
        private Label ErrorLabel { get; set; }

        public JalmeRiaWebPane() { }

        protected internal override void OnAfterCreate()
        {
            base.OnAfterCreate();
            Browser = new WebBrowser { Dock = DockStyle.Fill };
            Controls.Add(Browser);
            ErrorLabel = new Label { Visible = false };
            Controls.Add(ErrorLabel);
        }
        private void ShowError(string text)
        {
            Browser.Visible = false;
            ErrorLabel.Text = text;
            ErrorLabel.Dock = DockStyle.Fill;
            ErrorLabel.Visible = true;
        }
        /// <summary>
        /// Uri.TryCreate with UriKind.Absolute rejects the default empty string and relative text
        /// such as "page.html", and both end in the error label.
        /// </summary>
        public void UpdateUrl(string url = "")
        {
            try
            {
                if (Uri.TryCreate(url, UriKind.Absolute, out _))
                {
                    ErrorLabel.Visible = false;
                    Browser.Visible = true;
                    Browser.Navigate(url);
                }
                else
                {
                    ShowError("MALFORMED URI! THE URI HAS TO BE IN FORMAT {Protocol}://www.{address}.{domain}, e.G. https://www.google.com");
                }
            }
            catch (Exception e)
            {
                ShowError("There was an error: " + e.Message);
            }

        }
    }
}
