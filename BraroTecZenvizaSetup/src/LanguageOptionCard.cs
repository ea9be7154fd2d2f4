/*
 * Draws a selectable rounded card that shows one language label and a radio-style marker, for
 * choosing a language by mouse or keyboard. A click, or Space or Enter while the card has focus,
 * raises SelectionRequested. The card never changes its own Selected state: whoever handles the
 * event must set Selected, and its setter repaints the card. Mouse enter and leave toggle a hover
 * flag, which, like Selected, only changes the colors used in OnPaint.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BraroTec.Zenviza.Setup
{
    internal sealed class LanguageOptionCard : Control
    {
        private bool selected;
        private bool hovered;
        private readonly string code;
        private readonly string label;

        /// <summary>
        /// The event is raised with the card itself as sender, so one handler can serve several
        /// cards and read LanguageCode from the sender.
        /// </summary>
        internal event EventHandler SelectionRequested;

        internal LanguageOptionCard(string languageCode, string languageLabel)
        {
            code = languageCode;
            label = languageLabel;
            // UserPaint with double buffering lets OnPaint draw everything without flicker.
            // ResizeRedraw repaints on size changes, and Selectable lets the card take focus for
            // keyboard use.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            TabStop = true;
            Cursor = Cursors.Hand;
            Size = new Size(200, 88);
            Font = InstallerTypography.Create(languageCode, 18F, FontStyle.Bold);
        }

        internal string LanguageCode { get { return code; } }
        internal bool Selected { get { return selected; } set { selected = value; Invalidate(); } }

        protected override void OnMouseEnter(EventArgs e) { hovered = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { hovered = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnClick(EventArgs e)
        {
            if (SelectionRequested != null)
                SelectionRequested(this, EventArgs.Empty);
            // Focus is taken after the event is raised, so the focus ring and later key presses
            // apply to the card that was clicked.
            Focus();
            base.OnClick(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space || e.KeyCode == Keys.Return)
            {
                if (SelectionRequested != null)
                    SelectionRequested(this, EventArgs.Empty);
                // The key is marked handled so Space or Enter is not processed again after a
                // selection was requested.
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // Clearing with the parent's color lets the area outside the rounded corners and the
            // shadow margin blend into the background.
            graphics.Clear(Parent == null ? InstallerPalette.Surface : Parent.BackColor);
            int inset = InstallerPalette.Scale(graphics.DpiX, 2);
            int shadow = InstallerPalette.Scale(graphics.DpiX, 5);
            // The card starts at the scaled inset and stops short of the right and bottom edges by
            // the scaled shadow amount. Max(1, ...) keeps the rectangle valid when the control is
            // tiny.
            Rectangle cardRect = new Rectangle(inset, inset, Math.Max(1, Width - shadow), Math.Max(1, Height - shadow));
            using (GraphicsPath path = InstallerPalette.RoundedRectangle(cardRect, InstallerPalette.Scale(graphics.DpiX, 14)))
            {
                Color border = selected ? Color.FromArgb(116, 217, 195) : hovered ? InstallerPalette.ControlHoverBorder : InstallerPalette.ControlBorder;
                using (Brush fill = selected
                    ? (Brush)new LinearGradientBrush(cardRect, InstallerPalette.AccentSoft, InstallerPalette.Accent2Soft, LinearGradientMode.Horizontal)
                    : new SolidBrush(hovered ? InstallerPalette.ControlHoverSurface : InstallerPalette.ControlSurface))
                {
                    graphics.FillPath(fill, path);
                }
                using (Pen pen = new Pen(border, selected ? 1.5F : 1F)) graphics.DrawPath(pen, path);

                int radioSize = InstallerPalette.Scale(graphics.DpiX, 20);
                Rectangle radio = new Rectangle(Width - InstallerPalette.Scale(graphics.DpiX, 42), Height / 2 - radioSize / 2, radioSize, radioSize);
                // Text runs from scaled 20 to 30 units before the radio's left edge. At a scale of
                // one and a width of 200, the radio starts at 158 and the text spans 20 to 148.
                Rectangle textRect = new Rectangle(InstallerPalette.Scale(graphics.DpiX, 20), 0, Math.Max(1, radio.Left - InstallerPalette.Scale(graphics.DpiX, 30)), Height);
                TextRenderer.DrawText(graphics, label, Font, textRect, InstallerPalette.TextPrimary, TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);

                using (SolidBrush radioFill = new SolidBrush(selected ? InstallerPalette.Accent : Color.White))
                using (Pen radioBorder = new Pen(selected ? Color.FromArgb(74, 190, 163) : InstallerPalette.BorderStrong, 1.2F))
                {
                    graphics.FillEllipse(radioFill, radio);
                    graphics.DrawEllipse(radioBorder, radio);
                }
                // The check mark is drawn only for a selected card, inset 3 scaled units inside
                // the radio circle.
                if (selected)
                {
                    Rectangle check = new Rectangle(radio.X + InstallerPalette.Scale(graphics.DpiX, 3), radio.Y + InstallerPalette.Scale(graphics.DpiX, 3), InstallerPalette.Scale(graphics.DpiX, 12), InstallerPalette.Scale(graphics.DpiX, 12));
                    InstallerPalette.DrawCheck(graphics, check, InstallerPalette.Navy, 1.7F);
                }
                // The dotted ring appears only when the card has focus and Windows reports that
                // focus cues should be shown, typically after keyboard navigation.
                if (Focused && ShowFocusCues)
                {
                    Rectangle ring = Rectangle.Inflate(cardRect, -InstallerPalette.Scale(4), -InstallerPalette.Scale(4));
                    using (GraphicsPath ringPath = InstallerPalette.RoundedRectangle(ring, InstallerPalette.Scale(graphics.DpiX, 10)))
                    using (Pen pen = new Pen(Color.FromArgb(150, InstallerPalette.Accent2), 1F))
                    {
                        pen.DashStyle = DashStyle.Dot;
                        graphics.DrawPath(pen, ringPath);
                    }
                }
            }
        }
    }
}
