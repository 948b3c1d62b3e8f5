/*
 * Builds WinForms buttons and labels that share one look. GetButton creates a button, styles it
 * through ApplyStyle and attaches an optional click handler. ApplyStyle paints a flat button in
 * the given colour or the primary colour. It also hooks EnabledChanged, so the button turns grey
 * when disabled and takes its colour back when enabled. LabelFactory hands out left-aligned labels
 * that fill their container, and every label uses one of three static Font objects.
 */
using System.Drawing;
using System.Windows.Forms;

namespace IxreLio.Common.UI.TaskPanes
{
    public static class ButtonFactory
    {
        public static Button GetButton(string text, System.EventHandler onClick, DockStyle dock = DockStyle.None, int width = 90)
        {
            Button b = new Button()
            {
                Text = text,
                Dock = dock,
                Width = width,
            };

            // A single Button argument binds to the ApplyStyle(Button, Color?) overload, not the
            // params one, so the button gets the primary colour.
            ApplyStyle(b);

            if (onClick != null)
            {
                b.Click += onClick;
            }
            return b;
        }

        public static void ApplyStyle(params Button[] buttons)
        {
            foreach(var b in buttons)
            {
                // Inside the loop the call also binds to the single-button overload, so it does
                // not recurse.
                ApplyStyle(b);
            }
        }
        public static void ApplyStyle(Button btn, Color? backColor = null)
        {
            Color backColorResult = backColor ?? VVColors.Primary;
            btn.FlatStyle = FlatStyle.Flat;
            btn.FlatAppearance.BorderColor = backColorResult;
            btn.BackColor = backColorResult;
            btn.ForeColor = Color.White;
            btn.Cursor = Cursors.Hand;
            btn.ImageAlign = ContentAlignment.MiddleLeft;
            btn.TextAlign = ContentAlignment.MiddleCenter;

            btn.Height = 35;
            // The lambda captures backColorResult, so enabling the button again restores the
            // colour chosen here and not always the primary one. The handler runs only when
            // Enabled changes. A button that is already disabled when styled keeps the enabled
            // colours until its state next changes.
            btn.EnabledChanged += (sender, e) => Btn_EnabledChanged(sender, e, backColorResult);
        }

        private static void Btn_EnabledChanged(object sender, System.EventArgs e, Color backColor)
        {
            if (!(sender is Button b)) { return; }
            b.BackColor = b.Enabled ? backColor : Color.LightGray;
            b.ForeColor = b.Enabled ? Color.White : Color.DarkGray;
            b.FlatAppearance.BorderColor = b.Enabled ? backColor : Color.LightGray;
        }
    }

    public static class LabelFactory
    {
        public enum LabelFont
        {
            Regular,
            Bold,
            BoldUnderline,
        }
        private const int FontSize = 8;
        private const string FontName = "Arial";
        private static Font GetFont(LabelFont font)
        {
            // Regular, and any value that has no name in the enum, reaches the default branch.
            switch (font)
            {
                case LabelFont.Bold:
                    return LabelFontBold;
                case LabelFont.BoldUnderline:
                    return LabelFontUnderline;
                default:
                    return LabelFontRegular;
            }
        }

        /// <summary>
        /// These fonts are created once and given to every label, so no label's Font may be
        /// disposed while other labels still use it.
        /// </summary>
        private static readonly Font LabelFontBold = new Font(FontName, FontSize, FontStyle.Bold);
        private static readonly Font LabelFontRegular = new Font(FontName, FontSize, FontStyle.Regular);
        private static readonly Font LabelFontUnderline = new Font(FontName, FontSize, (FontStyle.Bold | FontStyle.Underline)); 

        public static Label GetLabel(string text, LabelFont font = LabelFont.Regular, Color? color = null)
        {
            return new Label()
            {
                Dock = DockStyle.Fill,
                ForeColor = color ?? Color.Black,
                TextAlign = ContentAlignment.MiddleLeft,
                Text = text,
                Font = GetFont(font),
                AutoSize = true,
            };
        }

    }



}
