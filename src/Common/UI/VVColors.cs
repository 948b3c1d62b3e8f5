/*
 * Holds the primary and error colours, and a button that switches between the primary look and a
 * grey look as it is enabled or disabled.
 */
using System.Drawing;
using System.Windows.Forms;

namespace IxreLio.Common.UI
{
    internal class JalmeRiaButton : Button
    {
        internal JalmeRiaButton()
        {
            // The colours are applied only when Enabled changes, so a new button keeps the default
            // look until then.
            EnabledChanged += JalmeRiaButton_EnabledChanged;
            Cursor = Cursors.Hand;
        }

        private void JalmeRiaButton_EnabledChanged(object sender, System.EventArgs e)
        {
            BackColor = Enabled ? VVColors.Primary : SystemColors.InactiveBorder;
            ForeColor = Enabled ? Color.White : Color.DarkGray;
            FlatAppearance.BorderColor = Enabled ? VVColors.Primary : Color.LightGray;
        }
    }


    public static class VVColors
    {
        public static Color Primary => Color.FromArgb(0, 112, 184);
        public static Color Error => Color.FromArgb(253, 50, 48);
    }
}
