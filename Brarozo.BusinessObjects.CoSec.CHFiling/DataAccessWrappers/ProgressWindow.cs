/*
 * Shows a small fixed dialog as soon as it is built, then updates it through Show(message,
 * percent). Each step pumps the message queue so the window repaints while the caller keeps the UI
 * thread busy.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Brarozo.BusinessObjects.CoSec.CHFiling.DataAccessWrappers
{
    /// <summary>
    /// The plain progress window the filing component shows outside batch runs.
    /// </summary>
    internal class ProgressWindow : Form
    {
        private readonly Label _message = new Label { Dock = DockStyle.Top, Height = 40, TextAlign = ContentAlignment.MiddleLeft };
        private readonly ProgressBar _bar = new ProgressBar { Dock = DockStyle.Top, Height = 20 };

        public ProgressWindow(string title)
        {
            Text = title;
            ClientSize = new Size(420, 70);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(_bar);
            Controls.Add(_message);
            Show();
            Application.DoEvents();
        }

        /// <summary>Shows the message and the percentage done (-1: unchanged).</summary>
        public void Show(string message, int percent)
        {
            _message.Text = message;
            if (percent >= 0)
            {
                // Capped at the bar's default maximum of 100, since setting Value above it throws.
                // A percent of 130 shows as 100.
                _bar.Value = System.Math.Min(percent, 100);
            }
            Application.DoEvents();
        }
    }
}
