/*
 * Answers the message boxes a job shows on this thread: a WinForms timer polls every 100 ms and
 * ticks only while the thread pumps messages, as a modal box's loop does. Any form with a
 * non-public field msgbox_text has its text kept in order, gets the given result and closes. The
 * timer stops even if the job throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace JalmeRia.Tests
{
    /// <summary>Closes the message boxes a job shows, the way a user would, and keeps their texts.</summary>
    internal static class Dialogs
    {
        internal static List<string> Answer(Action job, DialogResult answer = DialogResult.OK)
        {
            var texts = new List<string>();
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // ToList copies the open forms first, because closing one changes
                // Application.OpenForms while it is being walked.
                foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                {
                    var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text == null) continue;
                    texts.Add((string)text.GetValue(form));
                    form.DialogResult = answer;
                    form.Close();
                }
            };
            timer.Start();
            try { job(); }
            finally { timer.Stop(); timer.Dispose(); }
            return texts;
        }
    }
}
