/*
 * Paints the installer's side rail: a gradient background with the logo, a scope badge, a column
 * of six numbered or checked step nodes with localized labels, and a footer with the product
 * version. Callers push state through SetState and SetOperationMode, which store the value and
 * invalidate, so OnPaint always redraws from the current step, language and mode. Step digits are
 * drawn as outline paths centered by their actual ink through CreateStepNumberPath, and
 * VerifyStepNumberAlignment runs that same path at three scales and throws on any off-center
 * digit. SuccessGlyph is a separate small control that paints a round check badge over its
 * parent's background color.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;

namespace BraroTec.Zenviza.Setup
{
    /// <summary>
    /// Side panel that owns its logo image and repaints entirely from three fields: step index,
    /// language code and operation mode.
    /// </summary>
    internal sealed class BrandRail : Panel
    {
        /// <summary>
        /// Turns on double-buffered user painting with redraw on resize, so the full rail is
        /// repainted without flicker whenever its size changes. Starts at step 0, English and
        /// fresh-install mode, and loads the logo that Dispose later releases.
        /// </summary>
        internal BrandRail(Icon icon)
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            currentStep = 0;
            language = "en";
            operationMode = InstallOperationMode.FreshInstall;
            logoImage = InstallerBrandArtwork.Load();
        }

        /// <summary>
        /// Clamps the step to 0..5 so it always indexes one of the six labels; for example step 9
        /// becomes 5 and -2 becomes 0. Because 5 is the last index, the final step can be active,
        /// but all six nodes are never shown as complete.
        /// </summary>
        internal void SetState(int step, string selectedLanguage)
        {
            currentStep = Math.Max(0, Math.Min(5, step));
            language = LocalizedText.NormalizeLanguage(selectedLanguage);
            // Falls back to English if normalization yields null or an empty string, so StepLabels
            // and the font helpers always receive a code.
            if (string.IsNullOrEmpty(language)) {
                language = "en";
            }
            // Invalidate only queues a repaint; the new state appears on the next OnPaint.
            Invalidate();
        }

        /// <summary>
        /// Switches the step labels to the wording of the given operation mode.
        /// </summary>
        internal void SetOperationMode(InstallOperationMode mode)
        {
            // The step index is left unchanged; only the label text in StepLabels depends on the
            // mode.
            operationMode = mode;
            Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            // The logo may be null if loading produced nothing, so it is only disposed when
            // present and when managed resources are being released.
            if (disposing && logoImage != null) {
                logoImage.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Always returns exactly six labels, and index i labels node i, so OnPaint's spacing and
        /// the step clamp in SetState both depend on this count. Languages are matched with exact
        /// string equality, so any code other than these five falls through to English. Within each
        /// language only the mode decides the wording: Reinstall, Update, the two blocked modes
        /// sharing one version-check label, and every other mode using the welcome wording.
        /// </summary>
        private string[] StepLabels()
        {
            if (language == "zh-TW") {
                var action = operationMode == InstallOperationMode.Reinstall ? "重新安裝"
                    : operationMode == InstallOperationMode.Update ? "更新"
                    : operationMode == InstallOperationMode.DowngradeBlocked
                        || operationMode == InstallOperationMode.UnknownVersionBlocked ? "檢查版本"
                    : "開始";
                // For Update and Reinstall the action word is reused; for the blocked modes and
                // fresh install a generic install word is used, and it is then prefixed to build
                // the prepare and in-progress labels.
                var compactAction = action == "更新" || action == "重新安裝" ? action : "安裝";
                return new[] { "選擇語言", action, "安裝選項", "準備" + compactAction, "正在" + compactAction, "完成" };
            }
            if (language == "ru") {
                var action = operationMode == InstallOperationMode.Reinstall ? "Переустановка"
                    : operationMode == InstallOperationMode.Update ? "Обновление"
                    : operationMode == InstallOperationMode.DowngradeBlocked
                        || operationMode == InstallOperationMode.UnknownVersionBlocked ? "Проверка версии" : "Начало";
                // Only the second label changes with the mode here; the prepare and progress
                // labels stay the same in every mode.
                return new[] { "Язык", action, "Параметры", "Подготовка", "Установка", "Готово" };
            }
            if (language == "vi") {
                if (operationMode == InstallOperationMode.Reinstall) {
                    return new[] { "Ngôn ngữ", "Cài lại", "Tùy chọn", "Sẵn sàng", "Đang cài lại", "Hoàn tất" };
                }
                if (operationMode == InstallOperationMode.Update) {
                    return new[] { "Ngôn ngữ", "Cập nhật", "Tùy chọn", "Sẵn sàng", "Đang cập nhật", "Hoàn tất" };
                }
                if (operationMode == InstallOperationMode.DowngradeBlocked
                    || operationMode == InstallOperationMode.UnknownVersionBlocked) {
                    return new[] { "Ngôn ngữ", "Kiểm tra", "Tùy chọn", "Sẵn sàng", "Đang cài", "Hoàn tất" };
                }
                return new[] { "Ngôn ngữ", "Bắt đầu", "Tùy chọn", "Sẵn sàng", "Đang cài", "Hoàn tất" };
            }
            if (language == "ko") {
                if (operationMode == InstallOperationMode.Reinstall) {
                    return new[] { "언어 선택", "재설치", "설치 옵션", "재설치 준비", "재설치 중", "완료" };
                }
                if (operationMode == InstallOperationMode.Update) {
                    return new[] { "언어 선택", "업데이트", "설치 옵션", "업데이트 준비", "업데이트 중", "완료" };
                }
                if (operationMode == InstallOperationMode.DowngradeBlocked
                    || operationMode == InstallOperationMode.UnknownVersionBlocked) {
                    return new[] { "언어 선택", "버전 확인", "설치 옵션", "설치 준비", "설치 중", "완료" };
                }
                return new[] { "언어 선택", "시작", "설치 옵션", "설치 준비", "설치 중", "완료" };
            }
            if (language == "ja") {
                if (operationMode == InstallOperationMode.Reinstall) {
                    return new[] { "言語選択", "再インストール", "オプション", "再インストール準備", "再インストール中", "完了" };
                }
                if (operationMode == InstallOperationMode.Update) {
                    return new[] { "言語選択", "アップデート", "オプション", "アップデート準備", "アップデート中", "完了" };
                }
                if (operationMode == InstallOperationMode.DowngradeBlocked
                    || operationMode == InstallOperationMode.UnknownVersionBlocked) {
                    return new[] { "言語選択", "バージョン確認", "オプション", "準備", "処理中", "完了" };
                }
                return new[] { "言語選択", "開始", "オプション", "インストール準備", "インストール中", "完了" };
            }
            // English is the fallback for every language code not matched above.
            if (operationMode == InstallOperationMode.Reinstall) {
                return new[] { "Language", "Reinstall", "Options", "Ready", "Reinstalling", "Complete" };
            }
            if (operationMode == InstallOperationMode.Update) {
                return new[] { "Language", "Update", "Options", "Ready", "Updating", "Complete" };
            }
            if (operationMode == InstallOperationMode.DowngradeBlocked
                || operationMode == InstallOperationMode.UnknownVersionBlocked) {
                return new[] { "Language", "Version check", "Options", "Ready", "Installing", "Complete" };
            }
            return new[] { "Language", "Welcome", "Options", "Ready", "Installing", "Complete" };
        }

        /// <summary>
        /// Reads the badge text from the localized table for the current language on each paint, so
        /// a language change through SetState updates it.
        /// </summary>
        private string ScopeBadgeText()
        {
            return LocalizedText.ForLanguage(language).ScopeBadge;
        }

        /// <summary>
        /// Builds the outline of a single digit from 1 to 6 and moves it so the center of its ink
        /// matches the center of the node. Example: for a node at (8,8,26,26), whose center is
        /// (21,21), a glyph whose bounds span x 2..10 and y 3..17 has its center at (6,10) and is
        /// translated by (15,11). The caller owns the returned path and must dispose it.
        /// </summary>
        internal static GraphicsPath CreateStepNumberPath(RectangleF node, Font numberFont, int number)
        {
            if (number < 1 || number > 6) {
                throw new ArgumentOutOfRangeException("number");
            }
            var path = new GraphicsPath();
            try {
                // Clones the shared typographic format so the flags below do not change the global
                // instance; NoWrap and NoClip let the string lay out freely from the origin point.
                using (var format = (StringFormat)StringFormat.GenericTypographic.Clone()) {
                    format.FormatFlags |= StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
                    // The number is formatted with the invariant culture so it is rendered as
                    // plain ASCII digits whatever the current culture is.
                    path.AddString(
                        Convert.ToString(number, CultureInfo.InvariantCulture),
                        numberFont.FontFamily,
                        (int)numberFont.Style,
                        numberFont.Size,
                        PointF.Empty,
                        format);
                }
                var source = path.GetBounds();
                // A zero-sized outline, for example when the font has no glyph for the digit,
                // would have no meaningful center, so it is reported as an error instead of being
                // drawn at the wrong place.
                if (source.Width <= 0F || source.Height <= 0F) {
                    throw new InvalidOperationException("STEP_NUMBER_EMPTY_GLYPH");
                }
                using (var fit = new Matrix()) {
                    // Use actual glyph ink, not font advance metrics. Digits such as 1 and 4
                    // have different side bearings, so equal font bounds still create an
                    // optically off-center badge.
                    fit.Translate(
                        (node.X + node.Width / 2F) - (source.X + source.Width / 2F),
                        (node.Y + node.Height / 2F) - (source.Y + source.Height / 2F));
                    path.Transform(fit);
                }
                return path;
            } catch {
                path.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Creates the font, path and brush for each node and disposes them here. The graphics
        /// state is saved and restored so the smoothing change does not leak into the caller's
        /// drawing.
        /// </summary>
        private static void DrawStepNumber(Graphics graphics, Rectangle node, int number, Color color)
        {
            using (var numberFont = InstallerTypography.CreateLatin(13F, FontStyle.Bold))
            using (var numberPath = CreateStepNumberPath(node, numberFont, number))
            using (var brush = new SolidBrush(color)) {
                var state = graphics.Save();
                try {
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    graphics.FillPath(brush, numberPath);
                } finally {
                    graphics.Restore(state);
                }
            }
        }

        /// <summary>
        /// Checks at several scales that every step number is centered in its node, both by outline
        /// bounds and by the rendered pixel mask, and returns the number of checked glyphs.
        /// </summary>
        internal static int VerifyStepNumberAlignment()
        {
            // Counts checked glyphs: three scales times six digits gives 18 when all checks pass,
            // because any failure throws instead of returning.
            int total = 0;
            using (var numberFont = InstallerTypography.CreateLatin(13F, FontStyle.Bold)) {
                foreach (var scale in new[] { 1.00F, 1.18F, 1.42F }) {
                    using (var scaledFont = new Font(
                        numberFont.FontFamily,
                        13F * scale,
                        numberFont.Style,
                        GraphicsUnit.Pixel)) {
                        // Node sizes round to 26, 31 and 37 pixels for the three scales, while the
                        // font grows in pixel units by the same factor.
                        float size = (float)Math.Round(26D * scale);
                        var node = new RectangleF(8F, 8F, size, size);
                        for (var i = 1; i <= 6; i += 1) {
                            using (var path = CreateStepNumberPath(node, scaledFont, i)) {
                                var source = path.GetBounds();
                                // Outline check: the ink center must be within 0.01 of the node
                                // center on both axes, and the ink must lie strictly inside the
                                // node on every side.
                                if (Math.Abs((source.X + source.Width / 2F) -
                                    (node.X + node.Width / 2F)) > 0.01F ||
                                    Math.Abs((source.Y + source.Height / 2F) -
                                    (node.Y + node.Height / 2F)) > 0.01F ||
                                    source.Left <= node.Left || source.Top <= node.Top ||
                                    source.Right >= node.Right || source.Bottom >= node.Bottom) {
                                    throw new InvalidOperationException("STEP_NUMBER_OUTLINE_ALIGNMENT");
                                }
                                // An 80-pixel canvas holds every case, since the largest node ends
                                // at 8 + 37 = 45.
                                using (var bitmap = new Bitmap(80, 80))
                                using (var graphics = Graphics.FromImage(bitmap))
                                using (var brush = new SolidBrush(Color.White)) {
                                    graphics.Clear(Color.Transparent);
                                    graphics.SmoothingMode = SmoothingMode.AntiAlias;
                                    graphics.FillPath(brush, path);
                                    // These start values make the first inked pixel set all four
                                    // bounds; if nothing is drawn, right stays below left and the
                                    // check below fails.
                                    var left = 80;
                                    var top = 80;
                                    var right = -1;
                                    var bottom = -1;
                                    for (var y = 0; y < bitmap.Height; y += 1) {
                                        for (var x = 0; x < bitmap.Width; x += 1) {
                                            // Any pixel with alpha above zero counts, including
                                            // antialiased edge pixels, so this box is the full
                                            // visible footprint of the glyph.
                                            if (bitmap.GetPixel(x, y).A <= 0) { continue; }
                                            left = Math.Min(left, x);
                                            top = Math.Min(top, y);
                                            right = Math.Max(right, x);
                                            bottom = Math.Max(bottom, y);
                                        }
                                    }
                                    // Pixel indices are inclusive, so right + 1 and bottom + 1 are
                                    // the exclusive edges and (left + right + 1) / 2 is the visual
                                    // center. Example: ink spanning columns 14 to 27 has center
                                    // 21.0, matching a node at 8 with width 26. The tolerance is
                                    // one pixel because rasterizing snaps edges to whole pixels.
                                    if (right < left || bottom < top || left <= node.Left ||
                                        top <= node.Top || right + 1 >= node.Right ||
                                        bottom + 1 >= node.Bottom ||
                                        Math.Abs((left + right + 1) / 2F - (node.X + node.Width / 2F)) > 1F ||
                                        Math.Abs((top + bottom + 1) / 2F - (node.Y + node.Height / 2F)) > 1F) {
                                        throw new InvalidOperationException("STEP_NUMBER_PIXEL_ALIGNMENT");
                                    }
                                }
                                total += 1;
                            }
                        }
                    }
                }
            }
            return total;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var graphics = e.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;

            // The DPI is passed to ScaleRect for the decorative shapes and the logo box.
            var dpi = graphics.DpiX;
            var rect = ClientRectangle;
            using (var background = new LinearGradientBrush(
                rect,
                InstallerPalette.Navy,
                InstallerPalette.NavyRaised,
                LinearGradientMode.Vertical)) {
                graphics.FillRectangle(background, rect);
            }

            // Two faint accent circles, one partly off the top-left corner, give soft lighting
            // behind the content.
            using (var tealGlow = new SolidBrush(Color.FromArgb(28, InstallerPalette.Accent)))
            using (var blueGlow = new SolidBrush(Color.FromArgb(22, InstallerPalette.Accent2))) {
                graphics.FillEllipse(tealGlow, InstallerPalette.ScaleRect(dpi, -92, -72, 270, 270));
                graphics.FillEllipse(blueGlow, InstallerPalette.ScaleRect(dpi, 128, 430, 250, 250));
            }
            using (var topLine = new Pen(Color.FromArgb(120, InstallerPalette.Accent), 1)) {
                graphics.DrawLine(topLine, 0, 0, Width, 0);
            }

            InstallerBrandArtwork.Draw(
                graphics,
                logoImage,
                InstallerPalette.ScaleRect(dpi, 30, 26, 240, 66));

            // The badge spans the width minus a 30-unit margin on each side; Math.Max keeps the
            // width at least 1 when the control is narrower than the margins.
            var scopeRect = new Rectangle(
                InstallerPalette.Scale(30),
                InstallerPalette.Scale(108),
                Math.Max(1, Width - InstallerPalette.Scale(60)),
                InstallerPalette.Scale(36));
            using (var scopePath = InstallerPalette.RoundedRectangle(scopeRect, InstallerPalette.Scale(18)))
            using (var scopeFill = new SolidBrush(Color.FromArgb(22, 255, 255, 255)))
            using (var scopeBorder = new Pen(Color.FromArgb(42, 255, 255, 255), 1F))
            using (var scopeFont = InstallerTypography.Create(language, 13F, FontStyle.Bold)) {
                graphics.FillPath(scopeFill, scopePath);
                graphics.DrawPath(scopeBorder, scopePath);
                TextRenderer.DrawText(
                    graphics,
                    ScopeBadgeText(),
                    scopeFont,
                    scopeRect,
                    Color.FromArgb(206, 219, 238),
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix |
                    TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
            }

            var labels = StepLabels();
            // The footer stays 104 units above the bottom edge but never starts above 540, so on
            // short controls it can extend past the visible area.
            var footerTop = Math.Max(InstallerPalette.Scale(540), Height - InstallerPalette.Scale(104));
            var firstNode = InstallerPalette.Scale(176);
            // The last node is kept at least 240 units below the first, so the steps keep a
            // minimum spread even when the footer is high.
            var lastNode = Math.Max(firstNode + InstallerPalette.Scale(240), footerTop - InstallerPalette.Scale(64));
            // Divides the available height into five gaps between six nodes and clamps each gap to
            // 46..58 scaled units. With unscaled values and a height of 700: footerTop is 596,
            // lastNode is 532, (532 - 176) / 5 = 71, which is clamped to 58.
            var pitch = Math.Max(InstallerPalette.Scale(46), Math.Min(InstallerPalette.Scale(58), (lastNode - firstNode) / (labels.Length - 1)));
            var nodeCenterX = InstallerPalette.Scale(45);
            var circleSize = InstallerPalette.Scale(26);
            // The connecting rail runs from the first to the last node center and is drawn first
            // so the filled circles cover it.
            using (var rail = new Pen(Color.FromArgb(55, 165, 185, 213), 1.5F)) {
                graphics.DrawLine(
                    rail,
                    nodeCenterX,
                    firstNode + circleSize / 2,
                    nodeCenterX,
                    firstNode + pitch * (labels.Length - 1) + circleSize / 2);
            }

            for (var i = 0; i < labels.Length; i += 1) {
                var nodeY = firstNode + pitch * i;
                // Nodes before the current step show a check, the current node is highlighted and
                // shows its number in navy, and later nodes show a muted number.
                var active = i == currentStep;
                var complete = i < currentStep;
                var node = new Rectangle(nodeCenterX - circleSize / 2, nodeY, circleSize, circleSize);
                var circleColor = active ? InstallerPalette.Accent : complete ? Color.FromArgb(49, 103, 110) : InstallerPalette.NavyRaised;
                var borderColor = active ? Color.FromArgb(145, 247, 221) : complete ? Color.FromArgb(91, 208, 180) : Color.FromArgb(79, 103, 137);
                using (var nodeFill = new SolidBrush(circleColor))
                using (var nodeBorder = new Pen(borderColor, active ? 1.7F : 1.2F)) {
                    graphics.FillEllipse(nodeFill, node);
                    graphics.DrawEllipse(nodeBorder, node);
                }
                if (complete) {
                    InstallerPalette.DrawCheck(
                        graphics,
                        new Rectangle(node.X + InstallerPalette.Scale(5), node.Y + InstallerPalette.Scale(5), node.Width - InstallerPalette.Scale(10), node.Height - InstallerPalette.Scale(10)),
                        Color.FromArgb(224, 255, 248),
                        1.8F);
                } else {
                    // Labels are indexed from 0 but CreateStepNumberPath only accepts 1..6, so the
                    // displayed number is i + 1.
                    DrawStepNumber(graphics, node, i + 1, active ? InstallerPalette.Navy : Color.FromArgb(185, 201, 223));
                }
                // The text box starts 3 units above the node and is 32 tall, so its center at
                // nodeY + 13 lines up with the center of the 26-unit circle.
                var textRect = new Rectangle(InstallerPalette.Scale(76), nodeY - InstallerPalette.Scale(3), Math.Max(1, Width - InstallerPalette.Scale(94)), InstallerPalette.Scale(32));
                // The active label uses a larger bold font; a new font is created and disposed for
                // each label.
                using (var stepFont = InstallerTypography.Create(language, active ? 16F : 15F, active ? FontStyle.Bold : FontStyle.Regular)) {
                    TextRenderer.DrawText(graphics, labels[i], stepFont, textRect, active ? Color.White : complete ? Color.FromArgb(190, 225, 216) : Color.FromArgb(157, 177, 205), TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
                }
            }

            // A one-unit-high filled rectangle acts as the divider line at the top of the footer.
            var footerLine = new Rectangle(InstallerPalette.Scale(30), footerTop, Math.Max(1, Width - InstallerPalette.Scale(60)), InstallerPalette.Scale(1));
            using (var footerDivider = new SolidBrush(Color.FromArgb(38, 255, 255, 255))) {
                graphics.FillRectangle(footerDivider, footerLine);
            }
            using (var footerTitleFont = InstallerTypography.CreateLatin(14F, FontStyle.Bold))
            using (var footerVersionFont = InstallerTypography.Create(language, 13F, FontStyle.Regular)) {
                TextRenderer.DrawText(
                    graphics,
                    "BraroTec",
                    footerTitleFont,
                    new Rectangle(InstallerPalette.Scale(30), footerTop + InstallerPalette.Scale(16), Math.Max(1, Width - InstallerPalette.Scale(60)), InstallerPalette.Scale(22)),
                    Color.FromArgb(152, 176, 210),
                    TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
                // The version text is read from Program on every paint.
                TextRenderer.DrawText(
                    graphics,
                    "Zenviza  ·  " + Program.PublicVersionLabel,
                    footerVersionFont,
                    new Rectangle(InstallerPalette.Scale(30), footerTop + InstallerPalette.Scale(42), Math.Max(1, Width - InstallerPalette.Scale(60)), InstallerPalette.Scale(22)),
                    Color.FromArgb(152, 176, 210),
                    TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
            }
        }
        private readonly Image logoImage;
        private int currentStep;
        private string language;
        private InstallOperationMode operationMode;
    }

    /// <summary>
    /// Fixed-size round badge, 82 scaled units square, with a check mark drawn inside it.
    /// </summary>
    internal sealed class SuccessGlyph : Control
    {
        internal SuccessGlyph()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Size = new Size(InstallerPalette.Scale(82), InstallerPalette.Scale(82));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var graphics = e.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // Match the parent card background.
            graphics.Clear(Parent == null ? InstallerPalette.Surface : Parent.BackColor);
            // The circle is inset 4 units on the left and top and 5 on the right and bottom (the
            // size minus 9), leaving room for the 1.5-unit outline. At 82 units it spans 4 to 77.
            var outer = new Rectangle(InstallerPalette.Scale(4), InstallerPalette.Scale(4), Width - InstallerPalette.Scale(9), Height - InstallerPalette.Scale(9));
            using (var glow = new LinearGradientBrush(outer, InstallerPalette.AccentSoft, InstallerPalette.Accent2Soft, LinearGradientMode.ForwardDiagonal))
            using (var line = new Pen(Color.FromArgb(109, 213, 190), 1.5F)) {
                graphics.FillEllipse(glow, outer);
                graphics.DrawEllipse(line, outer);
            }
            // The check is inset 20 units on every side, so it sits well inside the circle at any
            // size.
            InstallerPalette.DrawCheck(graphics, new Rectangle(InstallerPalette.Scale(20), InstallerPalette.Scale(20), Width - InstallerPalette.Scale(40), Height - InstallerPalette.Scale(40)), Color.FromArgb(25, 143, 117), 4.5F);
        }
    }
}
