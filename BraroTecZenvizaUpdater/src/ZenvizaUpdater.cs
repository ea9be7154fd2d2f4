/*
 * Works out which language the updater window should use, supplies that language's text, and
 * provides the sizing, colors, fonts and button drawing the window is built from.
 * ResolveUpdateLanguage tries four sources in turn: an explicit argument, then the ui_language
 * entry of a per-user JSON preference file, then an InstallerLanguage registry value, then the OS
 * UI culture. The first one that normalizes to a supported code wins, and Text maps that code to a
 * string set. UpdatePalette computes one readability scale the first time the class is touched,
 * and all its Scale helpers and UpdateTypography font sizes multiply by that stored value.
 * UpdatePremiumButton paints itself entirely from those palette and typography helpers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BraroTec.Zenviza.Updater
{
    /// <summary>
    /// Language detection, localized strings and point-sized font choice for the updater; every
    /// method returns a value and keeps no state between calls.
    /// </summary>
    static class LanguageUtil
    {
        /// <summary>
        /// File name joined under LocalApplicationData\BraroTec\Zenviza by
        /// CurrentGuiPreferencePath.
        /// </summary>
        const string GuiPreferenceFileName = "gui_preferences.json";
        const string GuiLanguageKey = "ui_language";

        /// <summary>
        /// Maps a language tag or native language name to one of six codes (zh-TW, ru, vi, ko, ja,
        /// en), or "" when nothing matches. Input is trimmed, lowercased and has underscores turned
        /// into hyphens before matching, so "ZH_tw " becomes "zh-tw" and returns "zh-TW". Null is
        /// treated as "". Tags such as "zh-cn", "zh" or "de" return "", which lets callers move on
        /// to the next source.
        /// </summary>
        internal static string NormalizeOrEmpty(string value)
        {
            var raw = (value ?? "").Trim().ToLowerInvariant().Replace('_', '-');
            if (raw == "zh-tw" || raw == "zh-hant-tw" || raw == "繁體中文") return "zh-TW";
            if (raw == "ru" || raw == "ru-ru" || raw == "russian" || raw == "русский") return "ru";
            if (raw == "vi" || raw == "vi-vn" || raw == "vn" || raw == "vietnamese" || raw == "tiếng việt") return "vi";
            if (raw == "ko" || raw == "ko-kr" || raw == "kr" || raw == "korean" || raw == "한국어") return "ko";
            if (raw == "ja" || raw == "ja-jp" || raw == "jp" || raw == "japanese" || raw == "日本語" || raw == "일본어") return "ja";
            if (raw == "en" || raw == "en-us" || raw == "en-gb" || raw == "english" || raw == "영어") return "en";
            return "";
        }

        /// <summary>
        /// Same mapping as NormalizeOrEmpty, but unrecognized or empty input becomes "en", so the
        /// result is never "".
        /// </summary>
        internal static string Normalize(string value)
        {
            var normalized = NormalizeOrEmpty(value);
            return string.IsNullOrEmpty(normalized) ? "en" : normalized;
        }

        /// <summary>
        /// Returns "" when the LocalApplicationData folder cannot be resolved;
        /// GetCurrentGuiLanguage treats that the same as a missing file.
        /// </summary>
        internal static string CurrentGuiPreferencePath()
        {
            string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (string.IsNullOrWhiteSpace(root)) return "";
            return Path.Combine(root, "BraroTec", "Zenviza", GuiPreferenceFileName);
        }

        /// <summary>
        /// Reads the preference file as a JSON object and normalizes its ui_language entry. A
        /// missing file, unreadable text, invalid JSON, a root that is not an object, or a missing
        /// key all return "". A non-string value is turned into invariant text first, so a number
        /// normalizes to "".
        /// </summary>
        static string GetCurrentGuiLanguage()
        {
            try
            {
                string path = CurrentGuiPreferencePath();
                if (string.IsNullOrEmpty(path) || !File.Exists(path)) return "";
                var values = new JavaScriptSerializer().DeserializeObject(File.ReadAllText(path, Encoding.UTF8)) as Dictionary<string, object>;
                if (values == null) return "";
                object raw;
                return values.TryGetValue(GuiLanguageKey, out raw)
                    ? NormalizeOrEmpty(Convert.ToString(raw, System.Globalization.CultureInfo.InvariantCulture))
                    : "";
            }
            catch { return ""; }
        }

        /// <summary>
        /// Reads InstallerLanguage from the HKLM key named by Program.UninstallRegistryPath, opened
        /// read-only. A missing key, a missing value or any exception (for example, denied access)
        /// returns "".
        /// </summary>
        static string GetInstallerLanguage()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Program.UninstallRegistryPath, false))
                    if (key != null)
                    {
                        string value = NormalizeOrEmpty(Convert.ToString(key.GetValue("InstallerLanguage"),
                            System.Globalization.CultureInfo.InvariantCulture));
                        if (!string.IsNullOrEmpty(value)) return value;
                    }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Fallback that never returns "". zh-TW is matched through NormalizeOrEmpty, so "zh-TW"
        /// and "zh-Hant-TW" both qualify. The other languages match by prefix, so "ja-JP" gives ja
        /// and "ru-UA" gives ru. Any other culture, including zh-CN, gives en.
        /// </summary>
        static string GetOperatingSystemLanguage()
        {
            if (NormalizeOrEmpty(System.Globalization.CultureInfo.CurrentUICulture.Name) == "zh-TW") return "zh-TW";
            if (System.Globalization.CultureInfo.CurrentUICulture.Name.StartsWith("ko", StringComparison.OrdinalIgnoreCase)) return "ko";
            if (System.Globalization.CultureInfo.CurrentUICulture.Name.StartsWith("ja", StringComparison.OrdinalIgnoreCase)) return "ja";
            if (System.Globalization.CultureInfo.CurrentUICulture.Name.StartsWith("ru", StringComparison.OrdinalIgnoreCase)) return "ru";
            if (System.Globalization.CultureInfo.CurrentUICulture.Name.StartsWith("vi", StringComparison.OrdinalIgnoreCase)) return "vi";
            return "en";
        }

        /// <summary>
        /// Priority order: explicit argument, then GUI preference file, then installer registry
        /// value, then OS culture. A source is used only if it normalizes to a supported code, so
        /// an explicit "de" is skipped and the next source decides. The result is therefore always
        /// one of the six codes.
        /// </summary>
        internal static string ResolveUpdateLanguage(string explicitLanguage)
        {
            string value = NormalizeOrEmpty(explicitLanguage);
            if (!string.IsNullOrEmpty(value)) return value;
            value = GetCurrentGuiLanguage();
            if (!string.IsNullOrEmpty(value)) return value;
            value = GetInstallerLanguage();
            return string.IsNullOrEmpty(value) ? GetOperatingSystemLanguage() : value;
        }

        /// <summary>
        /// Runs the same chain with no explicit language, so the preference file is consulted
        /// first.
        /// </summary>
        internal static string GetInstalledLanguage()
        {
            return ResolveUpdateLanguage("");
        }

        /// <summary>
        /// Returns a new string set for the normalized language; unknown input falls through to the
        /// English block at the end. Each block fills the same properties, and StepLabels always
        /// has three entries. Keep the blocks parallel when adding a field or step so every
        /// language supplies it.
        /// </summary>
        internal static LocalizedUpdateText Text(string language)
        {
            string effective = Normalize(language);
            if (effective == "ko")
                return new LocalizedUpdateText
                {
                    WindowTitle = "BraroTec for Zenviza 업데이트",
                    Eyebrow = "안전한 프로그램 업데이트",
                    Heading = "새 버전을 사용할 수 있습니다",
                    Body = "업데이트를 설치하면 BraroTec가 자동으로 다시 실행됩니다.\n로그인 정보와 사용자 데이터는 유지됩니다.",
                    PatchUpdate = "개선 업데이트",
                    CurrentVersion = "현재 버전",
                    NewVersion = "새 버전",
                    Update = "업데이트 및 재실행",
                    Later = "나중에",
                    Exit = "프로그램 종료",
                    Downloading = "업데이트를 다운로드하고 있습니다.",
                    Verifying = "다운로드한 파일을 검증하고 있습니다.",
                    Preparing = "Windows 설치를 준비하고 있습니다.",
                    Cancel = "취소",
                    DownloadFailed = "업데이트를 다운로드하거나 검증하지 못했습니다.",
                    UacCancelled = "Windows 관리자 승인이 취소되어 업데이트를 진행하지 않았습니다.",
                    InstallFailed = "업데이트 설치를 완료하지 못했습니다. 기존 버전을 다시 실행합니다.",
                    ScopeBadge = "Windows 64비트  ·  업데이트",
                    RailPurpose = "Zenviza · 업데이트",
                    StepLabels = new[] { "업데이트 안내", "다운로드", "설치 및 재실행" },
                    DownloadBody = "설치 파일을 안전하게 내려받은 뒤 서명과 파일 무결성을 확인합니다.",
                    PreviewNote = "자동 업데이트 화면과 서명 검증을 확인하기 위한 미리보기입니다. 설치는 실행되지 않습니다."
                };
            else if (effective == "zh-TW")
                return new LocalizedUpdateText
                {
                    WindowTitle = "更新 BraroTec for Zenviza",
                    Eyebrow = "安全更新程式",
                    Heading = "有新版本可用",
                    Body = "安裝更新後，BraroTec 會自動重新啟動。\n登入資訊及使用者資料都會保留。",
                    PatchUpdate = "功能改善",
                    CurrentVersion = "目前版本",
                    NewVersion = "新版本",
                    Update = "更新並重新啟動",
                    Later = "稍後再說",
                    Exit = "結束程式",
                    Downloading = "正在下載更新。",
                    Verifying = "正在驗證下載的檔案。",
                    Preparing = "正在準備在 Windows 上安裝。",
                    Cancel = "取消",
                    DownloadFailed = "無法下載或驗證更新。",
                    UacCancelled = "已取消 Windows 系統管理員授權，因此未執行更新。",
                    InstallFailed = "無法完成更新。將重新啟動原有版本。",
                    ScopeBadge = "Windows 64 位元  ·  更新",
                    RailPurpose = "Zenviza · 更新",
                    StepLabels = new[] { "更新說明", "下載", "安裝並重新啟動" },
                    DownloadBody = "安全下載安裝檔後，會驗證數位簽章及檔案完整性。",
                    PreviewNote = "此預覽用於檢查自動更新畫面和簽章驗證，不會執行安裝。"
                };
            else if (effective == "ja")
                return new LocalizedUpdateText
                {
                    WindowTitle = "BraroTec for Zenviza アップデート",
                    Eyebrow = "安全なプログラムアップデート",
                    Heading = "新しいバージョンを利用できます",
                    Body = "アップデート後、BraroTec は自動的に再起動します。\nログイン情報とユーザーデータは保持されます。",
                    PatchUpdate = "改善アップデート",
                    CurrentVersion = "現在のバージョン",
                    NewVersion = "新しいバージョン",
                    Update = "アップデートして再起動",
                    Later = "後で",
                    Exit = "プログラムを終了",
                    Downloading = "アップデートをダウンロードしています。",
                    Verifying = "ダウンロードしたファイルを検証しています。",
                    Preparing = "Windows セットアップを準備しています。",
                    Cancel = "キャンセル",
                    DownloadFailed = "アップデートをダウンロードまたは検証できませんでした。",
                    UacCancelled = "Windows 管理者の承認がキャンセルされたため、アップデートを中止しました。",
                    InstallFailed = "アップデートを完了できませんでした。現在のバージョンを再起動します。",
                    ScopeBadge = "Windows 64ビット  ·  更新",
                    RailPurpose = "Zenviza · アップデート",
                    StepLabels = new[] { "アップデート案内", "ダウンロード", "インストールと再起動" },
                    DownloadBody = "セットアップファイルを安全にダウンロードし、署名とファイルの整合性を確認します。",
                    PreviewNote = "自動アップデート画面と署名検証のプレビューです。インストールは実行されません。"
                };
            else if (effective == "vi")
                return new LocalizedUpdateText
                {
                    WindowTitle = "Cập nhật BraroTec for Zenviza",
                    Eyebrow = "CẬP NHẬT CHƯƠNG TRÌNH",
                    Heading = "Đã có phiên bản mới",
                    Body = "BraroTec sẽ tự mở lại sau khi cập nhật.\nThông tin đăng nhập và dữ liệu người dùng được giữ nguyên.",
                    PatchUpdate = "Bản cập nhật cải tiến",
                    CurrentVersion = "Phiên bản hiện tại",
                    NewVersion = "Phiên bản mới",
                    Update = "Cập nhật và mở lại",
                    Later = "Để sau",
                    Exit = "Thoát chương trình",
                    Downloading = "Đang tải bản cập nhật.",
                    Verifying = "Đang xác minh tệp đã tải.",
                    Preparing = "Đang chuẩn bị trình cài đặt Windows.",
                    Cancel = "Hủy",
                    DownloadFailed = "Không thể tải hoặc xác minh bản cập nhật.",
                    UacCancelled = "Đã hủy yêu cầu quyền quản trị Windows. Bản cập nhật chưa được cài đặt.",
                    InstallFailed = "Không thể hoàn tất cập nhật. Phiên bản hiện tại sẽ được mở lại.",
                    ScopeBadge = "WINDOWS 64-BIT · CẬP NHẬT",
                    RailPurpose = "Zenviza · Cập nhật",
                    StepLabels = new[] { "Phiên bản mới", "Tải xuống", "Cài và mở lại" },
                    DownloadBody = "Tải gói cài đặt qua kết nối bảo mật, sau đó xác minh chữ ký và tính toàn vẹn của tệp.",
                    PreviewNote = "Đây là bản xem trước giao diện cập nhật và kiểm tra chữ ký. Không thực hiện cài đặt."
                };
            else if (effective == "ru")
                return new LocalizedUpdateText
                {
                    WindowTitle = "Обновление BraroTec for Zenviza",
                    Eyebrow = "Безопасное обновление программы",
                    Heading = "Доступна новая версия",
                    Body = "После обновления BraroTec запустится снова.\nСеанс входа и пользовательские данные сохранятся.",
                    PatchUpdate = "Исправления",
                    CurrentVersion = "Текущая версия",
                    NewVersion = "Новая версия",
                    Update = "Обновить",
                    Later = "Позже",
                    Exit = "Выйти",
                    Downloading = "Загрузка обновления.",
                    Verifying = "Проверка загруженного файла.",
                    Preparing = "Подготовка к установке в Windows.",
                    Cancel = "Отмена",
                    DownloadFailed = "Не удалось загрузить или проверить обновление.",
                    UacCancelled = "Установка обновления отменена на этапе запроса прав администратора Windows.",
                    InstallFailed = "Не удалось завершить обновление. BraroTec запустит текущую версию.",
                    ScopeBadge = "Windows x64 · Обновление",
                    RailPurpose = "Zenviza · Обновление",
                    StepLabels = new[] { "Обновление", "Загрузка", "Установка и запуск" },
                    DownloadBody = "После загрузки мастер проверит подпись и целостность установочного файла.",
                    PreviewNote = "Предпросмотр окна обновления и проверки подписи. Установка ещё не началась."
                };
            // Reached for "en" and for every input that Normalize turns into "en".
            return new LocalizedUpdateText
            {
                WindowTitle = "BraroTec for Zenviza Update",
                Eyebrow = "Secure program update",
                Heading = "A new version is available",
                Body = "BraroTec will restart automatically after the update.\nYour sign-in information and user data are preserved.",
                PatchUpdate = "Patch update",
                CurrentVersion = "Current version",
                NewVersion = "New version",
                Update = "Update and restart",
                Later = "Later",
                Exit = "Exit program",
                Downloading = "Downloading the update.",
                Verifying = "Verifying the downloaded file.",
                Preparing = "Preparing Windows Setup.",
                Cancel = "Cancel",
                DownloadFailed = "The update could not be downloaded or verified.",
                UacCancelled = "Windows administrator approval was cancelled, so the update was not installed.",
                InstallFailed = "The update could not be completed. The current version will restart.",
                ScopeBadge = "Windows 64-bit  ·  Update",
                RailPurpose = "Zenviza · Update",
                StepLabels = new[] { "Update available", "Download", "Install and restart" },
                DownloadBody = "The setup file is downloaded securely, then its signature and integrity are verified.",
                PreviewNote = "This is a preview of the automatic-update screen and signature verification. No installation is started."
            };
        }

        /// <summary>
        /// Builds a point-sized font that, unlike UpdateTypography, is not multiplied by the
        /// readability scale. Korean gets Malgun Gothic, Japanese gets Yu Gothic UI, and all others
        /// (zh-TW included) get Segoe UI. If construction throws, the system message-box font
        /// family is used at the same size and style.
        /// </summary>
        internal static Font Font(string language, float size, FontStyle style)
        {
            string family = Normalize(language) == "ko" ? "Malgun Gothic" : Normalize(language) == "ja" ? "Yu Gothic UI" : "Segoe UI";
            try { return new Font(family, size, style, GraphicsUnit.Point); }
            catch { return new Font(SystemFonts.MessageBoxFont.FontFamily, size, style, GraphicsUnit.Point); }
        }
    }

    /// <summary>
    /// Shared layout scale, fixed colors and small drawing helpers used by the button and fonts.
    /// </summary>
    static class UpdatePalette
    {
        /// <summary>
        /// Upper bound on the readability scale, reached only when the screen has room for the 1120
        /// by 720 logical layout at this size.
        /// </summary>
        internal const float PreferredReadabilityScale = 1.42f;
        internal static float ReadabilityScale { get { return resolvedReadabilityScale; } }

        /// <summary>
        /// Fits the 1120 by 720 logical layout into the working area of the screen under the
        /// cursor, minus window frame, caption and a small margin. The result is clamped to between
        /// 1 and 1.42. Example: a 1920x1040 working area with a 4-pixel frame and 23-pixel caption
        /// gives (1920-8-24)/1120 ≈ 1.686 and (1040-31-16)/720 ≈ 1.379, so the scale is 1.379. A
        /// 1366x728 area gives about 0.946 by height, which is raised to 1, so the layout is never
        /// shrunk below its logical size.
        /// </summary>
        static float ResolveReadabilityScale()
        {
            try
            {
                Screen screen = Screen.FromPoint(Cursor.Position) ?? Screen.PrimaryScreen;
                if (screen == null) return 1f;
                Rectangle work = screen.WorkingArea;
                float chromeWidth = Math.Max(0f, SystemInformation.FrameBorderSize.Width * 2f);
                float chromeHeight = Math.Max(0f, SystemInformation.CaptionHeight
                    + SystemInformation.FrameBorderSize.Height * 2f);
                float availableWidth = Math.Max(1f, work.Width - chromeWidth - 24f);
                float availableHeight = Math.Max(1f, work.Height - chromeHeight - 16f);
                float widthFit = availableWidth / 1120f;
                float heightFit = availableHeight / 720f;
                float value = Math.Min(widthFit, heightFit);
                // Guards against a degenerate screen measurement producing a scale that would
                // poison every later Scale call.
                if (float.IsNaN(value) || float.IsInfinity(value)) return 1f;
                return Math.Max(1f, Math.Min(PreferredReadabilityScale, value));
            }
            catch { return 1f; }
        }

        /// <summary>
        /// Multiplies a logical size by the stored scale and rounds with Math.Round's default
        /// round-half-to-even. A nonzero input never collapses to 0: positive results are at least
        /// 1 and negative results at most -1. At scale 1.379, Scale(3) = round(4.137) = 4 and
        /// Scale(180) = 248.
        /// </summary>
        internal static int Scale(int logical)
        {
            if (logical == 0) return 0;
            int scaled = (int)Math.Round(logical * ReadabilityScale);
            return logical > 0 ? Math.Max(1, scaled) : Math.Min(-1, scaled);
        }

        /// <summary>
        /// Places footer buttons right to left; slot 0 is rightmost. At scale 1 the width is 180
        /// and the right edge is 820-28 = 792, so slot 0 starts at x 612 and slot 1 at 612-192 =
        /// 420, both at y 25 with height 44. Each term is scaled separately, so positions can
        /// differ by a pixel from scaling the totals.
        /// </summary>
        internal static Rectangle FooterButtonBounds(int slotFromRight)
        {
            int width = Scale(180);
            int right = Scale(820) - Scale(28);
            return new Rectangle(right - width - slotFromRight * (width + Scale(12)), Scale(25), width, Scale(44));
        }

        /// <summary>
        /// Fixed RGB colors shared by the button painting and, through the internal fields, any
        /// other code that draws the updater window.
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
        internal static readonly Color SurfaceSoft = Color.FromArgb(248, 250, 253);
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
        /// <summary>
        /// Static initializers run in textual order the first time UpdatePalette is used. The scale
        /// is computed once from the cursor's screen at that moment and stays fixed for the
        /// process, even if the window later moves to another monitor. ResolveReadabilityScale
        /// reads only the constant above, so its position after the colors is safe.
        /// </summary>
        static readonly float resolvedReadabilityScale = ResolveReadabilityScale();

        /// <summary>
        /// The dpi argument is not used; the result depends only on the stored readability scale.
        /// </summary>
        internal static int Scale(float dpi, int logical)
        {
            return Scale(logical);
        }

        /// <summary>
        /// Scales each component independently, so the right edge can differ by a rounding pixel
        /// from Scale(x + width). The dpi argument is not used.
        /// </summary>
        internal static Rectangle ScaleRect(float dpi, int x, int y, int width, int height)
        {
            return new Rectangle(Scale(x), Scale(y), Scale(width), Scale(height));
        }

        /// <summary>
        /// Builds four corner arcs clockwise from the top-left and closes the figure, so the
        /// straight edges are implied between arcs. The diameter is at least 2, so radius 0 still
        /// gives a one-pixel rounding. The caller owns the returned path and must dispose it.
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
        /// Draws a two-segment tick with round caps using integer fractions of the bounds. For a
        /// 30x30 box at the origin, the points are (6,15), then down to (12,23), then up to (25,7).
        /// </summary>
        internal static void DrawCheck(Graphics graphics, Rectangle bounds, Color color, float width)
        {
            using (Pen pen = new Pen(color, width))
            {
                pen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                pen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                Point first = new Point(bounds.Left + bounds.Width / 5, bounds.Top + bounds.Height / 2);
                Point middle = new Point(bounds.Left + bounds.Width * 2 / 5, bounds.Bottom - bounds.Height / 4);
                Point last = new Point(bounds.Right - bounds.Width / 6, bounds.Top + bounds.Height / 4);
                graphics.DrawLines(pen, new[] { first, middle, last });
            }
        }
    }

    /// <summary>
    /// Pixel-sized fonts whose size is multiplied by the readability scale, with per-language
    /// family lists.
    /// </summary>
    static class UpdateTypography
    {
        /// <summary>
        /// Tries the candidate families in order. A FontFamily constructor exception for a family
        /// that is not installed moves on to the next candidate. If the family lacks the requested
        /// style, Regular is used instead. If no candidate works, the message-box font family is
        /// tried, then generic sans-serif in Regular. Example: 15 px at scale 1.379 gives a 20.685
        /// px font.
        /// </summary>
        static Font CreateFromCandidates(string[] candidates, float pixelSize, FontStyle style)
        {
            float scaled = Math.Max(1f, pixelSize * UpdatePalette.ReadabilityScale);
            for (int i = 0; i < candidates.Length; i++)
                try
                {
                    using (FontFamily family = new FontFamily(candidates[i]))
                    {
                        FontStyle usableStyle = family.IsStyleAvailable(style) ? style : FontStyle.Regular;
                        return new Font(family, scaled, usableStyle, GraphicsUnit.Pixel);
                    }
                }
                catch { }
            try { return new Font(SystemFonts.MessageBoxFont.FontFamily, scaled, style, GraphicsUnit.Pixel); }
            catch { return new Font(FontFamily.GenericSansSerif, scaled, FontStyle.Regular, GraphicsUnit.Pixel); }
        }

        /// <summary>
        /// zh-TW, ko and ja each get CJK families tried before Segoe UI; Korean also tries Malgun
        /// Gothic's localized family name. ru, vi, en and anything unrecognized use Segoe UI, then
        /// Tahoma.
        /// </summary>
        internal static Font Create(string language, float pixelSize, FontStyle style)
        {
            string effective = LanguageUtil.Normalize(language);
            if (effective == "zh-TW")
                return CreateFromCandidates(new[] { "Microsoft JhengHei UI", "Microsoft JhengHei", "Segoe UI" }, pixelSize, style);
            if (effective == "ko")
                return CreateFromCandidates(new[] { "Malgun Gothic", "맑은 고딕", "Segoe UI" }, pixelSize, style);
            if (effective == "ja")
                return CreateFromCandidates(new[] { "Yu Gothic UI", "Meiryo UI", "Meiryo", "Segoe UI" }, pixelSize, style);
            return CreateFromCandidates(new[] { "Segoe UI", "Tahoma" }, pixelSize, style);
        }

        /// <summary>
        /// Same family list as the default branch of Create, chosen without regard to language.
        /// </summary>
        internal static Font CreateLatin(float pixelSize, FontStyle style)
        {
            return CreateFromCandidates(new[] { "Segoe UI", "Tahoma" }, pixelSize, style);
        }
    }

    /// <summary>
    /// Owner-drawn button: the mouse handlers update the hover and press flags and invalidate, and
    /// OnPaint draws the rounded face from those flags, Enabled and the kind.
    /// </summary>
    sealed class UpdatePremiumButton : Button
    {
        /// <summary>
        /// Set on mouse enter and cleared on leave; selects the hover colors.
        /// </summary>
        bool hovered;
        /// <summary>
        /// Set by a left mouse-button press and cleared on mouse up or leave; adds a dark overlay
        /// and nudges the text down.
        /// </summary>
        bool pressed;
        /// <summary>
        /// Fixed at construction; chooses between the gradient Primary face and the flat control
        /// face.
        /// </summary>
        readonly UpdateButtonKind kind;

        internal UpdatePremiumButton(UpdateButtonKind buttonKind)
        {
            kind = buttonKind;
            // UserPaint hands all drawing to OnPaint, and double buffering with
            // AllPaintingInWmPaint draws each frame off-screen before showing it.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            UseVisualStyleBackColor = false;
            BackColor = UpdatePalette.Canvas;
            Cursor = Cursors.Hand;
            // Starts with the English font family; callers can assign Font afterward for other
            // languages.
            Font = UpdateTypography.Create("en", 15f, FontStyle.Bold);
            TabStop = true;
        }

        protected override void OnMouseEnter(EventArgs e) { hovered = true; Invalidate(); base.OnMouseEnter(e); }
        /// <summary>
        /// Clears pressed as well as hovered, so dragging off the button while holding the mouse
        /// does not leave it drawn as pressed.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e) { hovered = false; pressed = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left) { pressed = true; Invalidate(); }
            base.OnMouseDown(e);
        }
        protected override void OnMouseUp(MouseEventArgs e) { pressed = false; Invalidate(); base.OnMouseUp(e); }

        /// <summary>
        /// Paints the whole client area; nothing from the base Button drawing shows through.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // Fills with the parent's background so the area outside the rounded corners blends
            // into whatever the button sits on.
            graphics.Clear(Parent == null ? UpdatePalette.Canvas : Parent.BackColor);
            int inset = UpdatePalette.Scale(graphics.DpiX, 1);
            int tail = UpdatePalette.Scale(graphics.DpiX, 3);
            // Insets the face by one scaled pixel and trims three from width and height so the
            // border pen stays inside the client area. At scale 1, a 180x44 button gets face
            // bounds (1,1,177,41).
            Rectangle bounds = new Rectangle(inset, inset, Math.Max(1, Width - tail), Math.Max(1, Height - tail));
            using (GraphicsPath path = UpdatePalette.RoundedRectangle(bounds, UpdatePalette.Scale(graphics.DpiX, 11)))
            {
                Color textColor = UpdatePalette.TextPrimary;
                Color borderColor = UpdatePalette.BorderStrong;
                Brush fillBrush;
                // The disabled check comes first, so a disabled button gets the disabled colors
                // whatever its kind.
                if (!Enabled)
                {
                    fillBrush = new SolidBrush(UpdatePalette.ControlDisabledSurface);
                    borderColor = UpdatePalette.ControlDisabledBorder;
                    textColor = UpdatePalette.ControlDisabledText;
                }
                else if (kind == UpdateButtonKind.Primary)
                {
                    Color start = hovered ? Color.FromArgb(99, 231, 228) : UpdatePalette.PrimaryStart;
                    Color end = hovered ? Color.FromArgb(75, 150, 216) : UpdatePalette.PrimaryEnd;
                    // Horizontal gradient across the face; hovering swaps both ends for lighter
                    // shades.
                    fillBrush = new LinearGradientBrush(bounds, start, end, LinearGradientMode.Horizontal);
                    borderColor = hovered ? Color.FromArgb(142, 239, 232) : Color.FromArgb(113, 224, 217);
                    textColor = Color.FromArgb(5, 31, 43);
                }
                else if (kind == UpdateButtonKind.Ghost)
                {
                    fillBrush = new SolidBrush(hovered ? UpdatePalette.ControlHoverSurface : UpdatePalette.ControlSurface);
                    borderColor = hovered ? UpdatePalette.ControlHoverBorder : UpdatePalette.ControlBorder;
                    textColor = UpdatePalette.ControlText;
                }
                else
                {
                    // Any kind other than Primary and Ghost gets the same control colors as Ghost.
                    fillBrush = new SolidBrush(hovered ? UpdatePalette.ControlHoverSurface : UpdatePalette.ControlSurface);
                    borderColor = hovered ? UpdatePalette.ControlHoverBorder : UpdatePalette.ControlBorder;
                    textColor = UpdatePalette.ControlText;
                }
                // Disposes whichever brush the branch above created once the fill is done.
                using (fillBrush)
                    graphics.FillPath(fillBrush, path);
                using (Pen border = new Pen(borderColor, 1f))
                    graphics.DrawPath(border, path);
                // A mostly transparent dark layer drawn over fill and border darkens the face
                // while it is held down.
                if (pressed && Enabled)
                    using (SolidBrush pressedBrush = new SolidBrush(Color.FromArgb(18, 4, 18, 31)))
                        graphics.FillPath(pressedBrush, path);
                Rectangle textBounds = bounds;
                if (pressed) textBounds.Offset(0, UpdatePalette.Scale(graphics.DpiX, 1));
                // NoPrefix draws '&' literally instead of as a mnemonic underline; SingleLine
                // keeps long labels on one centered line.
                TextRenderer.DrawText(graphics, Text, Font, textBounds, textColor,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter
                    | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
            }
        }
    }
}
