/*
 * Runs the download step of the update as a modal dialog. Download builds the form and blocks in
 * ShowDialog; the Shown event starts a BackgroundWorker whose DoDownload streams the manifest's
 * URL into a ".partial" file under the state directory, reporting percentages the UI thread shows.
 * The file is then checked against the signed manifest's size and SHA-256 hash, its executable
 * signature and its product name and version, and only then renamed to its final name.
 * DownloadCompleted closes the dialog, and Download returns the final path on success or null
 * after cancel or failure.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace BraroTec.Zenviza.Updater
{
    internal sealed class DownloadProgressForm : Form
    {
        /// <summary>
        /// Signed manifest that supplies the URL, file name, expected size, hash and version that
        /// every check in DoDownload is measured against.
        /// </summary>
        private readonly SignedUpdateManifest manifest;
        private readonly string language;
        private readonly string currentVersion;
        private readonly LocalizedUpdateText localized;
        private readonly Label status;
        private readonly UpdateProgressBar progress;
        private readonly UpdatePremiumButton cancel;
        private BackgroundWorker worker;
        /// <summary>
        /// Set by the worker only after every check passes and the file is renamed; reset to null
        /// on cancel or error, and returned by Download.
        /// </summary>
        private string downloadedPath;

        private DownloadProgressForm(SignedUpdateManifest update, string lang, string runningVersion)
        {
            manifest = update;
            language = LanguageUtil.Normalize(lang);
            currentVersion = runningVersion;
            localized = LanguageUtil.Text(language);
            Text = localized.WindowTitle;
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = true;
            // With automatic scaling off, every size and position below goes through
            // UpdatePalette.Scale instead.
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(UpdatePalette.Scale(1120), UpdatePalette.Scale(720));
            MinimumSize = new Size(UpdatePalette.Scale(1120), UpdatePalette.Scale(720));
            Font = UpdateTypography.Create(language, 15F, FontStyle.Regular);
            BackColor = UpdatePalette.Canvas;
            DoubleBuffered = true;
            // If the icon cannot be extracted the exception is swallowed and the form keeps its
            // default icon.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            UpdateBrandRail rail = new UpdateBrandRail(Icon, language, 1);
            rail.Location = new Point(0, 0);
            rail.Size = new Size(UpdatePalette.Scale(300), UpdatePalette.Scale(720));
            Controls.Add(rail);
            Panel right = new Panel();
            right.Location = new Point(UpdatePalette.Scale(300), 0);
            right.Size = new Size(UpdatePalette.Scale(820), UpdatePalette.Scale(720));
            right.BackColor = UpdatePalette.Canvas;
            Controls.Add(right);

            Panel header = new Panel();
            header.Dock = DockStyle.Top;
            header.Height = UpdatePalette.Scale(96);
            header.BackColor = UpdatePalette.Canvas;
            right.Controls.Add(header);
            Label eyebrow = NewLabel(localized.Eyebrow, 13F, FontStyle.Bold, Color.FromArgb(42, 150, 130), 34, 18, 590, 22);
            header.Controls.Add(eyebrow);
            Label title = NewLabel("BraroTec — Zenviza", 25F, FontStyle.Bold, UpdatePalette.TextPrimary, 32, 41, 640, 42);
            header.Controls.Add(title);
            // Fixed step marker for this dialog within the update flow.
            Label step = NewLabel("02 / 03", 14F, FontStyle.Regular, UpdatePalette.TextMuted, 680, 45, 108, 28);
            step.TextAlign = ContentAlignment.MiddleRight;
            header.Controls.Add(step);

            Panel footer = new Panel();
            footer.Dock = DockStyle.Bottom;
            footer.Height = UpdatePalette.Scale(94);
            footer.BackColor = UpdatePalette.Canvas;
            right.Controls.Add(footer);
            Panel divider = new Panel();
            divider.Dock = DockStyle.Top;
            divider.Height = UpdatePalette.Scale(1);
            divider.BackColor = UpdatePalette.Border;
            footer.Controls.Add(divider);
            // When both versions compare equal only the latest version is shown, e.g. "… · 2.0";
            // otherwise both, e.g. "… · 1.4 → 2.0".
            Label identity = NewLabel("BraroTec — Zenviza · " + (VersionUtil.Compare(currentVersion, manifest.LatestVersion) == 0 ? manifest.LatestVersion : currentVersion + " → " + manifest.LatestVersion), 13F, FontStyle.Regular, UpdatePalette.TextMuted, 34, 35, 360, 24);
            footer.Controls.Add(identity);
            cancel = new UpdatePremiumButton(UpdateButtonKind.Ghost);
            cancel.Text = localized.Cancel;
            cancel.Font = UpdateTypography.Create(language, 15F, FontStyle.Bold);
            cancel.Bounds = UpdatePalette.FooterButtonBounds(1);
            cancel.Click += delegate
            {
                // Only requests cancellation; the worker notices it after its next read returns,
                // and DownloadCompleted then closes the dialog.
                if (worker != null && worker.IsBusy) worker.CancelAsync();
            };
            footer.Controls.Add(cancel);
            // Setting CancelButton makes Esc click this button, so Esc also goes through
            // CancelAsync.
            CancelButton = cancel;
            // The title-bar close asks the worker to stop too, and the dialog stays open until
            // DownloadCompleted closes it, so nothing runs on after Download has returned.
            FormClosing += delegate(object sender, FormClosingEventArgs e)
            {
                if (worker != null && worker.IsBusy) { worker.CancelAsync(); e.Cancel = true; }
            };

            Panel content = new Panel();
            content.Location = new Point(0, UpdatePalette.Scale(96));
            content.Size = new Size(UpdatePalette.Scale(820), UpdatePalette.Scale(530));
            content.BackColor = UpdatePalette.Canvas;
            right.Controls.Add(content);
            UpdateSurfacePanel card = new UpdateSurfacePanel();
            card.Location = new Point(UpdatePalette.Scale(28), UpdatePalette.Scale(14));
            card.Size = new Size(UpdatePalette.Scale(764), UpdatePalette.Scale(502));
            card.FillColor = UpdatePalette.Surface;
            card.BorderColor = UpdatePalette.Border;
            card.Radius = 20;
            content.Controls.Add(card);
            Panel inner = new Panel();
            inner.Location = new Point(UpdatePalette.Scale(16), UpdatePalette.Scale(16));
            inner.Size = new Size(UpdatePalette.Scale(732), UpdatePalette.Scale(470));
            inner.BackColor = UpdatePalette.Surface;
            card.Controls.Add(inner);
            Label heading = NewLabel(localized.Downloading, 28F, FontStyle.Bold, UpdatePalette.TextPrimary, 42, 38, 648, 60);
            inner.Controls.Add(heading);
            Label body = NewLabel(localized.DownloadBody, 15F, FontStyle.Regular, UpdatePalette.TextSecondary, 42, 110, 648, 72);
            inner.Controls.Add(body);
            UpdateSurfacePanel fileCard = new UpdateSurfacePanel();
            fileCard.Location = new Point(UpdatePalette.Scale(42), UpdatePalette.Scale(210));
            fileCard.Size = new Size(UpdatePalette.Scale(648), UpdatePalette.Scale(126));
            fileCard.FillColor = UpdatePalette.AccentSoft;
            fileCard.BorderColor = Color.FromArgb(169, 231, 217);
            fileCard.Radius = 14;
            fileCard.DrawShadow = false;
            inner.Controls.Add(fileCard);
            Label fileName = NewLabel(manifest.Filename, 14F, FontStyle.Bold, UpdatePalette.TextPrimary, 24, 18, 600, 44);
            fileCard.Controls.Add(fileName);
            // Labels the target as a patch when the running and latest versions compare equal, and
            // as a new version otherwise.
            Label version = NewLabel(localized.CurrentVersion + " : " + currentVersion + "    " + (VersionUtil.Compare(currentVersion, manifest.LatestVersion) == 0 ? localized.PatchUpdate : localized.NewVersion) + " : " + manifest.LatestVersion, 13F, FontStyle.Regular, UpdatePalette.TextSecondary, 24, 70, 600, 34);
            fileCard.Controls.Add(version);
            progress = new UpdateProgressBar();
            progress.Location = new Point(UpdatePalette.Scale(42), UpdatePalette.Scale(366));
            progress.Size = new Size(UpdatePalette.Scale(648), UpdatePalette.Scale(18));
            inner.Controls.Add(progress);
            status = NewLabel(localized.Downloading + " 0%", 14F, FontStyle.Regular, UpdatePalette.TextSecondary, 42, 402, 648, 44);
            inner.Controls.Add(status);
            // The worker starts only once the dialog is visible, so the first progress report
            // already has controls on screen to update.
            Shown += delegate { BeginDownload(); };
        }

        private Label NewLabel(string value, float size, FontStyle style, Color color, int x, int y, int width, int height)
        {
            Label label = new Label();
            label.Text = value;
            label.Font = UpdateTypography.Create(language, size, style);
            label.ForeColor = color;
            label.BackColor = Color.Transparent;
            label.AutoSize = false;
            label.Location = new Point(UpdatePalette.Scale(x), UpdatePalette.Scale(y));
            label.Size = new Size(UpdatePalette.Scale(width), UpdatePalette.Scale(height));
            return label;
        }

        private void BeginDownload()
        {
            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(DoDownload);
            worker.ProgressChanged += new ProgressChangedEventHandler(delegate(object sender, ProgressChangedEventArgs e)
            {
                // Clamps any reported value into the 0 to 100 range the progress bar accepts.
                int value = Math.Max(0, Math.Min(100, e.ProgressPercentage));
                progress.Value = value;
                string user = e.UserState as string;
                // A string passed as UserState replaces the percentage text, which is how the
                // verifying and preparing messages appear.
                status.Text = string.IsNullOrEmpty(user) ? localized.Downloading + " " + value.ToString(System.Globalization.CultureInfo.InvariantCulture) + "%" : user;
            });
            // RunWorkerCompleted is raised on the UI thread, so DownloadCompleted may touch
            // controls and close the form.
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DownloadCompleted);
            worker.RunWorkerAsync();
        }

        private void DoDownload(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bg = (BackgroundWorker)sender;
            string dir = Path.Combine(UpdateState.StateDirectory, "downloads");
            Directory.CreateDirectory(dir);
            string final = Path.Combine(dir, manifest.Filename);
            string partial = final + ".partial";
            // Clears a file left by an earlier cancelled or failed run; the FileMode.CreateNew
            // below would throw if it still existed.
            if (File.Exists(partial)) File.Delete(partial);
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(manifest.DownloadUrl);
            req.Method = "GET";
            req.UserAgent = "BraroTec-for-Zenviza-Updater/" + Program.UpdaterVersion;
            // Timeout limits waiting for the response; ReadWriteTimeout limits each read, which
            // also bounds how long a cancel waits on a stalled stream.
            req.Timeout = 15000;
            req.ReadWriteTimeout = 30000;
            long total = 0;
            using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
            {
                // ResponseUri reflects any redirects followed, so the final address must still be
                // HTTPS or the download is refused before anything is written.
                if (res.ResponseUri == null || !string.Equals(res.ResponseUri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
                    throw new WebException("The update download redirected to a non-HTTPS address.");
                using (Stream input = res.GetResponseStream())
                using (FileStream output = new FileStream(partial, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                    byte[] buffer = new byte[131072];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Returning here leaves the partial file on disk; the next run deletes it
                        // before starting.
                        if (bg.CancellationPending) { e.Cancel = true; return; }
                        output.Write(buffer, 0, read);
                        total += read;
                        // For a 10,000,000-byte manifest size, 4,000,000 bytes read gives 40;
                        // values are capped at 98 so 99 and 100 stay reserved for verifying and
                        // preparing. A size of 0 reports 0 throughout.
                        int percent = manifest.SizeBytes > 0 ? (int)Math.Min(98, (total * 100) / manifest.SizeBytes) : 0;
                        bg.ReportProgress(percent);
                        // Aborts while streaming once more than 1,048,576 bytes beyond the
                        // expected size arrive, rather than writing an unbounded file.
                        if (total > manifest.SizeBytes + 1048576) throw new InvalidDataException("The update download is larger than expected.");
                    }
                    // Flushing to disk before the file is reopened for hashing and renamed.
                    output.Flush(true);
                }
            }
            bg.ReportProgress(99, localized.Verifying);
            // The size must match exactly; a short or slightly long body fails here even though
            // the streaming limit let it through.
            if (total != manifest.SizeBytes) throw new InvalidDataException("The update file size does not match the signed manifest.");
            string actual = ComputeFileSha256(partial);
            // The computed hash is uppercase hex, so the comparison ignores case in case the
            // manifest value is lowercase.
            if (!string.Equals(actual, manifest.Sha256, StringComparison.OrdinalIgnoreCase)) throw new CryptographicException("The update SHA-256 does not match the signed manifest.");
            byte[] signature = new byte[2];
            using (FileStream stream = File.OpenRead(partial)) stream.Read(signature, 0, signature.Length);
            // The first two bytes must match the executable header signature named in the
            // exception message.
            if (signature[0] != 0x4D || signature[1] != 0x5A) throw new InvalidDataException("The update file is not a Windows executable.");
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(partial);
            // The executable's embedded product name must equal the program's display name,
            // ignoring case.
            if (!string.Equals(info.ProductName, Program.ProductDisplayName, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("The update executable product identity does not match.");
            // An empty ProductVersion skips this check; any other value must compare equal to the
            // manifest's latest version.
            if (!string.IsNullOrEmpty(info.ProductVersion) && VersionUtil.Compare(info.ProductVersion, manifest.LatestVersion) != 0) throw new InvalidDataException("The update executable version does not match the signed manifest.");
            // The existing file is removed first because File.Move throws when the destination
            // already exists.
            if (File.Exists(final)) File.Delete(final);
            File.Move(partial, final);
            downloadedPath = final;
            // Reported with a string so the status shows the preparing text instead of "100%".
            bg.ReportProgress(100, localized.Preparing);
        }

        private static string ComputeFileSha256(string path)
        {
            using (SHA256 sha = SHA256.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                // ToString gives dash-separated pairs such as "3F-A0-…"; removing the dashes
                // leaves 64 uppercase hex characters.
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
            }
        }

        private void DownloadCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // By the time RunWorkerCompleted runs the worker is no longer busy, so the FormClosing
            // guard lets these Close calls through.
            if (e.Cancelled) { downloadedPath = null; DialogResult = DialogResult.Cancel; Close(); return; }
            if (e.Error != null)
            {
                // The full exception goes to the log while the user sees only its message under
                // the localized failure text.
                UpdateLog.Write("download-failed", e.Error.ToString());
                MessageBox.Show(localized.DownloadFailed + Environment.NewLine + Environment.NewLine + e.Error.Message, Program.ProductDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                downloadedPath = null; DialogResult = DialogResult.Cancel; Close(); return;
            }
            status.Text = localized.Preparing;
            progress.Value = 100;
            // Disabled so the button cannot be pressed while the successful dialog is closing.
            cancel.Enabled = false;
            DialogResult = DialogResult.OK;
            Close();
        }

        internal static string Download(SignedUpdateManifest manifest, string language, string currentVersion)
        {
            using (DownloadProgressForm form = new DownloadProgressForm(manifest, language, currentVersion))
            {
                // Blocks until DownloadCompleted closes the form, so downloadedPath is final when
                // read below.
                form.ShowDialog();
                return form.downloadedPath;
            }
        }
    }
}
