/*
 * Shows an uninstall progress window and runs the removal on a thread-pool thread so the UI stays
 * responsive. When the form is first shown, BeginRemoval starts the activity bar and queues
 * Program.PerformRemoval, passing UpdateStatusThreadSafe so the worker can push status text back
 * through BeginInvoke. When the work ends, whether it finished or threw, CompleteRemoval runs on
 * the UI thread. It sets ProcessExitCode, rewrites the labels, reveals the close button and
 * schedules deletion of the running executable. The shared working flag blocks a second start and
 * cancels any close attempt while removal runs.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace BraroTec.Zenviza.Uninstall {
    internal sealed class UninstallProgressForm : Form {
        private readonly string installRoot;
        private readonly Texts text;
        private readonly Label heading;
        private readonly Label body;
        private readonly Label status;
        private readonly UninstallActivityBar activity;
        private readonly UninstallButton closeButton;
        private bool working;

        internal UninstallProgressForm(string root, string language) {
            installRoot = root;
            text = Texts.ForLanguage(language);
            Text = text.Title;
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            // The 900-wide client area matches the 260-wide rail plus the 640-wide content panel.
            // Sizes are scaled by hand through UninstallPalette.Scale, and AutoScaleMode.None
            // stops WinForms from scaling them a second time.
            ClientSize = new Size(UninstallPalette.Scale(900), UninstallPalette.Scale(520));
            AutoScaleMode = AutoScaleMode.None;
            Font = UninstallTypography.Create(language, 15F, FontStyle.Regular);
            BackColor = UninstallPalette.Canvas;

            // If icon extraction throws, the form keeps its default icon, and that default is what
            // the rail receives.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); }
            catch { }

            UninstallRail rail = new UninstallRail(Icon, language);
            rail.Location = new Point(UninstallPalette.Scale(0), UninstallPalette.Scale(0));
            rail.Size = new Size(UninstallPalette.Scale(260), UninstallPalette.Scale(520));
            Controls.Add(rail);

            Panel content = new Panel();
            content.Location = new Point(UninstallPalette.Scale(260), UninstallPalette.Scale(0));
            content.Size = new Size(UninstallPalette.Scale(640), UninstallPalette.Scale(520));
            content.BackColor = UninstallPalette.Canvas;
            Controls.Add(content);

            Label eyebrow = new Label();
            eyebrow.Location = new Point(UninstallPalette.Scale(34), UninstallPalette.Scale(34));
            eyebrow.Size = new Size(UninstallPalette.Scale(550), UninstallPalette.Scale(24));
            eyebrow.Font = UninstallTypography.Create(language, 13F, FontStyle.Bold);
            eyebrow.ForeColor = Color.FromArgb(42, 150, 130);
            eyebrow.Text = text.ProgressEyebrow;
            content.Controls.Add(eyebrow);

            heading = new Label();
            heading.Location = new Point(UninstallPalette.Scale(32), UninstallPalette.Scale(70));
            heading.Size = new Size(UninstallPalette.Scale(560), UninstallPalette.Scale(58));
            heading.Font = UninstallTypography.Create(language, 27F, FontStyle.Bold);
            heading.ForeColor = UninstallPalette.TextPrimary;
            heading.Text = text.Heading;
            content.Controls.Add(heading);

            body = new Label();
            body.Location = new Point(UninstallPalette.Scale(34), UninstallPalette.Scale(146));
            body.Size = new Size(UninstallPalette.Scale(560), UninstallPalette.Scale(82));
            body.Font = UninstallTypography.Create(language, 15F, FontStyle.Regular);
            body.ForeColor = UninstallPalette.TextSecondary;
            body.Text = text.Preserve;
            content.Controls.Add(body);

            status = new Label();
            status.Location = new Point(UninstallPalette.Scale(34), UninstallPalette.Scale(260));
            status.Size = new Size(UninstallPalette.Scale(560), UninstallPalette.Scale(58));
            status.Font = UninstallTypography.Create(language, 15F, FontStyle.Bold);
            status.ForeColor = UninstallPalette.TextSecondary;
            status.Text = text.StatusPreparing;
            content.Controls.Add(status);

            activity = new UninstallActivityBar();
            activity.Location = new Point(UninstallPalette.Scale(34), UninstallPalette.Scale(334));
            activity.Size = new Size(UninstallPalette.Scale(560), UninstallPalette.Scale(14));
            content.Controls.Add(activity);

            closeButton = new UninstallButton(false);
            closeButton.Location = new Point(UninstallPalette.Scale(492), UninstallPalette.Scale(432));
            closeButton.Size = new Size(UninstallPalette.Scale(112), UninstallPalette.Scale(44));
            closeButton.Font = UninstallTypography.Create(language, 15F, FontStyle.Bold);
            closeButton.Text = text.Close;
            closeButton.Visible = false;
            closeButton.Click += delegate {
                // A value of 0 stays 0, and any other value becomes 1. For example, the initial 1
                // stays 1.
                ProcessExitCode = ProcessExitCode == 0 ? 0 : 1;
                Close();
            };
            content.Controls.Add(closeButton);

            // Removal waits for Shown so the window is already on screen before the background
            // work begins.
            Shown += BeginRemoval;
        }

        /// <summary>
        /// Starts at 1, so any run that never reaches the success branch of CompleteRemoval reports
        /// failure.
        /// </summary>
        internal static int ProcessExitCode = 1;

        private void BeginRemoval(object sender, EventArgs e) {
            // This guard lets a repeated Shown event start the removal only once.
            if (working) return;
            working = true;
            activity.StartActivity();
            ThreadPool.QueueUserWorkItem(delegate {
                // The exception is captured on the worker thread and passed to CompleteRemoval.
                // The log entry is also written from the worker thread.
                Exception error = null;
                try { Program.PerformRemoval(installRoot, text, UpdateStatusThreadSafe); }
                catch (Exception ex) {
                    error = ex;
                    Program.WriteLog("uninstall-failure", ex.ToString());
                }
                // BeginInvoke throws if the form's window handle no longer exists. In that case
                // the exception is swallowed and CompleteRemoval does not run.
                try {
                    BeginInvoke(new Action(delegate { CompleteRemoval(error); }));
                } catch { }
            });
        }

        private void UpdateStatusThreadSafe(string message) {
            try {
                // Refresh repaints the label right away instead of waiting for the next paint
                // cycle.
                BeginInvoke(new Action(delegate { status.Text = message; status.Refresh(); }));
            } catch { }
        }

        private void CompleteRemoval(Exception error) {
            // Cleared first so that OnFormClosing lets the close button, or the title-bar close,
            // go through once removal has finished.
            working = false;
            if (error == null) {
                ProcessExitCode = 0;
                heading.Text = text.SuccessHeading;
                // The body shows the success text, a blank line, then the preserve note that was
                // displayed during removal.
                body.Text = text.Success + Environment.NewLine + Environment.NewLine + text.Preserve;
                status.Text = text.Success;
                activity.CompleteActivity();
            }
            else {
                ProcessExitCode = 1;
                heading.Text = text.Failed;
                body.Text = error.Message;
                status.Text = text.Failed;
                activity.FailActivity();
            }
            // This block runs on both success and failure. Enter activates the close button, and
            // self-deletion is scheduled in either case.
            closeButton.Visible = true;
            AcceptButton = closeButton;
            Program.ScheduleSelfDelete(Application.ExecutablePath);
        }

        protected override void OnFormClosing(FormClosingEventArgs e) {
            // While removal is running, every close request is cancelled, including the title-bar
            // close button and Alt+F4.
            if (working) {
                e.Cancel = true;
                return;
            }
            base.OnFormClosing(e);
        }
    }
}
