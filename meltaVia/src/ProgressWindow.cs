/*
 * A fixed dialog whose worker-facing methods only write shared fields under one lock. A 100 ms
 * timer on the UI thread copies those fields into the label and the bar. Cancel only raises a flag
 * that the worker reads through IsAborting; the worker has to stop on its own and then call End,
 * which is the only way the window closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace meltaVia
{
    /// <summary>
    /// A modal progress window. The worker may call it from any thread, even before the window has shown:
    /// the calls only store the state, and a timer on the window's own thread shows it and closes the
    /// window once End has been called.
    /// </summary>
    public class ProgressWindow : Form, IProgressCallback
    {
        private readonly Label labelText = new Label();
        private readonly ProgressBar progressBar = new ProgressBar();
        private readonly Button buttonCancel = new Button();
        private readonly Timer timer = new Timer();
        private readonly object sync = new object();
        private string text = "";
        private int minimum;
        private int maximum = 100;
        private int value;
        private bool ended;
        /// <summary>
        /// Volatile because the Cancel button writes it on the UI thread and the worker reads it
        /// without taking the lock.
        /// </summary>
        private volatile bool aborting;

        public ProgressWindow()
        {
            ClientSize = new Size(460, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            // There is no control box, so the user can only press Cancel, and closing is left to
            // the timer after End.
            ControlBox = false;
            ShowInTaskbar = false;
            labelText.SetBounds(12, 12, 436, 36);
            labelText.AutoEllipsis = true;
            progressBar.SetBounds(12, 50, 436, 20);
            buttonCancel.SetBounds(373, 78, 75, 25);
            buttonCancel.Text = "Cancel";
            buttonCancel.Click += new EventHandler(buttonCancel_Click);
            Controls.AddRange(new Control[] { labelText, progressBar, buttonCancel });
            timer.Interval = 100;
            timer.Tick += new EventHandler(timer_Tick);
            // The timer starts only once the form has loaded, so no tick touches controls before
            // the window exists, and state stored earlier shows on the first tick.
            Load += delegate { timer.Start(); };
        }

        public bool IsAborting
        {
            get { return aborting; }
        }

        public void Begin(int minimum, int maximum)
        {
            lock (sync)
            {
                this.minimum = minimum;
                this.maximum = maximum;
                value = minimum;
            }
        }

        public void SetText(string text)
        {
            lock (sync)
            {
                this.text = text;
            }
        }

        public void StepTo(int val)
        {
            lock (sync)
            {
                value = val;
            }
        }

        public void End()
        {
            lock (sync)
            {
                ended = true;
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            aborting = true;
            // Disabling the button makes further clicks do nothing more; the window stays open
            // until the worker calls End.
            buttonCancel.Enabled = false;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            lock (sync)
            {
                labelText.Text = text;
                // Maximum is kept at least as large as minimum, so a backwards range such as
                // Begin(10, 5) shows as 10..10.
                progressBar.Maximum = Math.Max(minimum, maximum);
                progressBar.Minimum = minimum;
                // Value is clamped because ProgressBar throws on an out-of-range Value; with a
                // range of 0..100, StepTo(150) shows 100 and StepTo(-3) shows 0.
                progressBar.Value = Math.Max(minimum, Math.Min(progressBar.Maximum, value));
                // End only sets ended, so the window closes on the next tick after End, up to 100
                // ms later.
                if (ended)
                {
                    timer.Stop();
                    Close();
                }
            }
        }
    }
}
