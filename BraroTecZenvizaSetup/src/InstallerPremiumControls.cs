/*
 * Draws the installer's own look in Windows Forms: a shared colour palette, a readability scale
 * measured once at startup, rounded-path and tick helpers, a font factory, and owner-drawn
 * buttons, card panels, a path field and check boxes. Most pixel offsets, corner radii and font
 * sizes pass through the single scale, so they grow together on larger monitors. Each control
 * turns on UserPaint and double buffering, clears to its parent's background, then builds a path
 * with RoundedRectangle and fills and strokes it in colours chosen from its current state. Mouse
 * and focus handlers mostly just flip state flags and call Invalidate, leaving the drawing to
 * OnPaint or OnPaintBackground.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BraroTec.Zenviza.Setup
{
    /// <summary>
    /// Holds only static state: sizes elsewhere are written in logical units that Scale turns into
    /// pixels, and colours and path helpers are shared by every control below.
    /// </summary>
    internal static class InstallerPalette
    {
        /// <summary>
        /// Upper cap on the readability scale, so a large monitor never gets more than 1.42 times
        /// the logical sizes; a computed fit of 1.69, for example, is cut to 1.42.
        /// </summary>
        internal const float PreferredReadabilityScale = 1.42f;
        internal static float ReadabilityScale { get { return resolvedReadabilityScale; } }

        /// <summary>
        /// Fits a 1120 by 720 logical area into the monitor's working area minus window borders,
        /// caption and a small margin, then clamps the ratio between 1 and the cap. Example: a
        /// 1920x1040 working area with 4-pixel frame borders and a 23-pixel caption gives 1888/1120
        /// = 1.69 wide and 993/720 = 1.38 high, so the scale is 1.38. A 1366x728 area fits only
        /// 0.95 high, and the result is raised to 1.
        /// </summary>
        private static float ResolveReadabilityScale()
        {
            try
            {
                // The monitor under the mouse pointer is measured, falling back to the primary
                // screen; any exception from these system queries ends in the catch and a scale of
                // 1.
                Screen screen = Screen.FromPoint(Cursor.Position) ?? Screen.PrimaryScreen;
                if (screen == null) return 1f;
                Rectangle work = screen.WorkingArea;
                float chromeWidth = Math.Max(0f, SystemInformation.FrameBorderSize.Width * 2f);
                float chromeHeight = Math.Max(0f, SystemInformation.CaptionHeight
                    + SystemInformation.FrameBorderSize.Height * 2f);
                // Clamping to at least 1 keeps a tiny working area from giving a zero or negative
                // ratio; the final Math.Max lifts such a result to 1 anyway.
                float availableWidth = Math.Max(1f, work.Width - chromeWidth - 24f);
                float availableHeight = Math.Max(1f, work.Height - chromeHeight - 16f);
                float widthFit = availableWidth / 1120f;
                float heightFit = availableHeight / 720f;
                // The smaller ratio wins so the scaled area fits in both directions.
                float value = Math.Min(widthFit, heightFit);
                if (float.IsNaN(value) || float.IsInfinity(value)) return 1f;
                return Math.Max(1f, Math.Min(PreferredReadabilityScale, value));
            }
            catch { return 1f; }
        }

        /// <summary>
        /// Multiplies by the startup scale and rounds with Math.Round's default round-half-to-even
        /// rule. Zero stays zero, and any other value keeps its sign with a magnitude of at least
        /// 1. At 1.42, Scale(1) = 1, Scale(3) = 4, Scale(25) = 36 (35.5 rounds to even) and
        /// Scale(-1) = -1.
        /// </summary>
        internal static int Scale(int logical)
        {
            if (logical == 0) return 0;
            int scaled = (int)Math.Round(logical * ReadabilityScale);
            return logical > 0 ? Math.Max(1, scaled) : Math.Min(-1, scaled);
        }

        /// <summary>
        /// Places footer buttons right to left from a fixed right edge: slot 0 is rightmost, and
        /// each further slot moves left by one width plus a gap. At scale 1, width 180 and right
        /// edge 792 put slot 0 at x 612 and slot 1 at x 420, both at y 25 with height 44. Each term
        /// is scaled separately, so at 1.42 slot 0 lands at 1124 - 256 = 868.
        /// </summary>
        internal static Rectangle FooterButtonBounds(int slotFromRight)
        {
            int width = Scale(180);
            int right = Scale(820) - Scale(28);
            return new Rectangle(right - width - slotFromRight * (width + Scale(12)), Scale(25), width, Scale(44));
        }

        /// <summary>
        /// Fixed RGB values that the controls pick from by state (enabled, hover, pressed, checked,
        /// focused); a few hover, border and text shades are written inline in the paint code
        /// instead.
        /// </summary>
        internal static readonly Color Canvas = Color.FromArgb(245, 248, 252);
        internal static readonly Color Surface = Color.FromArgb(255, 255, 255);
        internal static readonly Color ControlSurface = Color.FromArgb(238, 242, 244);
        internal static readonly Color ControlHoverSurface = Color.FromArgb(226, 232, 236);
        internal static readonly Color ControlBorder = Color.FromArgb(152, 170, 183);
        internal static readonly Color ControlHoverBorder = Color.FromArgb(131, 151, 165);
        internal static readonly Color ControlText = Color.FromArgb(19, 40, 56);
        internal static readonly Color ControlDisabledSurface = Color.FromArgb(240, 243, 245);
        internal static readonly Color ControlDisabledBorder = Color.FromArgb(194, 206, 214);
        internal static readonly Color ControlDisabledText = Color.FromArgb(104, 122, 136);
        internal static readonly Color Border = Color.FromArgb(221, 228, 238);
        internal static readonly Color BorderStrong = Color.FromArgb(199, 210, 225);
        internal static readonly Color TextPrimary = Color.FromArgb(10, 24, 45);
        internal static readonly Color TextSecondary = Color.FromArgb(82, 96, 117);
        internal static readonly Color TextMuted = Color.FromArgb(120, 134, 153);
        internal static readonly Color Navy = Color.FromArgb(8, 16, 31);
        internal static readonly Color NavyRaised = Color.FromArgb(17, 26, 47);
        internal static readonly Color Accent = Color.FromArgb(102, 228, 195);
        internal static readonly Color Accent2 = Color.FromArgb(122, 162, 255);
        internal static readonly Color PrimaryStart = Color.FromArgb(88, 224, 223);
        internal static readonly Color PrimaryEnd = Color.FromArgb(67, 140, 209);
        internal static readonly Color AccentSoft = Color.FromArgb(234, 251, 247);
        internal static readonly Color Accent2Soft = Color.FromArgb(239, 244, 255);
        internal static readonly Color DangerStart = Color.FromArgb(143, 41, 64);
        internal static readonly Color DangerEnd = Color.FromArgb(101, 31, 54);
        /// <summary>
        /// Computed once, the first time InstallerPalette is touched. Moving the window to another
        /// monitor or changing the resolution later does not change it. It reads no colour field,
        /// so its place among the initializers does not matter.
        /// </summary>
        private static readonly float resolvedReadabilityScale = ResolveReadabilityScale();

        internal static int Scale(float dpi, int logical)
        {
            return Scale(logical);
        }

        /// <summary>
        /// Each value is scaled on its own, so the right edge can differ by a pixel from scaling
        /// the sum: at 1.42, x 3 and width 3 give 4 + 4 = 8, while Scale(6) is 9.
        /// </summary>
        internal static Rectangle ScaleRect(float dpi, int x, int y, int width, int height)
        {
            return new Rectangle(Scale(x), Scale(y), Scale(width), Scale(height));
        }

        /// <summary>
        /// Builds a closed rounded rectangle from four quarter arcs, clockwise from the top-left,
        /// and the path joins consecutive arcs with straight edges. The diameter is at least 2, so
        /// a zero or negative radius still yields valid arcs. Example: bounds (1,1,100,40) with
        /// radius 11 put the 22-pixel arc squares at (1,1), (79,1), (79,19) and (1,19). The caller
        /// owns the returned path, and every caller here disposes it with using.
        /// </summary>
        internal static GraphicsPath RoundedRectangle(Rectangle bounds, int radius)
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

        /// <summary>
        /// Draws a three-point tick using integer fractions of the bounds: a fifth across and half
        /// down, two fifths across and a quarter above the bottom, then a sixth in from the right
        /// and a quarter down. For the check box's 14-pixel square at (8,y), the points are
        /// (10,y+7), (13,y+11) and (20,y+3); the round caps soften the two ends.
        /// </summary>
        internal static void DrawCheck(Graphics graphics, Rectangle bounds, Color color, float width)
        {
            using (Pen pen = new Pen(color, width))
            {
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                Point first = new Point(bounds.Left + bounds.Width / 5, bounds.Top + bounds.Height / 2);
                Point middle = new Point(bounds.Left + bounds.Width * 2 / 5, bounds.Bottom - bounds.Height / 4);
                Point last = new Point(bounds.Right - bounds.Width / 6, bounds.Top + bounds.Height / 4);
                graphics.DrawLines(pen, new[] { first, middle, last });
            }
        }
    }

    /// <summary>
    /// Builds pixel-sized fonts enlarged by the readability scale, choosing an ordered family list
    /// from the normalised language.
    /// </summary>
    internal static class InstallerTypography
    {
        /// <summary>
        /// Tries each family name in order and returns the first that constructs; a name that is
        /// not installed throws and the loop moves on. A style the family lacks drops to Regular.
        /// If no candidate works, the message box font's family with the requested style is used,
        /// and failing that the generic sans serif in Regular. The caller owns the returned Font.
        /// </summary>
        private static Font CreateFromCandidates(string[] candidates, float pixelSize, FontStyle style)
        {
            // Pixel units keep the size free of the device's point-to-pixel conversion, so only
            // the readability scale enlarges it: 15 pixels at 1.42 asks for 21.3. Math.Max keeps
            // it at least one pixel.
            float scaled = Math.Max(1f, pixelSize * InstallerPalette.ReadabilityScale);
            for (int i = 0; i < candidates.Length; i++)
                try
                {
                    // The family is not disposed: the font keeps using it, and Mono reads its
                    // metrics again later, for example when the install-path TextBox is created.
                    FontFamily family = new FontFamily(candidates[i]);
                    FontStyle usableStyle = family.IsStyleAvailable(style) ? style : FontStyle.Regular;
                    return new Font(family, scaled, usableStyle, GraphicsUnit.Pixel);
                }
                catch { }
            try { return new Font(SystemFonts.MessageBoxFont.FontFamily, scaled, style, GraphicsUnit.Pixel); }
            catch { return new Font(FontFamily.GenericSansSerif, scaled, FontStyle.Regular, GraphicsUnit.Pixel); }
        }

        internal static Font Create(string language, float pixelSize)
        {
            return Create(language, pixelSize, FontStyle.Regular);
        }

        internal static Font Create(string language, float pixelSize, FontStyle style)
        {
            // The branches compare the normalised code, so they only need the short forms tested
            // here.
            string effective = LocalizedText.NormalizeLanguage(language);
            if (effective == "zh-TW")
                return CreateFromCandidates(new[] { "Microsoft JhengHei UI", "Microsoft JhengHei", "Segoe UI" }, pixelSize, style);
            if (effective == "ko")
                return CreateFromCandidates(new[] { "Malgun Gothic", "맑은 고딕", "Segoe UI" }, pixelSize, style);
            if (effective == "ja")
                return CreateFromCandidates(new[] { "Yu Gothic UI", "Meiryo UI", "Meiryo", "Segoe UI" }, pixelSize, style);
            // ru, vi, en and an unrecognised code share the Latin candidates.
            return CreateFromCandidates(new[] { "Segoe UI", "Tahoma" }, pixelSize, style);
        }

        /// <summary>
        /// Uses the same Latin list as the last branch of Create, without consulting any language.
        /// </summary>
        internal static Font CreateLatin(float pixelSize, FontStyle style)
        {
            return CreateFromCandidates(new[] { "Segoe UI", "Tahoma" }, pixelSize, style);
        }
    }

    /// <summary>
    /// Visual style of PremiumButton. Danger is the Uninstall button of the reinstall welcome page.
    /// </summary>
    internal enum PremiumButtonKind
    {
        Primary,
        Secondary,
        Ghost,
        Danger
    }

    /// <summary>
    /// A flat button drawn entirely in OnPaint, with hover and press state from the mouse overrides
    /// and colours chosen by Kind.
    /// </summary>
    internal sealed class PremiumButton : Button
    {
        /// <summary>
        /// hovered and pressed are set only by the mouse overrides and read only by OnPaint.
        /// </summary>
        private bool hovered;
        private bool pressed;
        private PremiumButtonKind kind;

        internal PremiumButton(PremiumButtonKind buttonKind)
        {
            kind = buttonKind;
            // UserPaint hands all drawing to OnPaint, ResizeRedraw repaints on size changes
            // because the rounded bounds depend on the size, and double buffering avoids flicker
            // from clearing and refilling.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            UseVisualStyleBackColor = false;
            BackColor = InstallerPalette.Canvas;
            Cursor = Cursors.Hand;
            // The Latin font list is used whatever the page language, until something assigns
            // Font.
            Font = InstallerTypography.Create("en", 15f, FontStyle.Bold);
            TabStop = true;
        }

        /// <summary>
        /// The form switches the Back button between Secondary and Danger as pages change. Every
        /// assignment repaints.
        /// </summary>
        internal PremiumButtonKind Kind { get { return kind; } set { kind = value; Invalidate(); } }

        protected override void OnMouseEnter(EventArgs e) { hovered = true; Invalidate(); base.OnMouseEnter(e); }
        /// <summary>
        /// Leaving also clears pressed, so dragging off the button drops the pressed look.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e) { hovered = false; pressed = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Only the left mouse button shows the pressed look, but releasing any button clears
            // it.
            if (e.Button == MouseButtons.Left) { pressed = true; Invalidate(); }
            base.OnMouseDown(e);
        }
        protected override void OnMouseUp(MouseEventArgs e) { pressed = false; Invalidate(); base.OnMouseUp(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // Clearing to the parent's colour fills the corners outside the rounded path, so they
            // blend into the container.
            graphics.Clear(Parent == null ? InstallerPalette.Canvas : Parent.BackColor);
            int inset = InstallerPalette.Scale(graphics.DpiX, 1);
            int tail = InstallerPalette.Scale(graphics.DpiX, 3);
            // Inset 1 and size minus 3 keep the 1-pixel border stroke inside the control: at scale
            // 1, a 180x44 button draws in (1,1,177,41). Math.Max keeps the path valid for a
            // zero-size button.
            Rectangle bounds = new Rectangle(inset, inset, Math.Max(1, Width - tail), Math.Max(1, Height - tail));
            using (GraphicsPath path = InstallerPalette.RoundedRectangle(bounds, InstallerPalette.Scale(graphics.DpiX, 11)))
            {
                Color textColor = InstallerPalette.TextPrimary;
                Color borderColor = InstallerPalette.BorderStrong;
                Brush fillBrush;
                // A disabled button ignores Kind and hover and draws in the flat disabled colours.
                if (!Enabled)
                {
                    fillBrush = new SolidBrush(InstallerPalette.ControlDisabledSurface);
                    borderColor = InstallerPalette.ControlDisabledBorder;
                    textColor = InstallerPalette.ControlDisabledText;
                }
                else if (kind == PremiumButtonKind.Primary)
                {
                    Color start = hovered ? Color.FromArgb(99, 231, 228) : InstallerPalette.PrimaryStart;
                    Color end = hovered ? Color.FromArgb(75, 150, 216) : InstallerPalette.PrimaryEnd;
                    // The gradient runs left to right across the path's bounds; hover swaps in
                    // lighter end colours.
                    fillBrush = new LinearGradientBrush(bounds, start, end, LinearGradientMode.Horizontal);
                    borderColor = hovered ? Color.FromArgb(142, 239, 232) : Color.FromArgb(113, 224, 217);
                    textColor = Color.FromArgb(5, 31, 43);
                }
                else if (kind == PremiumButtonKind.Danger)
                {
                    // The same gradient, hover shades, border and white text as the uninstaller's
                    // removal button.
                    fillBrush = new LinearGradientBrush(bounds,
                        hovered ? Color.FromArgb(162, 50, 76) : InstallerPalette.DangerStart,
                        hovered ? Color.FromArgb(118, 36, 63) : InstallerPalette.DangerEnd,
                        LinearGradientMode.Horizontal);
                    borderColor = Color.FromArgb(190, 86, 110);
                    textColor = Color.White;
                }
                else if (kind == PremiumButtonKind.Ghost)
                {
                    fillBrush = new SolidBrush(hovered ? InstallerPalette.ControlHoverSurface : InstallerPalette.ControlSurface);
                    borderColor = hovered ? InstallerPalette.ControlHoverBorder : InstallerPalette.ControlBorder;
                    textColor = InstallerPalette.ControlText;
                }
                else
                {
                    fillBrush = new SolidBrush(hovered ? InstallerPalette.ControlHoverSurface : InstallerPalette.ControlSurface);
                    borderColor = hovered ? InstallerPalette.ControlHoverBorder : InstallerPalette.ControlBorder;
                    textColor = InstallerPalette.ControlText;
                }
                // The using disposes whichever brush the chosen branch created.
                using (fillBrush)
                    graphics.FillPath(fillBrush, path);
                using (Pen border = new Pen(borderColor, 1f))
                    graphics.DrawPath(border, path);
                // The pressed look is a translucent dark layer over the fill and border rather
                // than a colour change, so it works for every kind.
                if (pressed && Enabled)
                    using (SolidBrush pressedBrush = new SolidBrush(Color.FromArgb(18, 4, 18, 31)))
                        graphics.FillPath(pressedBrush, path);
                Rectangle textBounds = bounds;
                if (pressed) textBounds.Offset(0, InstallerPalette.Scale(graphics.DpiX, 1));
                // NoPrefix shows ampersands literally instead of as mnemonic underlines, and
                // SingleLine with both centre flags keeps the label in the middle of the inset
                // bounds.
                TextRenderer.DrawText(graphics, Text, Font, textBounds, textColor,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter
                    | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
            }
        }
    }

    /// <summary>
    /// A card drawn as the panel's background: a rounded, filled and bordered rectangle with an
    /// optional soft shadow, so child controls paint on top of it.
    /// </summary>
    internal sealed class PremiumSurfacePanel : Panel
    {
        private Color fillColor = InstallerPalette.Surface;
        private Color borderColor = InstallerPalette.Border;
        /// <summary>
        /// The radius is in logical units and is scaled at paint time.
        /// </summary>
        private int radius = 18;
        private bool shadow = true;

        internal PremiumSurfacePanel()
        {
            SetStyle(
                ControlStyles.UserPaint
                | ControlStyles.ResizeRedraw
                | ControlStyles.SupportsTransparentBackColor
                | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer, true);
            // SupportsTransparentBackColor allows this transparent BackColor; the background paint
            // clears to the parent's colour itself.
            BackColor = Color.Transparent;
        }

        internal Color FillColor { get { return fillColor; } set { fillColor = value; Invalidate(); } }
        internal Color BorderColor { get { return borderColor; } set { borderColor = value; Invalidate(); } }
        /// <summary>
        /// Values below 2 are raised to 2.
        /// </summary>
        internal int Radius { get { return radius; } set { radius = Math.Max(2, value); Invalidate(); } }
        internal bool DrawShadow { get { return shadow; } set { shadow = value; Invalidate(); } }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(Parent == null ? InstallerPalette.Canvas : Parent.BackColor);

            float dpi = g.DpiX;
            int shadowOffset = InstallerPalette.Scale(dpi, 5);
            int verticalOffset = InstallerPalette.Scale(dpi, 4);
            int inset = InstallerPalette.Scale(dpi, 11);
            int scaledRadius = InstallerPalette.Scale(dpi, radius);
            // The card is offset right and down and shrunk by 11, so the shadow, shifted a further
            // 2 right and 4 down, stays inside the control. At scale 1, a 400x300 panel draws the
            // card at (5,4,389,289) and the shadow out to x 396 and y 297.
            Rectangle rect = new Rectangle(
                shadowOffset,
                verticalOffset,
                Math.Max(1, Width - inset),
                Math.Max(1, Height - inset));

            // The shadow is painted first, so the card covers all of it except its lower-right
            // edge.
            if (shadow)
            {
                Rectangle shadowRect = rect;
                shadowRect.Offset(InstallerPalette.Scale(dpi, 2), InstallerPalette.Scale(dpi, 4));
                using (GraphicsPath shadowPath = InstallerPalette.RoundedRectangle(shadowRect, scaledRadius))
                using (SolidBrush shadowBrush = new SolidBrush(Color.FromArgb(18, 8, 16, 31)))
                {
                    g.FillPath(shadowBrush, shadowPath);
                }
            }

            // Filling before stroking keeps the border line from being covered by the fill.
            using (GraphicsPath path = InstallerPalette.RoundedRectangle(rect, scaledRadius))
            using (SolidBrush fill = new SolidBrush(fillColor))
            using (Pen border = new Pen(borderColor, 1f))
            {
                g.FillPath(fill, path);
                g.DrawPath(border, path);
            }
        }
    }

    /// <summary>
    /// A rounded field around the install-path TextBox. The TextBox loses its own border and is
    /// kept centred vertically inside, so the field lines up with the Browse button beside it.
    /// </summary>
    internal sealed class InstallerPathField : Panel
    {
        /// <summary>
        /// The wrapped TextBox becomes a child of this panel, so it is laid out, painted around and
        /// disposed with it.
        /// </summary>
        private readonly TextBox field;

        internal InstallerPathField(TextBox textBox)
        {
            field = textBox;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // Without its own border, the TextBox blends into the fill painted in OnPaint.
            field.BorderStyle = BorderStyle.None;
            field.BackColor = InstallerPalette.Surface;
            field.ForeColor = InstallerPalette.TextPrimary;
            // The border shows focus, so it is repainted whenever the TextBox gains or loses it.
            field.GotFocus += delegate { Invalidate(); };
            field.LostFocus += delegate { Invalidate(); };
            Controls.Add(field);
        }

        /// <summary>
        /// A font change resizes the TextBox, which lays the field out again, so the text stays
        /// centred whatever the language.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            int padding = InstallerPalette.Scale(14);
            field.Width = Math.Max(1, Width - padding * 2);
            // At scale 1, a 500x44 field holding a 26-pixel-high TextBox gives the TextBox width
            // 472 at (14, 9). When the TextBox is taller than the field, Math.Max pins it to the
            // top.
            field.Location = new Point(padding, Math.Max(0, (Height - field.Height) / 2));
        }

        /// <summary>
        /// A click on the padding around the text still puts the caret in the TextBox.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            field.Focus();
            base.OnMouseDown(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // With no parent, the clear colour is Surface, matching the TextBox fill.
            graphics.Clear(Parent == null ? InstallerPalette.Surface : Parent.BackColor);
            // The same bounds and corner as PremiumButton, so the field and the Browse button of
            // equal height share their top and bottom edges.
            int inset = InstallerPalette.Scale(graphics.DpiX, 1);
            int tail = InstallerPalette.Scale(graphics.DpiX, 3);
            Rectangle bounds = new Rectangle(inset, inset, Math.Max(1, Width - tail), Math.Max(1, Height - tail));
            // The fill uses the TextBox's own BackColor, so the rounded field and the text area
            // read as one surface.
            using (GraphicsPath path = InstallerPalette.RoundedRectangle(bounds, InstallerPalette.Scale(graphics.DpiX, 11)))
            using (SolidBrush fill = new SolidBrush(field.BackColor))
            using (Pen border = field.Focused ? new Pen(Color.FromArgb(116, 217, 195), 1.5F) : new Pen(InstallerPalette.ControlBorder, 1F))
            {
                graphics.FillPath(fill, path);
                graphics.DrawPath(border, path);
            }
        }
    }

    /// <summary>
    /// A check box drawn as a rounded box in the palette's colours: accent fill and a navy check
    /// when checked, as the selected language card's radio.
    /// </summary>
    internal sealed class InstallerOptionCheckBox : CheckBox
    {
        /// <summary>
        /// Set by mouse enter and leave, and used only to choose the unchecked border colour.
        /// </summary>
        private bool hovered;

        internal InstallerOptionCheckBox()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Cursor = Cursors.Hand;
        }

        protected override void OnMouseEnter(EventArgs e) { hovered = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { hovered = false; Invalidate(); base.OnMouseLeave(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.Clear(Parent == null ? InstallerPalette.Surface : Parent.BackColor);
            // The box is 22 square, inset 4 from the left so the focus ring around it still fits.
            int boxSize = InstallerPalette.Scale(graphics.DpiX, 22);
            // The box is centred vertically using integer halves: at scale 1, a 30-pixel-high
            // control puts its top at 15 - 11 = 4.
            Rectangle box = new Rectangle(InstallerPalette.Scale(graphics.DpiX, 4), Height / 2 - boxSize / 2, boxSize, boxSize);
            using (GraphicsPath path = InstallerPalette.RoundedRectangle(box, InstallerPalette.Scale(graphics.DpiX, 6)))
            using (SolidBrush fill = new SolidBrush(Checked ? InstallerPalette.Accent : InstallerPalette.Surface))
            using (Pen border = new Pen(Checked ? Color.FromArgb(74, 190, 163) : hovered ? InstallerPalette.ControlHoverBorder : InstallerPalette.ControlBorder, 1.2F))
            {
                graphics.FillPath(fill, path);
                graphics.DrawPath(border, path);
            }
            if (Checked)
            {
                // The tick sits 4 in from each side of the box, a 14-pixel square at scale 1.
                Rectangle check = Rectangle.Inflate(box, -InstallerPalette.Scale(graphics.DpiX, 4), -InstallerPalette.Scale(graphics.DpiX, 4));
                InstallerPalette.DrawCheck(graphics, check, InstallerPalette.Navy, 2F);
            }
            // The text starts 12 after the box. Math.Max keeps the width positive when the
            // control is narrow.
            int textLeft = box.Right + InstallerPalette.Scale(graphics.DpiX, 12);
            Rectangle textRect = new Rectangle(textLeft, 0, Math.Max(1, Width - textLeft), Height);
            TextRenderer.DrawText(graphics, Text, Font, textRect, ForeColor, TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
            // ShowFocusCues lets Windows hide the ring while keyboard cues are off.
            if (Focused && ShowFocusCues)
            {
                // The ring extends 3 beyond the box on each side; at scale 1 it spans x 1 to 29,
                // which the box's left inset of 4 leaves room for.
                Rectangle ring = Rectangle.Inflate(box, InstallerPalette.Scale(graphics.DpiX, 3), InstallerPalette.Scale(graphics.DpiX, 3));
                using (GraphicsPath ringPath = InstallerPalette.RoundedRectangle(ring, InstallerPalette.Scale(graphics.DpiX, 8)))
                using (Pen pen = new Pen(Color.FromArgb(150, InstallerPalette.Accent2), 1F))
                {
                    pen.DashStyle = DashStyle.Dot;
                    graphics.DrawPath(pen, ringPath);
                }
            }
        }
    }
}
