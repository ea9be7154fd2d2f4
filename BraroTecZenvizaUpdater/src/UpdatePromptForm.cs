/*
 * Builds the modal update prompt and its custom-drawn parts: a rounded card panel with an optional
 * drop shadow, a pill-shaped progress bar, a checked logo loader, and a dark side rail with a
 * three-step list. ShowPrompt constructs UpdatePromptForm, which lays out the rail, a header, a
 * card with version details and release notes, and a footer with two buttons, then blocks in
 * ShowDialog. Button clicks and the FormClosing handler store an UpdatePromptResult in a field
 * that ShowPrompt reads after the dialog closes. Automatic form scaling is off, so sizes are
 * scaled explicitly through UpdatePalette.Scale.
 */
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using Drawing2D = System.Drawing.Drawing2D;

namespace BraroTec.Zenviza.Updater
{
    /// <summary>
    /// Card-style panel that paints its own rounded background and shadow in OnPaintBackground.
    /// Setting any of its four properties triggers a repaint.
    /// </summary>
    internal sealed class UpdateSurfacePanel : Panel
    {
        private Color fillColor = UpdatePalette.Surface;
        private Color borderColor = UpdatePalette.Border;
        private int radius = 18;
        private bool shadow = true;

        internal UpdateSurfacePanel()
        {
            // UserPaint with AllPaintingInWmPaint and double buffering draws the panel in one
            // buffered pass. ResizeRedraw repaints on resize, which is needed because the rounded
            // shape depends on Width and Height.
            SetStyle(
                ControlStyles.UserPaint
                | ControlStyles.ResizeRedraw
                | ControlStyles.SupportsTransparentBackColor
                | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
        }

        internal Color FillColor { get { return fillColor; } set { fillColor = value; Invalidate(); } }
        internal Color BorderColor { get { return borderColor; } set { borderColor = value; Invalidate(); } }
        /// <summary>
        /// Values below 2 are raised to 2. The value is stored unscaled and converted with the DPI
        /// only at paint time.
        /// </summary>
        internal int Radius { get { return radius; } set { radius = Math.Max(2, value); Invalidate(); } }
        internal bool DrawShadow { get { return shadow; } set { shadow = value; Invalidate(); } }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = Drawing2D.SmoothingMode.AntiAlias;
            // Clears to the parent's colour, or to the canvas colour with no parent. This makes
            // the area outside the rounded corners match what lies behind the panel.
            g.Clear(Parent == null ? UpdatePalette.Canvas : Parent.BackColor);

            float dpi = g.DpiX;
            int shadowOffset = UpdatePalette.Scale(dpi, 5);
            int verticalOffset = UpdatePalette.Scale(dpi, 4);
            int inset = UpdatePalette.Scale(dpi, 11);
            int scaledRadius = UpdatePalette.Scale(dpi, radius);
            // The card is inset to leave room for the shadow. With a scale factor of 1 and a 764
            // by 502 panel, the card spans x 5 to 758 and y 4 to 495. The shadow, shifted 2 right
            // and 4 down, ends at 760 by 499, still inside the panel.
            Rectangle rect = new Rectangle(
                shadowOffset,
                verticalOffset,
                Math.Max(1, Width - inset),
                Math.Max(1, Height - inset));

            // The shadow is filled first, so the card painted afterwards covers it except along
            // its offset edge.
            if (shadow)
            {
                Rectangle shadowRect = rect;
                shadowRect.Offset(UpdatePalette.Scale(dpi, 2), UpdatePalette.Scale(dpi, 4));
                using (Drawing2D.GraphicsPath shadowPath = UpdatePalette.RoundedRectangle(shadowRect, scaledRadius))
                using (SolidBrush shadowBrush = new SolidBrush(Color.FromArgb(18, 8, 16, 31)))
                {
                    g.FillPath(shadowBrush, shadowPath);
                }
            }

            using (Drawing2D.GraphicsPath path = UpdatePalette.RoundedRectangle(rect, scaledRadius))
            using (SolidBrush fill = new SolidBrush(fillColor))
            using (Pen border = new Pen(borderColor, 1f))
            {
                g.FillPath(fill, path);
                g.DrawPath(border, path);
            }
        }
    }

    /// <summary>
    /// Progress bar drawn as a rounded grey track with a horizontal gradient fill proportional to
    /// Value.
    /// </summary>
    internal sealed class UpdateProgressBar : Control
    {
        private int progressValue;

        internal int Value
        {
            get { return progressValue; }
            set
            {
                // Out-of-range values are clamped, so 140 becomes 100 and -5 becomes 0. Each set
                // repaints the bar.
                progressValue = Math.Max(0, Math.Min(100, value));
                Invalidate();
            }
        }

        internal UpdateProgressBar()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = Drawing2D.SmoothingMode.AntiAlias;
            g.Clear(Parent == null ? UpdatePalette.Surface : Parent.BackColor);
            // Track height is Height minus Scale(3), but never less than Scale(7), so a very short
            // control still shows a bar. A radius of half the height makes both ends semicircular.
            Rectangle track = new Rectangle(0, UpdatePalette.Scale(1), Math.Max(1, Width - UpdatePalette.Scale(1)), Math.Max(UpdatePalette.Scale(7), Height - UpdatePalette.Scale(3)));
            using (Drawing2D.GraphicsPath path = UpdatePalette.RoundedRectangle(track, track.Height / 2))
            using (SolidBrush trackBrush = new SolidBrush(Color.FromArgb(229, 235, 243)))
            {
                g.FillPath(trackBrush, path);
            }

            // At 0 only the empty track is drawn. Without this return, the minimum-width rule
            // below would draw a filled dot.
            if (progressValue <= 0)
            {
                return;
            }

            // The fill is at least one track height wide, so its rounded ends form a full circle.
            // For a 400 by 8 track, Value 1 gives round(4)=4, which is raised to 8; Value 50 gives
            // 200. The Min below keeps the fill within the track.
            int fillWidth = Math.Max(track.Height, (int)Math.Round(track.Width * (progressValue / 100f)));
            Rectangle fill = new Rectangle(track.X, track.Y, Math.Min(track.Width, fillWidth), track.Height);
            using (Drawing2D.GraphicsPath fillPath = UpdatePalette.RoundedRectangle(fill, fill.Height / 2))
            using (Drawing2D.LinearGradientBrush fillBrush = new Drawing2D.LinearGradientBrush(fill, UpdatePalette.PrimaryStart, UpdatePalette.PrimaryEnd, Drawing2D.LinearGradientMode.Horizontal))
            {
                g.FillPath(fillBrush, fillPath);
            }
        }
    }

    /// <summary>
    /// Loads the embedded logo only if its bytes hash to a fixed SHA-256 value and its pixel size
    /// matches, and draws it aspect-fitted into a box.
    /// </summary>
    internal static class UpdateBrandArtwork
    {
        internal const string ResourceName = "BraroTec.Brand.Horizontal.Dark.png";
        private const string ApprovedSha256 = "e64ea643fd7d82e609e37f51b8e55959666e17ca6bdf1c542128973ede85d17c";

        /// <summary>
        /// Returns a new Bitmap that the caller must dispose. Throws InvalidDataException with a
        /// distinct code for a missing resource, a hash mismatch and wrong dimensions.
        /// </summary>
        internal static Image Load()
        {
            using (Stream stream = typeof(UpdateBrandArtwork).Assembly.GetManifestResourceStream(ResourceName))
            {
                if (stream == null)
                {
                    throw new InvalidDataException("BRAND_LOGO_RESOURCE_MISSING");
                }
                using (MemoryStream bytes = new MemoryStream())
                {
                    stream.CopyTo(bytes);
                    byte[] payload = bytes.ToArray();
                    using (SHA256 sha256 = SHA256.Create())
                    {
                        // The hash is rendered as lowercase hex without dashes to match the
                        // constant's format. The comparison is ordinal and case-sensitive.
                        string actual = BitConverter.ToString(sha256.ComputeHash(payload)).Replace("-", "").ToLowerInvariant();
                        if (actual != ApprovedSha256)
                        {
                            throw new InvalidDataException("BRAND_LOGO_RESOURCE_CHANGED");
                        }
                    }
                    // CopyTo left the position at the end of the stream. Rewinding lets
                    // Image.FromStream read from the start.
                    bytes.Position = 0;
                    using (Image original = Image.FromStream(bytes))
                    {
                        if (original.Width != 2920 || original.Height != 800)
                        {
                            throw new InvalidDataException("BRAND_LOGO_DIMENSIONS");
                        }
                        // A GDI+ image loaded from a stream depends on that stream for its
                        // lifetime. Copying into a new Bitmap detaches the result from the
                        // MemoryStream that is disposed when the using blocks end.
                        return new Bitmap(original);
                    }
                }
            }
        }

        /// <summary>
        /// Load already throws on any other size, so this either returns true or propagates Load's
        /// exception.
        /// </summary>
        internal static bool Verify()
        {
            using (Image image = Load())
            {
                return image.Width == 2920 && image.Height == 800;
            }
        }

        internal static void Draw(Graphics graphics, Image image, Rectangle box)
        {
            // Uses the smaller of the two ratios so the whole image fits and stays centred. For
            // the 2920 by 800 logo in a 240 by 66 box, scale is 240/2920≈0.0822, giving 240 by
            // 65.75, placed 0.125 down.
            float scale = Math.Min((float)box.Width / image.Width, (float)box.Height / image.Height);
            float width = image.Width * scale;
            float height = image.Height * scale;
            RectangleF destination = new RectangleF(
                box.X + (box.Width - width) / 2f,
                box.Y + (box.Height - height) / 2f,
                width,
                height);
            // The graphics state is saved and then restored in finally. This keeps the
            // interpolation and pixel-offset settings from carrying over into later drawing in the
            // caller's paint handler.
            Drawing2D.GraphicsState state = graphics.Save();
            try
            {
                graphics.InterpolationMode = Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.PixelOffsetMode = Drawing2D.PixelOffsetMode.HighQuality;
                graphics.DrawImage(image, destination);
            }
            finally
            {
                graphics.Restore(state);
            }
        }
    }

    /// <summary>
    /// Dark sidebar with the logo, a scope badge, a three-step list and a bottom signature, all
    /// painted in OnPaint from fields fixed at construction.
    /// </summary>
    internal sealed class UpdateBrandRail : Panel
    {
        private readonly Image logoImage;
        private readonly string language;
        private readonly int currentStep;
        private readonly LocalizedUpdateText text;

        internal UpdateBrandRail(Icon icon, string selectedLanguage, int step)
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            language = LanguageUtil.Normalize(selectedLanguage);
            // The step is clamped to 0..2 to match the three markers, so 5 becomes 2.
            currentStep = Math.Max(0, Math.Min(2, step));
            text = LanguageUtil.Text(language);
            // The logo is loaded once here, so an invalid resource makes constructing the rail
            // throw. The rail owns the image and releases it in Dispose.
            logoImage = UpdateBrandArtwork.Load();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && logoImage != null) { logoImage.Dispose(); }
            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = Drawing2D.SmoothingMode.AntiAlias;
            float dpi = g.DpiX;
            Rectangle rail = ClientRectangle;
            // Layers are painted back to front: gradient, glows, top line, logo, badge, steps,
            // signature. Each later layer covers the ones before it.
            using (Drawing2D.LinearGradientBrush brush = new Drawing2D.LinearGradientBrush(rail, UpdatePalette.Navy, UpdatePalette.NavyRaised, Drawing2D.LinearGradientMode.Vertical))
            {
                g.FillRectangle(brush, rail);
            }
            using (SolidBrush glow = new SolidBrush(Color.FromArgb(28, UpdatePalette.Accent)))
            using (SolidBrush glow2 = new SolidBrush(Color.FromArgb(22, UpdatePalette.Accent2)))
            {
                g.FillEllipse(glow, UpdatePalette.ScaleRect(dpi, -92, -72, 270, 270));
                g.FillEllipse(glow2, UpdatePalette.ScaleRect(dpi, 128, 430, 250, 250));
            }
            using (Pen topBorder = new Pen(Color.FromArgb(120, UpdatePalette.Accent), 1f))
            {
                g.DrawLine(topBorder, 0, 0, Width, 0);
            }

            UpdateBrandArtwork.Draw(g, logoImage, UpdatePalette.ScaleRect(dpi, 30, 26, 240, 66));
            Rectangle badge = new Rectangle(UpdatePalette.Scale(30), UpdatePalette.Scale(108), Math.Max(1, Width - UpdatePalette.Scale(60)), UpdatePalette.Scale(36));
            using (Drawing2D.GraphicsPath badgePath = UpdatePalette.RoundedRectangle(badge, UpdatePalette.Scale(18)))
            using (SolidBrush badgeBrush = new SolidBrush(Color.FromArgb(22, 255, 255, 255)))
            using (Pen badgeBorder = new Pen(Color.FromArgb(42, 255, 255, 255), 1f))
            using (Font badgeFont = UpdateTypography.Create(language, 12f, FontStyle.Bold))
            {
                g.FillPath(badgeBrush, badgePath);
                g.DrawPath(badgeBorder, badgePath);
                TextRenderer.DrawText(g, text.ScopeBadge, badgeFont, badge, Color.FromArgb(206, 219, 238), TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
            }

            int firstY = UpdatePalette.Scale(206);
            int stepGap = UpdatePalette.Scale(86);
            int markerCenterX = UpdatePalette.Scale(45);
            int marker = UpdatePalette.Scale(26);
            // The connector is drawn before the markers, so the filled circles hide the segments
            // that pass through them.
            using (Pen connector = new Pen(Color.FromArgb(55, 165, 185, 213), 1.5f))
            {
                // The connector runs straight down from the centre of marker 0 to the centre of
                // marker 2.
                g.DrawLine(connector, markerCenterX, firstY + marker / 2, markerCenterX, firstY + stepGap * 2 + marker / 2);
            }
            // Each marker's state comes from comparing i with currentStep. Below it is complete
            // (check mark, teal), equal is active (accent fill, larger bold label), and above it
            // is pending (number, muted colours).
            for (int i = 0; i < 3; i++)
            {
                int y = firstY + stepGap * i;
                bool active = i == currentStep;
                bool complete = i < currentStep;
                Rectangle markerBox = new Rectangle(markerCenterX - marker / 2, y, marker, marker);
                Color fill = active ? UpdatePalette.Accent : complete ? Color.FromArgb(49, 103, 110) : UpdatePalette.NavyRaised;
                Color border = active ? Color.FromArgb(145, 247, 221) : complete ? Color.FromArgb(91, 208, 180) : Color.FromArgb(79, 103, 137);
                using (SolidBrush markerFill = new SolidBrush(fill))
                using (Pen markerBorder = new Pen(border, active ? 1.7f : 1.2f))
                {
                    g.FillEllipse(markerFill, markerBox);
                    g.DrawEllipse(markerBorder, markerBox);
                }
                if (complete)
                {
                    UpdatePalette.DrawCheck(g, new Rectangle(markerBox.X + UpdatePalette.Scale(5), markerBox.Y + UpdatePalette.Scale(5), markerBox.Width - UpdatePalette.Scale(10), markerBox.Height - UpdatePalette.Scale(10)), Color.FromArgb(224, 255, 248), 1.8f);
                }
                else
                {
                    using (Font numberFont = UpdateTypography.CreateLatin(13f, FontStyle.Bold))
                    {
                        TextRenderer.DrawText(g, (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture), numberFont, markerBox, active ? UpdatePalette.Navy : Color.FromArgb(185, 201, 223), TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
                    }
                }
                Rectangle label = new Rectangle(UpdatePalette.Scale(76), y - UpdatePalette.Scale(3), Math.Max(1, Width - UpdatePalette.Scale(94)), UpdatePalette.Scale(36));
                using (Font labelFont = UpdateTypography.Create(language, active ? 16f : 15f, active ? FontStyle.Bold : FontStyle.Regular))
                {
                    // Labels are read by index from text.StepLabels, which must hold at least
                    // three entries. WordEllipsis trims long labels to fit their box.
                    TextRenderer.DrawText(g, text.StepLabels[i], labelFont, label, active ? Color.White : complete ? Color.FromArgb(190, 225, 216) : Color.FromArgb(157, 177, 205), TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.WordEllipsis);
                }
            }

            // The signature block starts Scale(104) above the bottom but never higher than
            // Scale(540), which keeps it below the step list on a short rail. With a scale factor
            // of 1 and a height of 720, it starts at 616.
            int bottomStart = Math.Max(UpdatePalette.Scale(540), Height - UpdatePalette.Scale(104));
            Rectangle signatureDivider = new Rectangle(UpdatePalette.Scale(30), bottomStart, Math.Max(1, Width - UpdatePalette.Scale(60)), UpdatePalette.Scale(1));
            using (SolidBrush divider = new SolidBrush(Color.FromArgb(38, 255, 255, 255)))
            {
                g.FillRectangle(divider, signatureDivider);
            }
            using (Font companyFont = UpdateTypography.CreateLatin(14f, FontStyle.Bold))
            using (Font purposeFont = UpdateTypography.Create(language, 13f, FontStyle.Regular))
            {
                Rectangle companyRect = new Rectangle(UpdatePalette.Scale(30), bottomStart + UpdatePalette.Scale(16), Math.Max(1, Width - UpdatePalette.Scale(60)), UpdatePalette.Scale(22));
                Rectangle purposeRect = new Rectangle(UpdatePalette.Scale(30), bottomStart + UpdatePalette.Scale(42), Math.Max(1, Width - UpdatePalette.Scale(60)), UpdatePalette.Scale(22));
                // The company name uses the Latin font whatever the selected language.
                TextRenderer.DrawText(g, "BraroTec", companyFont, companyRect, Color.FromArgb(152, 176, 210), TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
                TextRenderer.DrawText(g, text.RailPurpose, purposeFont, purposeRect, Color.FromArgb(152, 176, 210), TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
            }
        }
    }

    /// <summary>
    /// Modal prompt offering Update plus either Later or Exit. Its constructor is private, so it is
    /// created through ShowPrompt.
    /// </summary>
    internal sealed class UpdatePromptForm : Form
    {
        /// <summary>
        /// Holds the outcome that ShowPrompt reads after ShowDialog returns. It is set by the
        /// button clicks and by the FormClosing handler.
        /// </summary>
        UpdatePromptResult result;
        /// <summary>
        /// When true, the secondary button and every non-update close report Exit instead of Later.
        /// </summary>
        readonly bool mandatory;
        readonly string currentVersion;

        UpdatePromptForm(SignedUpdateManifest manifest, string language, bool isMandatory, string runningVersion)
        {
            mandatory = isMandatory;
            currentVersion = runningVersion;
            LocalizedUpdateText text = LanguageUtil.Text(language);
            Text = text.WindowTitle;
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = true;
            // With automatic scaling off, sizes and locations in this form are scaled explicitly
            // through UpdatePalette.Scale.
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(UpdatePalette.Scale(1120), UpdatePalette.Scale(720));
            MinimumSize = new Size(UpdatePalette.Scale(1120), UpdatePalette.Scale(720));
            Font = UpdateTypography.Create(language, 15f, FontStyle.Regular);
            BackColor = UpdatePalette.Canvas;
            DoubleBuffered = true;
            // Any failure to extract the executable's icon is ignored, leaving the form's default
            // icon.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            // The rail gets step 0 and the header shows "01 / 03", so the prompt presents itself
            // as the first of three steps.
            UpdateBrandRail rail = new UpdateBrandRail(Icon, language, 0);
            rail.Location = new Point(0, 0);
            rail.Size = new Size(UpdatePalette.Scale(300), UpdatePalette.Scale(720));
            Controls.Add(rail);

            Panel content = new Panel();
            // In design units, the 300-wide rail plus the 820-wide content area make the 1120
            // client width. Inside, header 96, body 530 and footer 94 fill the 720 height.
            content.Location = new Point(UpdatePalette.Scale(300), 0);
            content.Size = new Size(UpdatePalette.Scale(820), UpdatePalette.Scale(720));
            content.BackColor = UpdatePalette.Canvas;
            Controls.Add(content);

            Panel header = new Panel();
            header.Dock = DockStyle.Top;
            header.Height = UpdatePalette.Scale(96);
            header.BackColor = UpdatePalette.Canvas;
            content.Controls.Add(header);
            Label eyebrow = NewLabel(text.Eyebrow, language, 13f, FontStyle.Bold, Color.FromArgb(42, 150, 130), 34, 18, 590, 22);
            header.Controls.Add(eyebrow);
            Label title = NewLabel("BraroTec — Zenviza", language, 25f, FontStyle.Bold, UpdatePalette.TextPrimary, 32, 41, 640, 42);
            header.Controls.Add(title);
            Label step = NewLabel("01 / 03", language, 14f, FontStyle.Regular, UpdatePalette.TextMuted, 680, 45, 108, 28);
            step.TextAlign = ContentAlignment.MiddleRight;
            header.Controls.Add(step);

            Panel footer = new Panel();
            footer.Dock = DockStyle.Bottom;
            footer.Height = UpdatePalette.Scale(94);
            footer.BackColor = UpdatePalette.Canvas;
            content.Controls.Add(footer);
            Panel footerBorder = new Panel();
            footerBorder.Dock = DockStyle.Top;
            footerBorder.Height = UpdatePalette.Scale(1);
            footerBorder.BackColor = UpdatePalette.Border;
            footer.Controls.Add(footerBorder);
            // Shows only the latest version when the running version compares equal to it.
            // Otherwise it shows "current → latest", for example "1.2.0 → 1.3.0".
            Label identity = NewLabel("BraroTec — Zenviza · " + (VersionUtil.Compare(currentVersion, manifest.LatestVersion) == 0 ? manifest.LatestVersion : currentVersion + " → " + manifest.LatestVersion), language, 13f, FontStyle.Regular, UpdatePalette.TextMuted, 34, 35, 360, 24);
            footer.Controls.Add(identity);

            UpdatePremiumButton update = new UpdatePremiumButton(UpdateButtonKind.Primary);
            update.Text = text.Update;
            update.Font = UpdateTypography.Create(language, 15f, FontStyle.Bold);
            update.Bounds = UpdatePalette.FooterButtonBounds(0);
            // Update is stored before Close, so the FormClosing handler sees it and leaves it
            // unchanged.
            update.Click += delegate { result = UpdatePromptResult.Update; DialogResult = DialogResult.OK; Close(); };
            footer.Controls.Add(update);

            UpdatePremiumButton later = new UpdatePremiumButton(UpdateButtonKind.Secondary);
            later.Text = mandatory ? text.Exit : text.Later;
            later.Font = UpdateTypography.Create(language, 15f, FontStyle.Bold);
            later.Bounds = UpdatePalette.FooterButtonBounds(1);
            // Also reached through Escape via CancelButton. Mandatory prompts report Exit; others
            // report Later.
            later.Click += delegate { result = mandatory ? UpdatePromptResult.Exit : UpdatePromptResult.Later; DialogResult = DialogResult.Cancel; Close(); };
            footer.Controls.Add(later);
            // Enter activates Update, and Escape activates the secondary button.
            AcceptButton = update;
            CancelButton = later;

            Panel body = new Panel();
            body.Location = new Point(0, UpdatePalette.Scale(96));
            body.Size = new Size(UpdatePalette.Scale(820), UpdatePalette.Scale(530));
            body.BackColor = UpdatePalette.Canvas;
            content.Controls.Add(body);
            // The surface panel supplies the rounded card. The inner Surface-coloured panel, inset
            // by 16, gives the labels a solid background inside the rounded border.
            UpdateSurfacePanel panel = new UpdateSurfacePanel();
            panel.Location = new Point(UpdatePalette.Scale(28), UpdatePalette.Scale(14));
            panel.Size = new Size(UpdatePalette.Scale(764), UpdatePalette.Scale(502));
            panel.FillColor = UpdatePalette.Surface;
            panel.BorderColor = UpdatePalette.Border;
            panel.Radius = 20;
            body.Controls.Add(panel);
            Panel inner = new Panel();
            inner.Location = new Point(UpdatePalette.Scale(16), UpdatePalette.Scale(16));
            inner.Size = new Size(UpdatePalette.Scale(732), UpdatePalette.Scale(470));
            inner.BackColor = UpdatePalette.Surface;
            panel.Controls.Add(inner);
            Label heading = NewLabel(text.Heading, language, 28f, FontStyle.Bold, UpdatePalette.TextPrimary, 42, 38, 648, 60);
            inner.Controls.Add(heading);
            Label bodyText = NewLabel(text.Body, language, 15f, FontStyle.Regular, UpdatePalette.TextSecondary, 42, 110, 648, 78);
            inner.Controls.Add(bodyText);
            UpdateSurfacePanel versionPanel = new UpdateSurfacePanel();
            versionPanel.Location = new Point(UpdatePalette.Scale(42), UpdatePalette.Scale(210));
            versionPanel.Size = new Size(UpdatePalette.Scale(648), UpdatePalette.Scale(116));
            versionPanel.FillColor = UpdatePalette.AccentSoft;
            versionPanel.BorderColor = Color.FromArgb(169, 231, 217);
            versionPanel.Radius = 14;
            versionPanel.DrawShadow = false;
            inner.Controls.Add(versionPanel);
            // The second line uses the patch-update caption when both versions compare equal, and
            // the new-version caption otherwise.
            Label versions = NewLabel(text.CurrentVersion + " : " + currentVersion + Environment.NewLine + (VersionUtil.Compare(currentVersion, manifest.LatestVersion) == 0 ? text.PatchUpdate : text.NewVersion) + " : " + manifest.LatestVersion, language, 15f, FontStyle.Bold, UpdatePalette.TextPrimary, 24, 19, 600, 78);
            versionPanel.Controls.Add(versions);
            string note;
            // Release notes are looked up by normalized language, then by "en". A failed
            // TryGetValue leaves note null, so a missing or blank note falls back to the
            // PreviewNote text.
            if (!manifest.ReleaseNotes.TryGetValue(LanguageUtil.Normalize(language), out note))
            {
                manifest.ReleaseNotes.TryGetValue("en", out note);
            }
            if (String.IsNullOrWhiteSpace(note)) { note = text.PreviewNote; }
            Label previewNote = NewLabel(note, language, 14f, FontStyle.Regular, UpdatePalette.TextSecondary, 42, 352, 648, 90);
            inner.Controls.Add(previewNote);
            // Handles closing by the title bar or any other path that bypasses the buttons. Unless
            // Update was already chosen, the result becomes Exit for mandatory prompts and Later
            // otherwise, so only the Update button yields Update.
            FormClosing += delegate(object sender, FormClosingEventArgs e)
            {
                if (result == UpdatePromptResult.Update)
                {
                    return;
                }
                result = mandatory ? UpdatePromptResult.Exit : UpdatePromptResult.Later;
            };
        }

        /// <summary>
        /// Builds a fixed-size label from design-unit coordinates. AutoSize is off so text wraps
        /// inside the scaled box, and the transparent background shows the parent's colour.
        /// </summary>
        static Label NewLabel(string value, string language, float size, FontStyle style, Color color, int x, int y, int width, int height)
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

        /// <summary>
        /// Blocks until the dialog closes, then returns the stored result. The using block disposes
        /// the form and its controls afterwards.
        /// </summary>
        internal static UpdatePromptResult ShowPrompt(SignedUpdateManifest manifest, string language, bool mandatory, string currentVersion)
        {
            using (UpdatePromptForm form = new UpdatePromptForm(manifest, language, mandatory, currentVersion))
            {
                form.ShowDialog();
                return form.result;
            }
        }
    }
}
