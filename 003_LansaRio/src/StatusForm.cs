using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LansaRio.Properties;

namespace LansaRio
{
    /// <summary>
    /// Class: StatusForm
    /// Description: Shows the progress and the current step while the settings are applied.
    /// </summary>
    public class StatusForm : Form
    {
        public StatusForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called from the status thread; the window is updated on its own thread.
        /// </summary>
        internal void TriggerUpdate(int progress, string status)
        {
            if (IsHandleCreated && !IsDisposed)
            {
                BeginInvoke((MethodInvoker)delegate
                {
                    progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progress, progressBar.Maximum));
                    lblStatus.Text = status;
                });
            }
        }

        /// <summary>
        /// Hide and Visible are also set from the worker (Operations.ManageError); the window is
        /// shown and hidden on its own thread.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            if (IsHandleCreated && InvokeRequired)
            {
                Invoke(new Action<bool>(SetVisibleCore), value);
                return;
            }
            base.SetVisibleCore(value);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            progressBar = new ProgressBar();
            lblStatus = new Label();
            SuspendLayout();

            // progressBar
            progressBar.Location = new Point(12, 40);
            progressBar.Maximum = 100;
            progressBar.Name = "progressBar";
            progressBar.Size = new Size(376, 20);

            // lblStatus
            lblStatus.AutoEllipsis = true;
            lblStatus.Location = new Point(12, 12);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new Size(376, 20);

            // StatusForm
            ClientSize = new Size(400, 74);
            ControlBox = false;
            Controls.Add(lblStatus);
            Controls.Add(progressBar);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "StatusForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = Resources.MSG_Caption_LansaRio;
            TopMost = true;
            ResumeLayout(false);
        }

        private IContainer components = null;
        internal ProgressBar progressBar;
        private Label lblStatus;
    }
}
