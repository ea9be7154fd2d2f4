using System;

namespace BraroTec.Zenviza.Setup
{
    /// <summary>
    /// What the installed program needs from the PC, in the six setup languages. The ready and
    /// progress pages show the "notice" text.
    /// </summary>
    internal static class PrerequisiteText
    {
        /// <summary>
        /// The language goes through LocalizedText.NormalizeLanguage, so "ko-KR" or "Korean"
        /// select the Korean text, and an unrecognized value gets English, as in ForLanguage. Any
        /// key other than "notice" throws.
        /// </summary>
        internal static string Get(string language, string key)
        {
            if (key != "notice")
                throw new ArgumentOutOfRangeException("key");
            var normalized = LocalizedText.NormalizeLanguage(language);
            if (normalized == "ko")
                return "Windows 64비트가 필요하며, 모든 사용자용 설치에는 Windows 관리자 승인이 필요합니다. BraroTec 화면에는 Microsoft Edge WebView2 런타임이 필요합니다.";
            if (normalized == "zh-TW")
                return "需要 Windows 64 位元。為所有使用者安裝時需要 Windows 系統管理員授權。BraroTec 的畫面需要 Microsoft Edge WebView2 執行階段。";
            if (normalized == "ja")
                return "Windows 64ビットが必要です。すべてのユーザー向けのインストールには Windows 管理者の承認が必要です。BraroTec の画面には Microsoft Edge WebView2 ランタイムが必要です。";
            if (normalized == "ru")
                return "Нужна Windows x64. Установка для всех пользователей требует прав администратора Windows, а окну BraroTec — Microsoft Edge WebView2 Runtime.";
            if (normalized == "vi")
                return "Cần Windows 64-bit. Cài đặt cho mọi người dùng cần quyền quản trị Windows. Giao diện BraroTec cần Microsoft Edge WebView2 Runtime.";
            return "Requires Windows 64-bit. Installing for all users needs Windows administrator approval, and the BraroTec window needs the Microsoft Edge WebView2 Runtime.";
        }
    }
}
