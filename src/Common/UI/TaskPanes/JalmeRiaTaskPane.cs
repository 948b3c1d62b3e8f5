/*
 * Hides the pane's child controls while it is being resized and shows them again once resizing
 * pauses; it can also swap its content for a centred message view. Each Resize restarts a 200 ms
 * Windows Forms timer, so OnResizeLayout runs once on the UI thread after the last resize event of
 * a burst. While a message is shown, resize handling is skipped and all other controls stay
 * hidden. Subclasses add their own controls in OnAfterCreate.
 */
using IxreLio.Common.Links.Updating;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IxreLio.Common.UI.TaskPanes
{
    public class JalmeRiaTaskPane : System.Windows.Forms.UserControl
    {
        private JalmeRiaProgressBar Progress { get; set; }
        private TableLayoutPanel MessagePanel { get; set; }
        private Label MessageText { get; set; }
        private Button MessageViewAction { get; set; }
        /// <summary>
        /// True while SetMessageView shows a non-empty message. Only SetMessageView sets it, and
        /// the resize handler checks it.
        /// </summary>
        protected bool IsInMessageView { get; private set; }
        public string PaneTitle { get; set; }
        public bool Closed { get; private set;}
        public event EventHandler OnResizeLayout;
        public event EventHandler OnResizeStart;
        
        /// <summary>
        /// The titled constructor replaces this instance. The parameterless constructor keeps it,
        /// with no Tick handler and no Resize hook.
        /// </summary>
        private readonly Timer ResizeEndTimer = new Timer();
        internal int InitialWidth { get; private set; } = 750;
        
        public JalmeRiaTaskPane()
        {
        }

        public JalmeRiaTaskPane(string title, int width = 750)
        {
            DoubleBuffered = true;
            InitialWidth = width;
            PaneTitle = title;
            AutoScroll = true;
            ResizeEndTimer = new Timer {Interval = 200};
            ResizeEndTimer.Tick += ResizeEndTimer_Tick;
            Resize += JalmeRiaTaskPane_Resize;
            
        }

        /// <summary>
        /// Stopping before starting restarts the interval, so a stream of events 100 ms apart never
        /// ticks until they stop.
        /// </summary>
        private void JalmeRiaTaskPane_Resize(object sender, EventArgs e)
        {
            if (IsInMessageView)
            {
                return;
            }
            
            OnResizeStart?.Invoke(sender, e);

            foreach (Control control in Controls)
            {
                control.Visible = false;
            }

            ResizeEndTimer.Stop();
            ResizeEndTimer.Start();
        }

        /// <summary>
        /// Runs once per resize burst. Listeners lay out their controls while layout is suspended,
        /// and the children are shown only after ResumeLayout.
        /// </summary>
        private void ResizeEndTimer_Tick(object sender, EventArgs e)
        {
            ResizeEndTimer.Stop();
            SuspendLayout();
            OnResizeLayout?.Invoke(sender, e);
            ResumeLayout();

            foreach (Control control in Controls)
            {
                control.Visible = true;
            }
        }

        public void HideMessageView()
        {
            SetMessageView(null, loading: false);
        }

        /// <summary>
        /// A null or empty message leaves message view and shows the other controls again. A
        /// non-empty one hides them and adds a four-row panel: 50 px of space, 200 px for the text,
        /// 30 px for a marquee progress bar when loading is true, and the rest for a button added
        /// only when both action and actionText are given. Each call first disposes the previous
        /// panel, its font and the progress bar, so repeated calls do not stack panels.
        /// </summary>
        public void SetMessageView(string message, string actionText = null, EventHandler action = null, Bitmap icon = null, bool loading = false)
        {
            // hide all other controls when showing text
            IsInMessageView = !string.IsNullOrEmpty(message); ;
            
            //Remove unnecessary stuff
            Progress?.Dispose();
            Controls.Remove(Progress);
            Controls.Remove(MessageText);
            Controls.Remove(MessageViewAction);
            Controls.Remove(MessagePanel);
            MessageText?.Font.Dispose();
            MessagePanel?.Dispose();

            // Runs before the new panel is added, so the panel itself is never hidden.
            foreach (Control control in Controls)
            {
                control.Visible = !IsInMessageView;
            }
            
            if (!IsInMessageView)
            {
                return;
            }

            MessagePanel = new TableLayoutPanel
            {
                RowCount = 4,
                ColumnCount = 1,
                Dock = DockStyle.Fill
            };
            MessagePanel.RowStyles.Clear();
            MessagePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 50));
            MessagePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 200));
            MessagePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            MessagePanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            MessageText = new Label
            {
                Text = message,
                Width = (int) (Width * 0.95),
                Height = (int) (Height * 0.5),
                Font = new Font("Arial", 10, FontStyle.Bold),
                ForeColor = Color.Black,
                TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Fill,
            };
            
            MessagePanel.Controls.Add(MessageText, 0, 1);
            
            if (loading)
            {
                Progress = new JalmeRiaProgressBar { Dock = DockStyle.Fill };
                Progress.ToggleInfiniteScroll(true);
                MessagePanel.Controls.Add(Progress, 0, 2);
            }

            if (action != null && !string.IsNullOrEmpty(actionText))
            {
                MessageViewAction = ButtonFactory.GetButton(actionText, action, DockStyle.None, 250);
                MessageViewAction.Anchor = AnchorStyles.Top;
                MessageViewAction.Image = icon;
                MessagePanel.Controls.Add(MessageViewAction, 0, 3);
            }
            
            Controls.Add(MessagePanel);
        }

        /// <summary>
        /// Hook for subclasses to create their controls after the pane exists; the base does
        /// nothing.
        /// </summary>
        protected internal virtual void OnAfterCreate()
        {
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleMode = AutoScaleMode.Inherit;
            Name = "JalmeRiaTaskPane";
            Size = new Size(950, 681);
            ResumeLayout(false);
        }
    }
}
