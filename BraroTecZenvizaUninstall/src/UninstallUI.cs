/*
 * Builds the uninstall confirmation window. UninstallPalette works out one readability scale,
 * once, from the working area of the screen under the cursor, and every size, position and font
 * size is passed through it. The fixed 900x560 logical layout therefore grows by up to 1.42 but
 * never below 1. UninstallTypography chooses a font family per language and sizes fonts in pixels
 * with the same scale. A custom-painted button, a navy side rail and an animated activity bar draw
 * their shapes with RoundRect. The confirm form puts these together: remove calls
 * Program.StartRelocatedRemoval and sets the static ProcessExitCode to 0 before closing, cancel
 * sets 2, and a thrown failure keeps the form open with an error message.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using WinTimer = System.Windows.Forms.Timer;

namespace BraroTec.Zenviza.Uninstall
{
    internal static class UninstallPalette
    {
        internal const float PreviousReadabilityScale = 1.18f;
        internal const float AdditionalReadabilityFactor = 1.20f;
        /// <summary>
        /// Upper bound applied in ResolveReadabilityScale, so even a very large screen never
        /// enlarges the layout by more than this factor.
        /// </summary>
        internal const float PreferredReadabilityScale = 1.42f;

        /// <summary>
        /// Static readonly, so it is computed once when the class is first used; the monitor under
        /// the cursor at that moment decides the scale for the whole process.
        /// </summary>
        private static readonly float resolvedReadabilityScale = ResolveReadabilityScale();

        // Global readability scale, resolved once from the current screen's
        // working area for the fixed 900x560 form.
        internal static float ReadabilityScale { get { return resolvedReadabilityScale; } }

        /// <summary>
        /// Divides the usable working area by the logical 900x560 client size and takes the smaller
        /// ratio, clamped to 1..1.42. Example with a 1366x728 working area, a frame border of 4 and
        /// a caption of 23: width (1366-8-24)/900 = 1.482, height (728-31-31+15... ) — more exactly
        /// (728-31-16)/560 = 1.216, so the result is 1.216.
        /// </summary>
        private static float ResolveReadabilityScale()
        {
            try
            {
                // Uses the screen under the mouse, falling back to the primary screen and then to
                // scale 1 when neither is available.
                Screen display = Screen.FromPoint(Cursor.Position);
                if (display == null) display = Screen.PrimaryScreen;
                if (display == null) return 1f;

                Rectangle work = display.WorkingArea;
                // Frame and chrome estimate the non-client border and caption of the fixed dialog,
                // so the scaled client area plus its window frame fits inside the working area.
                float frame = Math.Max(0f, SystemInformation.FrameBorderSize.Width * 2f);
                float chrome = Math.Max(0f,
                    SystemInformation.CaptionHeight +
                    (SystemInformation.FrameBorderSize.Height * 2f));

                const float logicalWidth = 900f;
                const float logicalHeight = 560f;
                const float horizontalMargin = 24f;
                const float verticalMargin = 16f;
                // The floor of 1 keeps both ratios positive and finite even on a degenerate
                // working area.
                float usableWidth = Math.Max(1f, work.Width - frame - horizontalMargin);
                float usableHeight = Math.Max(1f, work.Height - chrome - verticalMargin);
                float widthScale = usableWidth / logicalWidth;
                float heightScale = usableHeight / logicalHeight;
                float available = Math.Min(widthScale, heightScale);
                // Guards against NaN or infinity from unexpected system metrics, which would
                // otherwise spread into every scaled size.
                if (float.IsNaN(available) || float.IsInfinity(available))
                    return 1f;
                // The lower bound of 1 means a screen smaller than the layout still gets the
                // unscaled 900x560 form; the layout is never shrunk.
                return Math.Max(1f,
                    Math.Min(PreferredReadabilityScale, available));
            }
            catch { return 1f; }
        }

        /// <summary>
        /// Multiplies by the resolved scale and rounds; Math.Round rounds midpoints to even.
        /// Non-zero inputs never collapse to 0: at scale 1.216, Scale(1)=1,
        /// Scale(3)=round(3.648)=4, Scale(-86)=round(-104.576)=-105.
        /// </summary>
        internal static int Scale(int logical)
        {
            if (logical == 0) return 0;
            int scaled = (int)Math.Round(logical * ReadabilityScale);
            // Negative values stay at -1 or below, so negative offsets such as the rail's glow
            // positions keep their sign after scaling.
            if (logical < 0) return Math.Min(-1, scaled);
            return Math.Max(1, scaled);
        }

        // The DPI argument is accepted for call-site compatibility and ignored.
        internal static int Scale(float dpi, int logical)
        {
            return Scale(logical);
        }

        /// <summary>
        /// Scales each component separately, so because of rounding the right edge can differ by a
        /// pixel from Scale(x + width); the dpi argument is not used.
        /// </summary>
        internal static Rectangle ScaleRect(float dpi, int x, int y,
            int width, int height)
        {
            return new Rectangle(Scale(x), Scale(y), Scale(width), Scale(height));
        }

        /// <summary>
        /// Traces the outline clockwise as four quarter arcs: top-left, top-right, bottom-right,
        /// bottom-left. The diameter is at least 2. Example: bounds (1,1,129,41) with radius 11
        /// gives a diameter of 22 and arc squares at (1,1), (108,1), (108,20) and (1,20). Callers
        /// own the returned path and dispose it.
        /// </summary>
        internal static GraphicsPath RoundRect(Rectangle bounds, int radius)
        {
            GraphicsPath path = new GraphicsPath();
            int diameter = Math.Max(2, radius * 2);
            Rectangle arc = new Rectangle(bounds.X, bounds.Y, diameter, diameter);
            path.AddArc(arc, 180, 90);
            arc.X = bounds.Right - diameter;
            path.AddArc(arc, 270, 90);
            arc.Y = bounds.Bottom - diameter;
            path.AddArc(arc, 0, 90);
            arc.X = bounds.X;
            path.AddArc(arc, 90, 90);
            path.CloseFigure();
            return path;
        }

        internal static readonly Color Canvas = Color.FromArgb(245, 248, 252);
        internal static readonly Color Surface = Color.White;
        internal static readonly Color ControlSurface = Color.FromArgb(238, 242, 244);
        internal static readonly Color ControlHoverSurface = Color.FromArgb(226, 232, 236);
        internal static readonly Color ControlBorder = Color.FromArgb(152, 170, 183);
        internal static readonly Color ControlHoverBorder = Color.FromArgb(131, 151, 165);
        internal static readonly Color ControlText = Color.FromArgb(19, 40, 56);
        internal static readonly Color ControlDisabledSurface = Color.FromArgb(240, 243, 245);
        internal static readonly Color ControlDisabledBorder = Color.FromArgb(194, 206, 214);
        internal static readonly Color ControlDisabledText = Color.FromArgb(104, 122, 136);
        internal static readonly Color Border = Color.FromArgb(221, 228, 238);
        internal static readonly Color TextPrimary = Color.FromArgb(10, 24, 45);
        internal static readonly Color TextSecondary = Color.FromArgb(82, 96, 117);
        internal static readonly Color Navy = Color.FromArgb(8, 16, 31);
        internal static readonly Color NavyRaised = Color.FromArgb(17, 26, 47);
        internal static readonly Color Accent = Color.FromArgb(102, 228, 195);
        internal static readonly Color Accent2 = Color.FromArgb(122, 162, 255);
        internal static readonly Color AccentSoft = Color.FromArgb(234, 251, 247);
        /// <summary>
        /// The Primary pair fills the activity bar; the Danger pair fills the remove button and the
        /// failed activity bar.
        /// </summary>
        internal static readonly Color PrimaryStart = Color.FromArgb(88, 224, 223);
        internal static readonly Color PrimaryEnd = Color.FromArgb(67, 140, 209);
        internal static readonly Color DangerStart = Color.FromArgb(143, 41, 64);
        internal static readonly Color DangerEnd = Color.FromArgb(101, 31, 54);
    }

    internal static class UninstallTypography
    {
        /// <summary>
        /// Tries each family name in order; constructing a FontFamily for a font that is not
        /// installed throws, which is caught so the next candidate is tried. A style the family
        /// lacks falls back to Regular. The size is in pixels, multiplied by the readability scale
        /// and kept at least 1.
        /// </summary>
        private static Font CreateFromCandidates(string[] candidates, float pixelSize, FontStyle style)
        {
            float size = Math.Max(1f, pixelSize * UninstallPalette.ReadabilityScale);
            for (int i = 0; i < candidates.Length; i++)
            {
                try
                {
                    using (FontFamily family = new FontFamily(candidates[i]))
                    {
                        FontStyle supported = family.IsStyleAvailable(style) ? style : FontStyle.Regular;
                        return new Font(family, size, supported, GraphicsUnit.Pixel);
                    }
                }
                catch { }
            }
            // Last resort once no candidate loads: the system message box font with the requested
            // style, and if that throws, generic sans serif in Regular.
            try { return new Font(SystemFonts.MessageBoxFont.FontFamily, size, style, GraphicsUnit.Pixel); }
            catch { return new Font(FontFamily.GenericSansSerif, size, FontStyle.Regular, GraphicsUnit.Pixel); }
        }

        /// <summary>
        /// Picks a candidate list from the normalized language code. Any code other than the three
        /// matched here gets Segoe UI and then Tahoma.
        /// </summary>
        internal static Font Create(string language, float pixelSize, FontStyle style)
        {
            string normalized = Program.NormalizeLanguage(language);
            if (normalized == "zh-TW") return CreateFromCandidates(new string[] { "Microsoft JhengHei UI", "Microsoft JhengHei", "Segoe UI" }, pixelSize, style);
            if (normalized == "ko") return CreateFromCandidates(new string[] { "Malgun Gothic", "맑은 고딕", "Segoe UI" }, pixelSize, style);
            if (normalized == "ja") return CreateFromCandidates(new string[] { "Yu Gothic UI", "Meiryo UI", "Meiryo", "Segoe UI" }, pixelSize, style);
            return CreateFromCandidates(new string[] { "Segoe UI", "Tahoma" }, pixelSize, style);
        }

        /// <summary>
        /// Used for brand text that is drawn the same way whatever the language.
        /// </summary>
        internal static Font CreateLatin(float pixelSize, FontStyle style)
        {
            return CreateFromCandidates(new string[] { "Segoe UI", "Tahoma" }, pixelSize, style);
        }
    }

    /// <summary>
    /// Owner-drawn rounded button with three visual states; hover is tracked by mouse enter and
    /// leave, and each change triggers a repaint.
    /// </summary>
    internal sealed class UninstallButton : Button
    {
        private readonly bool danger;
        private bool hovered;
        internal UninstallButton(bool dangerButton)
        {
            danger = dangerButton;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            UseVisualStyleBackColor = false;
            BackColor = UninstallPalette.Canvas;
            Cursor = Cursors.Hand;
            // Default English font; the confirm form replaces it with a language-specific font
            // after construction.
            Font = UninstallTypography.Create("en", 15f, FontStyle.Bold);
        }
        protected override void OnMouseEnter(EventArgs e)
        {
            hovered = true; Invalidate(); base.OnMouseEnter(e);
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            hovered = false; Invalidate(); base.OnMouseLeave(e);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // Clears with the parent's background so the corners outside the rounded path match
            // the surface behind the button.
            graphics.Clear(Parent == null ? UninstallPalette.Canvas : Parent.BackColor);
            int inset = UninstallPalette.Scale(graphics.DpiX, 1);
            int shadow = UninstallPalette.Scale(graphics.DpiX, 3);
            // The shape starts one scaled pixel in and stops a few pixels short of the right and
            // bottom edges, so the 1-pixel border pen is not clipped. At scale 1 on a 132x44
            // button it is (1,1,129,41).
            Rectangle main = new Rectangle(inset, inset, Math.Max(1, Width - shadow), Math.Max(1, Height - shadow));
            using (GraphicsPath path = UninstallPalette.RoundRect(main, UninstallPalette.Scale(graphics.DpiX, 11)))
            {
                Brush fill;
                Color border;
                Color textColor;
                // Disabled takes priority over danger, and danger over normal; hover only changes
                // colours when the button is enabled.
                if (!Enabled)
                {
                    fill = new SolidBrush(UninstallPalette.ControlDisabledSurface);
                    border = UninstallPalette.ControlDisabledBorder;
                    textColor = UninstallPalette.ControlDisabledText;
                }
                else if (danger)
                {
                    fill = new LinearGradientBrush(main,
                        hovered ? Color.FromArgb(162, 50, 76) : UninstallPalette.DangerStart,
                        hovered ? Color.FromArgb(118, 36, 63) : UninstallPalette.DangerEnd,
                        LinearGradientMode.Horizontal);
                    border = Color.FromArgb(190, 86, 110);
                    textColor = Color.White;
                }
                else
                {
                    fill = new SolidBrush(hovered
                        ? UninstallPalette.ControlHoverSurface
                        : UninstallPalette.ControlSurface);
                    border = hovered
                        ? UninstallPalette.ControlHoverBorder
                        : UninstallPalette.ControlBorder;
                    textColor = UninstallPalette.ControlText;
                }
                // Disposes whichever brush the chosen branch created.
                using (fill)
                using (Pen pen = new Pen(border, 1))
                {
                    graphics.FillPath(fill, path); graphics.DrawPath(pen, path);
                }
                // Text is centred in the same rectangle as the shape, cut with an ellipsis when
                // too long; NoPrefix shows '&' literally instead of as a mnemonic.
                TextRenderer.DrawText(graphics, Text, Font, main, textColor,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
            }
        }
    }

    /// <summary>
    /// Left brand panel repainted fully on every paint: gradient, glows, logo, brand text and
    /// localized captions.
    /// </summary>
    internal sealed class UninstallRail : Panel
    {
        private readonly Image logoImage;
        private readonly string language;
        internal UninstallRail(Icon icon, string selectedLanguage)
        {
            language = Program.NormalizeLanguage(selectedLanguage);
            if (String.IsNullOrEmpty(language)) language = "en";
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // The icon is converted to a bitmap the panel owns; if conversion throws, the logo is
            // simply not drawn.
            if (icon != null) { try { logoImage = icon.ToBitmap(); } catch { } }
        }
        protected override void Dispose(bool disposing)
        {
            // Disposes only the bitmap this panel created; the Icon passed in is not disposed
            // here.
            if (disposing && logoImage != null) logoImage.Dispose();
            base.Dispose(disposing);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            float dpi = graphics.DpiX;
            using (LinearGradientBrush background = new LinearGradientBrush(ClientRectangle, UninstallPalette.Navy, UninstallPalette.NavyRaised, LinearGradientMode.Vertical))
                graphics.FillRectangle(background, ClientRectangle);
            using (SolidBrush primaryGlow = new SolidBrush(Color.FromArgb(28, UninstallPalette.Accent)))
            using (SolidBrush secondaryGlow = new SolidBrush(Color.FromArgb(22, UninstallPalette.Accent2)))
            { graphics.FillEllipse(primaryGlow, UninstallPalette.ScaleRect(dpi, -86, -72, 250, 250)); graphics.FillEllipse(secondaryGlow, UninstallPalette.ScaleRect(dpi, 104, 330, 250, 250)); }
            if (logoImage != null) graphics.DrawImage(logoImage, UninstallPalette.ScaleRect(dpi, 32, 34, 58, 58));
            // Localized strings and the three fonts below are created on each paint and, for the
            // fonts, disposed at the end of it.
            Texts text = Texts.ForLanguage(language);
            using (Font title = UninstallTypography.CreateLatin(23, FontStyle.Bold))
            using (Font label = UninstallTypography.CreateLatin(13, FontStyle.Bold))
            using (Font body = UninstallTypography.Create(language, 14, FontStyle.Regular))
            {
                TextRenderer.DrawText(graphics, "BraroTec", title, new Rectangle(UninstallPalette.Scale(32), UninstallPalette.Scale(104), Width - UninstallPalette.Scale(64), UninstallPalette.Scale(34)), Color.White,
                    TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
                TextRenderer.DrawText(graphics, "ZENVIZA", label, new Rectangle(UninstallPalette.Scale(34), UninstallPalette.Scale(140), Width - UninstallPalette.Scale(68), UninstallPalette.Scale(22)), Color.FromArgb(174, 194, 222),
                    TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
                TextRenderer.DrawText(graphics, text.ConfirmEyebrow, body, new Rectangle(UninstallPalette.Scale(34), UninstallPalette.Scale(216), Width - UninstallPalette.Scale(68), UninstallPalette.Scale(30)), Color.FromArgb(174, 194, 222),
                    TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
                TextRenderer.DrawText(graphics, text.ScopeBadge, body, new Rectangle(UninstallPalette.Scale(34), UninstallPalette.Scale(246), Width - UninstallPalette.Scale(68), UninstallPalette.Scale(30)), Color.FromArgb(174, 194, 222),
                    TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
                // The bottom two lines are measured up from Height, so they stay anchored to the
                // bottom edge at any panel height.
                TextRenderer.DrawText(graphics, "BraroTec", label, new Rectangle(UninstallPalette.Scale(34), Height - UninstallPalette.Scale(78), Width - UninstallPalette.Scale(68), UninstallPalette.Scale(24)), Color.FromArgb(174, 194, 222),
                    TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
                TextRenderer.DrawText(graphics, Program.PublicVersionLabel, body, new Rectangle(UninstallPalette.Scale(34), Height - UninstallPalette.Scale(52), Width - UninstallPalette.Scale(68), UninstallPalette.Scale(24)), Color.FromArgb(174, 194, 222),
                    TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
            }
            // Divider drawn between the brand text and the localized captions.
            using (Pen line = new Pen(Color.FromArgb(80, UninstallPalette.Accent)))
            { graphics.DrawLine(line, UninstallPalette.Scale(32), UninstallPalette.Scale(190), Width - UninstallPalette.Scale(32), UninstallPalette.Scale(190)); }
        }
    }

    /// <summary>
    /// Progress strip with four states: idle (track only), running (a sliding segment driven by a
    /// timer), complete (full teal gradient) and failed (full red gradient).
    /// </summary>
    internal sealed class UninstallActivityBar : Control
    {
        private readonly WinTimer timer;
        private int offset;
        private bool running;
        private bool complete;
        private bool failed;

        internal UninstallActivityBar()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            timer = new WinTimer();
            timer.Interval = 34;
            timer.Tick += delegate {
                // Each tick, about every 34 ms, moves the segment by Scale(6) and wraps at Width +
                // Scale(100). At scale 1 with a width of 400 the offset cycles 0, 6, ... 498 and
                // then returns to 4.
                offset = (offset + UninstallPalette.Scale(6)) % Math.Max(1, Width + UninstallPalette.Scale(100));
                Invalidate();
            };
        }
        /// <summary>
        /// Each state method sets exactly one flag; only StartActivity runs the timer, and the
        /// other two stop it so the last frame stays fixed.
        /// </summary>
        internal void StartActivity() { running = true; complete = false; failed = false; timer.Start(); Invalidate(); }
        internal void CompleteActivity() { running = false; complete = true; failed = false; timer.Stop(); Invalidate(); }
        internal void FailActivity() { running = false; complete = false; failed = true; timer.Stop(); Invalidate(); }
        protected override void Dispose(bool disposing) { if (disposing) timer.Dispose(); base.Dispose(disposing); }
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.Clear(Parent == null ? UninstallPalette.Surface : Parent.BackColor);
            // The track is one pixel narrower than the control and at least Scale(6) tall; its
            // radius of half the height rounds the ends into pills.
            Rectangle track = new Rectangle(0, UninstallPalette.Scale(1), Width - UninstallPalette.Scale(1), Math.Max(UninstallPalette.Scale(6), Height - UninstallPalette.Scale(3)));
            using (GraphicsPath path = UninstallPalette.RoundRect(track, track.Height / 2))
            using (SolidBrush background = new SolidBrush(Color.FromArgb(229, 235, 243)))
                graphics.FillPath(background, path);
            // Complete and failed fill the whole track and return early, so a stale offset from a
            // previous run is never drawn.
            if (complete || failed)
            {
                using (GraphicsPath path = UninstallPalette.RoundRect(track, track.Height / 2))
                using (LinearGradientBrush brush = new LinearGradientBrush(track,
                    failed ? UninstallPalette.DangerStart : UninstallPalette.PrimaryStart,
                    failed ? UninstallPalette.DangerEnd : UninstallPalette.PrimaryEnd,
                    LinearGradientMode.Horizontal))
                    graphics.FillPath(brush, path);
                return;
            }
            if (running)
            {
                // The segment is a third of the width but at least Scale(80) long; its right edge
                // sits at offset, so it slides in from the left.
                int length = Math.Max(UninstallPalette.Scale(80), Width / 3);
                Rectangle moving = new Rectangle(offset - length, track.Y, length, track.Height);
                // Clipping to the track keeps the segment inside the rounded track while it slides
                // in and out; ResetClip restores the unclipped Graphics state afterwards.
                graphics.SetClip(track);
                using (GraphicsPath path = UninstallPalette.RoundRect(moving, track.Height / 2))
                using (LinearGradientBrush brush = new LinearGradientBrush(moving, UninstallPalette.PrimaryStart, UninstallPalette.PrimaryEnd, LinearGradientMode.Horizontal))
                    graphics.FillPath(brush, path);
                graphics.ResetClip();
            }
        }
    }

    internal sealed class UninstallConfirmForm : Form
    {
        /// <summary>
        /// Static exit code, 2 until set: the remove button sets 0 only after the removal call
        /// returns, and cancel sets 2. Closing the window by other means leaves whatever value was
        /// last set.
        /// </summary>
        internal static int ProcessExitCode = 2;
        private readonly string installRoot;
        private readonly string language;
        private readonly Texts text;

        /// <summary>
        /// Builds the whole layout in logical 900x560 coordinates, each passed through Scale: a
        /// 260-wide rail on the left and a 640-wide main panel holding the labels, the scope box
        /// and both buttons.
        /// </summary>
        internal UninstallConfirmForm(string root, string selectedLanguage)
        {
            installRoot = root; language = selectedLanguage; text = Texts.ForLanguage(language);
            Text = text.Title;
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false;
            // AutoScaleMode is None so WinForms does not scale again on top of the palette's own
            // scaling.
            ClientSize = new Size(UninstallPalette.Scale(900), UninstallPalette.Scale(560));
            AutoScaleMode = AutoScaleMode.None;
            Font = UninstallTypography.Create(language, 15f, FontStyle.Regular);
            BackColor = UninstallPalette.Canvas;
            // If the executable's icon cannot be extracted, the default form icon stays and is
            // passed to the rail.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }
            UninstallRail rail = new UninstallRail(Icon, language);
            rail.Location = new Point(UninstallPalette.Scale(0), UninstallPalette.Scale(0));
            rail.Size = new Size(UninstallPalette.Scale(260), UninstallPalette.Scale(560));
            Controls.Add(rail);
            Panel main = new Panel();
            main.Location = new Point(UninstallPalette.Scale(260), UninstallPalette.Scale(0));
            main.Size = new Size(UninstallPalette.Scale(640), UninstallPalette.Scale(560));
            main.BackColor = UninstallPalette.Canvas;
            Controls.Add(main);
            Label eyebrow = new Label();
            eyebrow.Location = new Point(UninstallPalette.Scale(34), UninstallPalette.Scale(34));
            eyebrow.Size = new Size(UninstallPalette.Scale(550), UninstallPalette.Scale(24));
            eyebrow.Font = UninstallTypography.Create(language, 13f, FontStyle.Bold);
            eyebrow.ForeColor = UninstallPalette.DangerStart;
            eyebrow.Text = text.ConfirmEyebrow; main.Controls.Add(eyebrow);
            Label heading = new Label();
            heading.Location = new Point(UninstallPalette.Scale(32), UninstallPalette.Scale(68));
            heading.Size = new Size(UninstallPalette.Scale(560), UninstallPalette.Scale(58));
            heading.Font = UninstallTypography.Create(language, 27f, FontStyle.Bold);
            heading.ForeColor = UninstallPalette.TextPrimary; heading.Text = text.Heading; main.Controls.Add(heading);
            Label copy = new Label();
            copy.Location = new Point(UninstallPalette.Scale(34), UninstallPalette.Scale(140));
            copy.Size = new Size(UninstallPalette.Scale(560), UninstallPalette.Scale(86));
            copy.Font = UninstallTypography.Create(language, 15f, FontStyle.Regular);
            copy.ForeColor = UninstallPalette.TextSecondary; copy.Text = text.Body; main.Controls.Add(copy);
            Panel scope = new Panel();
            scope.Location = new Point(UninstallPalette.Scale(34), UninstallPalette.Scale(246));
            scope.Size = new Size(UninstallPalette.Scale(566), UninstallPalette.Scale(144));
            scope.BackColor = UninstallPalette.AccentSoft; main.Controls.Add(scope);
            Label scopeTitle = new Label();
            scopeTitle.Location = new Point(UninstallPalette.Scale(18), UninstallPalette.Scale(17));
            scopeTitle.Size = new Size(UninstallPalette.Scale(525), UninstallPalette.Scale(32));
            scopeTitle.Font = UninstallTypography.Create(language, 16f, FontStyle.Bold);
            scopeTitle.ForeColor = UninstallPalette.TextPrimary;
            scopeTitle.Text = text.PreserveTitle; scope.Controls.Add(scopeTitle);
            Label scopeBody = new Label();
            scopeBody.Location = new Point(UninstallPalette.Scale(18), UninstallPalette.Scale(50));
            scopeBody.Size = new Size(UninstallPalette.Scale(525), UninstallPalette.Scale(78));
            scopeBody.Font = UninstallTypography.Create(language, 14f, FontStyle.Regular);
            scopeBody.ForeColor = UninstallPalette.TextSecondary;
            scopeBody.Text = text.Preserve; scope.Controls.Add(scopeBody);
            Button remove = new UninstallButton(true);
            remove.Location = new Point(UninstallPalette.Scale(370), UninstallPalette.Scale(476));
            remove.Size = new Size(UninstallPalette.Scale(132), UninstallPalette.Scale(44));
            // Per-language fonts replace the English default that UninstallButton sets in its
            // constructor.
            remove.Font = UninstallTypography.Create(language, 15f, FontStyle.Bold);
            remove.Text = text.Confirm;
            remove.Click += RemoveClicked; main.Controls.Add(remove);
            Button cancel = new UninstallButton(false);
            cancel.Location = new Point(UninstallPalette.Scale(514), UninstallPalette.Scale(476));
            cancel.Size = new Size(UninstallPalette.Scale(92), UninstallPalette.Scale(44));
            cancel.Font = UninstallTypography.Create(language, 15f, FontStyle.Bold);
            cancel.Text = text.Cancel;
            cancel.Click += delegate { ProcessExitCode = 2; Close(); };
            main.Controls.Add(cancel);
            // Enter triggers remove and Escape triggers cancel.
            AcceptButton = remove; CancelButton = cancel;
        }
        /// <summary>
        /// Starts removal through Program.StartRelocatedRemoval. Only if it returns without
        /// throwing is the exit code set to 0 and the form closed. On an exception the full text is
        /// logged, the message is shown, and the form stays open with the exit code unchanged, so
        /// the user can retry or cancel.
        /// </summary>
        private void RemoveClicked(object sender, EventArgs e)
        {
            try
            {
                Program.StartRelocatedRemoval(installRoot, language, false);
                ProcessExitCode = 0;
                Close();
            }
            catch (Exception ex)
            {
                Program.WriteLog("uninstall-confirm-failure", ex.ToString());
                MessageBox.Show(text.Failed + Environment.NewLine + Environment.NewLine + ex.Message,
                    text.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

}
