/*
 * Supplies every visible installer string in six languages. A caller passes a language code, an
 * English or native language name, or nothing, and gets back a fully filled LocalizedText.
 * NormalizeLanguage reduces any input to one of six canonical codes or "". ForLanguage and Autonym
 * both branch on that result, so the table chosen and the language name shown always agree.
 * Current feeds the thread's UI culture into the same path. Instances share no state and need no
 * call order. The six builders differ in punctuation, quote marks, line breaks and where the {0}
 * slot sits, so an edit to one table never reaches the others.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;

namespace BraroTec.Zenviza.Setup
{
    /// <summary>
    /// One field per on-screen string of the installer, covering first install, reinstall, update,
    /// version checks and uninstall. Each private builder fills a whole instance for one of six
    /// languages.
    /// </summary>
    internal sealed class LocalizedText
    {
        /// <summary>
        /// Every field below must be assigned in all six builders. A builder that omits one leaves
        /// that string null for its own language only, which running in English would not reveal.
        /// </summary>
        internal string WindowTitle;
        /// <summary>
        /// Identical in all six tables. It is the only field where the Russian table keeps the
        /// em-dash form of the product name; every other Russian mention uses the form with "for".
        /// </summary>
        internal string Heading;
        /// <summary>
        /// Five tables name the 64-bit platform here. The Vietnamese text names only Windows and
        /// leaves the bitness out of ScopeBadge as well.
        /// </summary>
        internal string Subtitle;
        /// <summary>
        /// Letter case is stored in the text itself. English writes this eyebrow in sentence case
        /// but LanguageEyebrow and MaintenanceEyebrow in capitals. Russian does the same, and
        /// Vietnamese writes all three eyebrows in capitals. Chinese, Korean and Japanese have no
        /// letter case.
        /// </summary>
        internal string SecurityEyebrow;
        /// <summary>
        /// Russian writes the platform as "x64" instead of spelling out 64-bit. The Vietnamese
        /// value is a single all-caps phrase with no middle dot and no platform part.
        /// </summary>
        internal string ScopeBadge;
        /// <summary>
        /// Five tables list three dot-separated points, the first naming SHA-256. The Vietnamese
        /// value is one phrase about keeping user data, with neither the hash name nor a separator.
        /// </summary>
        internal string ProgressPolicy;
        /// <summary>
        /// Title for the language step, kept separate from WindowTitle. In the Vietnamese table it
        /// has exactly the same text as LanguageHeading.
        /// </summary>
        internal string LanguageWindowTitle;
        internal string LanguageEyebrow;
        internal string LanguageHeading;
        /// <summary>
        /// Every table except Vietnamese says the choice covers both Setup and the first launch of
        /// the program. The Vietnamese text mentions only the installer. LanguageHandoff carries
        /// the first sign-in part in all six.
        /// </summary>
        internal string LanguageInstruction;
        internal string LanguageHandoff;
        /// <summary>
        /// NextButton ends with " &gt;" in five tables, but ContinueButton never carries an arrow
        /// marker in any of them.
        /// </summary>
        internal string ContinueButton;
        /// <summary>
        /// The Vietnamese table reduces this to a plain greeting without the product name.
        /// </summary>
        internal string WelcomeHeading;
        /// <summary>
        /// Holds "\r\n\r\n", a blank line between the description and the advice to close the
        /// program, in every table except Vietnamese. The Vietnamese body is a single sentence with
        /// no break.
        /// </summary>
        internal string WelcomeBody;
        internal string OptionsHeading;
        /// <summary>
        /// Only the Japanese text quotes the Browse caption with its ellipsis, as BrowseButton has
        /// it. English, Chinese and Russian quote the caption without the ellipsis. Korean names it
        /// inline, without marks, followed by the particle 로. The Vietnamese body does not mention
        /// the button at all.
        /// </summary>
        internal string OptionsBody;
        internal string ReadyHeading;
        /// <summary>
        /// Quotes InstallButton in every table but Vietnamese, each in its own marks: bare in
        /// English and Korean, 「」 in Chinese, « » in Russian and ［］ in Japanese. In Korean the
        /// caption is followed by the object particle 를, which fits 설치 because it ends in a vowel.
        /// A caption ending in a consonant would need 을 instead, as 마침을 in FinishBody shows.
        /// </summary>
        internal string ReadyBody;
        internal string ProgressHeading;
        internal string ProgressBody;
        /// <summary>
        /// In all six tables this has the same words as Completed, minus Completed's closing full
        /// stop. Editing one without the other lets the heading and the status line drift apart.
        /// </summary>
        internal string FinishHeading;
        /// <summary>
        /// Quotes FinishButton in five tables. The Vietnamese body only says the program is ready
        /// and names no button.
        /// </summary>
        internal string FinishBody;
        internal string VersionLabel;
        internal string InstallLocationLabel;
        /// <summary>
        /// The ellipsis takes three forms. English, Korean and Japanese use three ASCII dots,
        /// Chinese and Russian use the single ellipsis character, and the Vietnamese caption is a
        /// phrase about choosing a folder with no ellipsis.
        /// </summary>
        internal string BrowseButton;
        /// <summary>
        /// Ends with a full stop in English, Chinese, Korean and Japanese. The Russian and
        /// Vietnamese titles end without one.
        /// </summary>
        internal string BrowseDialogTitle;
        /// <summary>
        /// Five tables ask for a folder dedicated to the program on a local drive. The Vietnamese
        /// text asks only for a valid folder on a local drive.
        /// </summary>
        internal string InvalidInstallLocation;
        /// <summary>
        /// Refers to the program's display language, not to the setup language that the Language*
        /// fields describe.
        /// </summary>
        internal string LanguageLabel;
        /// <summary>
        /// Worded as an action ("Create a desktop shortcut icon"). DesktopSummaryLabel is the noun
        /// form, and DesktopEnabled and DesktopDisabled are worded as its two possible answers.
        /// </summary>
        internal string DesktopShortcutLabel;
        internal string DesktopSummaryLabel;
        /// <summary>
        /// Across the six tables this takes three forms: ": " in English, Russian and Vietnamese, "
        /// : " in Korean, and a lone full-width "：" in Chinese and Japanese.
        /// </summary>
        internal string SummarySeparator;
        /// <summary>
        /// Five tables word this as a plain "launch the program". The Vietnamese text says to open
        /// the program after installing.
        /// </summary>
        internal string LaunchLabel;
        /// <summary>
        /// Every table except Vietnamese says the unsigned-build status is recorded only in an
        /// internal build report. The Vietnamese text says directly that the internal test build
        /// has no digital signature.
        /// </summary>
        internal string InternalWarning;
        /// <summary>
        /// Five tables prefix "&lt; " here and suffix " &gt;" on NextButton, with the space inside
        /// the string. The Vietnamese captions carry neither marker.
        /// </summary>
        internal string BackButton;
        internal string NextButton;
        internal string InstallButton;
        internal string CancelButton;
        internal string FinishButton;
        /// <summary>
        /// Five tables phrase this pair as "create" and "do not create". The Vietnamese table uses
        /// a bare yes and no.
        /// </summary>
        internal string DesktopEnabled;
        internal string DesktopDisabled;
        /// <summary>
        /// These status lines, Installing through Completed and their reinstall and update
        /// counterparts, end with a sentence-final mark in every table, unlike most headings.
        /// </summary>
        internal string Installing;
        /// <summary>
        /// Unlike Preparing, Installing, Finalizing and Completed, this field has no Reinstall or
        /// Update counterpart among the fields.
        /// </summary>
        internal string Verifying;
        internal string Preparing;
        internal string Finalizing;
        internal string Completed;
        internal string InstallSuccess;
        /// <summary>
        /// InstallFailed speaks only of not completing. FatalMessage also covers the program not
        /// starting. The Vietnamese FatalMessage mentions only the failure to start.
        /// </summary>
        internal string InstallFailed;
        internal string FatalMessage;
        /// <summary>
        /// Only states that the program is running. CloseAppInstruction gives the action: close the
        /// program fully and run Setup again. In the Vietnamese table it says to close it and try
        /// again.
        /// </summary>
        internal string AppRunning;
        internal string CloseAppInstruction;
        /// <summary>
        /// Lists login state, connected accounts, presets and user data in five tables. The
        /// Vietnamese text mentions user data alone.
        /// </summary>
        internal string UserDataPreserved;
        internal string SetupIntegrityFailed;
        /// <summary>
        /// Five tables say installation finished before reporting the failed launch. The Vietnamese
        /// text says only that the program could not be opened and tells the user to open it from
        /// the shortcut.
        /// </summary>
        internal string LaunchFailed;
        /// <summary>
        /// The Vietnamese eyebrow names the program where the other tables name the installation.
        /// </summary>
        internal string MaintenanceEyebrow;
        /// <summary>
        /// Matches ReinstallButton in English, Chinese, Korean and Japanese. Russian uses the noun
        /// "Переустановка" as the title and the verb "Переустановить" as the button. Vietnamese
        /// uses the longer "Cài đặt lại" as the title and "Cài lại" as the button.
        /// </summary>
        internal string ReinstallPageTitle;
        /// <summary>
        /// Matches UpdateButton in every table except Russian, where the title is the noun
        /// "Обновление" and the button is the verb "Обновить".
        /// </summary>
        internal string UpdatePageTitle;
        internal string VersionCheckPageTitle;
        /// <summary>
        /// The break sits in different places. English, Russian and Vietnamese break right after
        /// {0}, and Korean and Japanese break after the particle that follows it. Chinese breaks
        /// before {0}, so the version starts the second line. The English and Chinese texts end
        /// with a full stop, and the Russian one has none.
        /// </summary>
        internal string AlreadyInstalledHeading;
        /// <summary>
        /// Split into two lines by "\r\n" in five tables. The Vietnamese body is a single line with
        /// no break.
        /// </summary>
        internal string AlreadyInstalledBody;
        /// <summary>
        /// Only the Chinese and Korean texts contain a line break. The Vietnamese heading leaves
        /// out the product name entirely. In Korean, {0} is followed by "버전으로", so the slot stays
        /// mid-sentence.
        /// </summary>
        internal string UpdateHeading;
        internal string UpdateBody;
        /// <summary>
        /// Neither downgrade text has a {0} slot, so no version number appears in them.
        /// </summary>
        internal string DowngradeHeading;
        internal string DowngradeBody;
        internal string UnknownVersionHeading;
        /// <summary>
        /// Five tables tell the user to uninstall through the Windows installed-apps list. The list
        /// name is quoted in 「」 in Chinese, « » in Russian and ［］ in Japanese, and is bare in
        /// English and Korean. The Vietnamese body instead says to close Setup and check before
        /// continuing.
        /// </summary>
        internal string UnknownVersionBody;
        internal string CurrentInstallInfoTitle;
        /// <summary>
        /// InstalledVersionLabel and SetupVersionLabel hold the label wording only. Neither carries
        /// SummarySeparator or a {0} slot.
        /// </summary>
        internal string InstalledVersionLabel;
        internal string SetupVersionLabel;
        /// <summary>
        /// A short phrase, unlike the full sentence in UnknownVersionHeading. In Vietnamese the two
        /// share no wording.
        /// </summary>
        internal string UnknownVersionLabel;
        internal string ReinstallButton;
        internal string UninstallButton;
        internal string UpdateButton;
        internal string CloseButton;
        /// <summary>
        /// The fields from here to UpdateCompleted repeat the first-install Options, Ready,
        /// Progress and Finish texts, and the Preparing, Installing, Finalizing and Completed
        /// lines, once for reinstall and once for update. Changing a first-install text does not
        /// change its two variants.
        /// </summary>
        internal string ReinstallOptionsHeading;
        internal string ReinstallOptionsBody;
        internal string UpdateOptionsHeading;
        /// <summary>
        /// In the Vietnamese table this is word for word the same as ReinstallOptionsBody.
        /// </summary>
        internal string UpdateOptionsBody;
        internal string ReinstallReadyHeading;
        internal string ReinstallReadyBody;
        internal string UpdateReadyHeading;
        internal string UpdateReadyBody;
        internal string ReinstallProgressHeading;
        internal string ReinstallProgressBody;
        internal string UpdateProgressHeading;
        internal string UpdateProgressBody;
        internal string ReinstallFinishHeading;
        /// <summary>
        /// Five tables quote FinishButton here. The Vietnamese body replaces the button mention
        /// with a sentence about keeping user data, as UpdateFinishBody does.
        /// </summary>
        internal string ReinstallFinishBody;
        internal string UpdateFinishHeading;
        internal string UpdateFinishBody;
        internal string ReinstallPreparing;
        internal string ReinstallInstalling;
        /// <summary>
        /// ReinstallFinalizing and UpdateFinalizing are identical in every table but Vietnamese,
        /// where each names its own flow.
        /// </summary>
        internal string ReinstallFinalizing;
        internal string ReinstallCompleted;
        internal string UpdatePreparing;
        internal string UpdateInstalling;
        internal string UpdateFinalizing;
        internal string UpdateCompleted;
        /// <summary>
        /// The text refers to an uninstaller already installed on the machine. It is the last
        /// initializer entry in every builder.
        /// </summary>
        internal string UninstallerMissing;

        /// <summary>
        /// Maps a language code, English name or listed native name to one of "zh-TW", "ru", "vi",
        /// "ko", "ja" or "en". Anything else, including null, returns "". Autonym and ForLanguage
        /// understand only these six values, so a new language needs a branch here as well as in
        /// both of them. The branches test disjoint values, so their order does not change the
        /// result.
        /// </summary>
        internal static string NormalizeLanguage(string value)
        {
            // Null and whitespace-only input both become "", which falls through every check and
            // returns "". Invariant lowering keeps the match independent of the thread's culture,
            // so casing rules such as the Turkish dotted i cannot change the result.
            var normalized = (value ?? "").Trim().ToLowerInvariant();
            // Only the Traditional Chinese check reads this underscore-to-hyphen form. The other
            // checks compare the unreplaced string, so an underscore variant matches only where it
            // is listed explicitly, as "ru_ru" and "vi_vn" are. "en_us" does not pass the "en-"
            // prefix test and returns "".
            var hyphen = normalized.Replace('_', '-');
            // This is the only result with upper-case letters. Autonym and ForLanguage compare
            // against exactly "zh-TW", so changing its casing here breaks both. For example,
            // "ZH_Hant_TW" lowers to "zh_hant_tw", becomes "zh-hant-tw" and maps to "zh-TW". Bare
            // "zh", "zh-cn", "zh-hant" and "zh-hk" match nothing and return "". Lowercasing leaves
            // 繁體中文 unchanged, so the name Autonym returns for this language maps back here.
            if (hyphen == "zh-tw" || hyphen == "zh-hant-tw" || normalized == "繁體中文") return "zh-TW";
            // Invariant lowering turns "Русский" into "русский", so the name Autonym returns maps
            // back to "ru". "ru_ru" is listed because this line checks the string before
            // underscores are replaced.
            if (normalized == "ru" || normalized == "ru-ru" || normalized == "ru_ru" || normalized == "русский" || normalized == "russian") return "ru";
            // "vn" is accepted alongside the ISO code "vi". "Tiếng Việt" lowers to "tiếng việt",
            // matching the name Autonym returns. "vi_vn" is listed for the same underscore reason
            // as "ru_ru".
            if (normalized == "vi" || normalized == "vi-vn" || normalized == "vi_vn" || normalized == "vn" || normalized == "vietnamese" || normalized == "tiếng việt") return "vi";
            // Unlike the Russian and Vietnamese checks, this one and the Japanese one list no
            // underscore form, so "ko_kr" returns "". The native name 한국어 that Autonym returns is
            // not listed either. It lowers to itself, matches nothing and returns "", and
            // ForLanguage then gives English.
            if (normalized == "ko" || normalized == "korean" || normalized == "ko-kr") return "ko";
            // Accepts "ja", "ja-jp" and "japanese" only. "ja_jp" and the native name 日本語 that
            // Autonym returns both fall through to "".
            if (normalized == "ja" || normalized == "japanese" || normalized == "ja-jp") return "ja";
            // The prefix test accepts any regional English code, such as "en-gb" or "en-au",
            // without listing them. It runs on the already lowered string, so an ordinal
            // comparison is enough.
            if (normalized == "en" || normalized == "english" || normalized.StartsWith("en-", StringComparison.Ordinal)) return "en";
            // Empty means no match and is never null. ForLanguage and Autonym both treat it as
            // English, but "" differs from "en", so a caller can still tell an explicit English
            // choice from an unrecognized value.
            return "";
        }

        /// <summary>
        /// Returns the native name of a language for display. Input goes through NormalizeLanguage
        /// first, so null, blank or unknown values all yield "English" rather than an error.
        /// </summary>
        internal static string Autonym(string language)
        {
            // Going through NormalizeLanguage keeps the set of accepted inputs the same as
            // ForLanguage's, so the name shown and the table chosen always agree.
            var normalized = NormalizeLanguage(language);
            // The checks run in the order zh-TW, ru, ko, vi, ja, while ForLanguage starts with ko.
            // The results still agree because each normalized value equals at most one of these
            // codes.
            if (normalized == "zh-TW") return "繁體中文";
            if (normalized == "ru") return "Русский";
            if (normalized == "ko") return "한국어";
            if (normalized == "vi") return "Tiếng Việt";
            if (normalized == "ja") return "日本語";
            // Reached for "en", "" and any unrecognized input, matching ForLanguage's fallback.
            return "English";
        }

        /// <summary>
        /// Chooses the table from the UI culture, which governs display language, rather than from
        /// the formatting culture.
        /// </summary>
        internal static LocalizedText Current()
        {
            // The two-letter code "zh" is shared by Simplified and Traditional Chinese cultures,
            // so the full culture name is kept only for Chinese. NormalizeLanguage has no mapping
            // for bare "zh". For example, "zh-TW" becomes "zh-tw" and selects Traditional Chinese,
            // while "zh-CN" becomes "zh-cn", matches nothing and falls back to English. Every
            // other culture is reduced to its code, so "ru-RU" gives "ru" and "en-GB" gives "en".
            // The invariant culture reports "iv", which also ends in English.
            var language = (System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh"
                ? System.Globalization.CultureInfo.CurrentUICulture.Name
                : System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName).ToLowerInvariant();
            // Cultures without a table, such as French or Simplified Chinese, reach English
            // through the fallback in ForLanguage.
            return ForLanguage(language);
        }

        /// <summary>
        /// Always returns a fully populated, newly built instance and never null. Each call builds
        /// a fresh object, so a caller may change a field without affecting instances returned to
        /// others or by later calls.
        /// </summary>
        internal static LocalizedText ForLanguage(string language)
        {
            // Normalizing first lets region forms and English names such as "ko-KR" or "Korean"
            // select the same table as "ko".
            var normalized = NormalizeLanguage(language);
            // Plain == is an ordinal comparison. That is enough here because NormalizeLanguage
            // returns only these exact strings, with "zh-TW" as the one mixed-case value.
            if (normalized == "ko") return Korean();
            if (normalized == "zh-TW") return TraditionalChinese();
            if (normalized == "ru") return Russian();
            if (normalized == "vi") return Vietnamese();
            if (normalized == "ja") return Japanese();
            // "en", "" and every unrecognized value end here, so any input gets at least the
            // English table.
            return English();
        }

        /// <summary>
        /// SummarySeparator is a full-width colon with no trailing space, as in the Japanese table.
        /// Captions quoted in bodies sit in corner brackets 「」 and must stay in step with the
        /// button text, such as 「安裝」 for InstallButton and 「完成」 for FinishButton.
        /// </summary>
        private static LocalizedText TraditionalChinese()
        {
            // In this table, as in English, Korean and Japanese, the first-install texts use the
            // em-dash form of the product name. The maintenance texts from AlreadyInstalledHeading
            // onward use the form with "for". BrowseButton ends in the single ellipsis character,
            // which OptionsBody leaves out of its quote.
            return new LocalizedText
            {
                WindowTitle = "安裝 BraroTec — Zenviza",
                Heading = "BraroTec — Zenviza",
                Subtitle = "Windows 64 位元安裝程式",
                SecurityEyebrow = "安全安裝至 Windows",
                ScopeBadge = "Windows 64 位元  ·  所有使用者",
                ProgressPolicy = "SHA-256 驗證  ·  安全替換  ·  自動復原",
                LanguageWindowTitle = "BraroTec — Zenviza 安裝語言",
                LanguageEyebrow = "安裝語言",
                LanguageHeading = "請選擇安裝語言",
                LanguageInstruction = "請選擇安裝過程及首次啟動 BraroTec 時要使用的語言。",
                LanguageHandoff = "安裝、重新安裝或更新後，首次開啟的登入畫面會使用您選擇的語言。",
                ContinueButton = "繼續",
                WelcomeHeading = "歡迎使用 BraroTec — Zenviza 安裝精靈",
                WelcomeBody = "此精靈會將 BraroTec — Zenviza 安裝至 Windows 的標準程式資料夾。\r\n\r\n建議您先關閉執行中的 BraroTec，再繼續安裝。",
                OptionsHeading = "安裝選項",
                OptionsBody = "請確認安裝位置，或按「瀏覽」變更位置。程式檔案與使用者資料會分開儲存。",
                ReadyHeading = "準備安裝",
                ReadyBody = "請確認下列選項，然後按「安裝」。",
                ProgressHeading = "正在安裝 BraroTec — Zenviza",
                ProgressBody = "正在檢查並安裝程式檔案，請稍候。",
                FinishHeading = "安裝完成",
                FinishBody = "已成功安裝 BraroTec — Zenviza。按「完成」即可關閉安裝精靈。",
                VersionLabel = "產品版本",
                InstallLocationLabel = "安裝位置",
                BrowseButton = "瀏覽…",
                BrowseDialogTitle = "請選擇 BraroTec — Zenviza 的安裝資料夾。",
                InvalidInstallLocation = "無法使用所選的安裝位置。請在本機磁碟上選擇 BraroTec 專用的資料夾。",
                LanguageLabel = "程式顯示語言",
                DesktopShortcutLabel = "在桌面建立捷徑",
                DesktopSummaryLabel = "桌面捷徑",
                SummarySeparator = "：",
                LaunchLabel = "啟動 BraroTec — Zenviza",
                InternalWarning = "程式碼簽署前的內部驗證狀態只會記錄在內部組建報告中。",
                BackButton = "< 上一步",
                NextButton = "下一步 >",
                InstallButton = "安裝",
                CancelButton = "取消",
                FinishButton = "完成",
                DesktopEnabled = "建立",
                DesktopDisabled = "不建立",
                Installing = "正在安裝程式檔案。",
                Verifying = "正在驗證內建安裝套件及檔案完整性。",
                Preparing = "正在檢查已安裝的程式和執行環境。",
                Finalizing = "正在設定捷徑和 Windows 安裝資訊。",
                Completed = "安裝完成。",
                InstallSuccess = "已完成 BraroTec — Zenviza 的安裝。",
                InstallFailed = "無法完成安裝。",
                FatalMessage = "無法啟動或完成安裝。",
                AppRunning = "BraroTec 正在執行。",
                CloseAppInstruction = "請完全關閉 BraroTec，再重新執行安裝程式。",
                UserDataPreserved = "現有的登入資訊、帳號連線、預設組合及使用者資料都會保留在安裝資料夾以外的位置。",
                SetupIntegrityFailed = "安裝套件完整性驗證失敗。",
                LaunchFailed = "安裝已完成，但無法自動啟動 BraroTec。",
                MaintenanceEyebrow = "維護安裝",
                ReinstallPageTitle = "重新安裝",
                UpdatePageTitle = "更新",
                VersionCheckPageTitle = "檢查版本",
                AlreadyInstalledHeading = "已安裝 BraroTec for Zenviza\r\n{0} 版。",
                AlreadyInstalledBody = "您可以重新安裝程式檔案或解除安裝程式。\r\n登入資訊及使用者資料都會保留。",
                UpdateHeading = "即將把 BraroTec for Zenviza\r\n更新至 {0} 版。",
                UpdateBody = "將以新版本安全地取代目前的版本。\r\n登入資訊及使用者資料都會保留。",
                DowngradeHeading = "電腦上已有較新版本的 BraroTec for Zenviza",
                DowngradeBody = "無法使用比目前版本更舊的安裝檔。\r\n現有程式及使用者資料不會變更。",
                UnknownVersionHeading = "無法確認已安裝的 BraroTec for Zenviza 版本",
                UnknownVersionBody = "請先從 Windows 的「已安裝的應用程式」解除安裝現有程式，再執行此安裝檔。\r\n使用者資料會保留。",
                CurrentInstallInfoTitle = "目前的安裝資訊",
                InstalledVersionLabel = "已安裝的版本",
                SetupVersionLabel = "安裝檔版本",
                UnknownVersionLabel = "無法確認",
                ReinstallButton = "重新安裝",
                UninstallButton = "解除安裝",
                UpdateButton = "更新",
                CloseButton = "關閉",
                ReinstallOptionsHeading = "重新安裝選項",
                ReinstallOptionsBody = "請確認安裝位置和捷徑選項。只會重新安裝程式檔案，並保留使用者資料。",
                UpdateOptionsHeading = "更新選項",
                UpdateOptionsBody = "請確認安裝位置和捷徑選項。更新至新版本時會保留使用者資料。",
                ReinstallReadyHeading = "準備重新安裝",
                ReinstallReadyBody = "請確認下列選項，然後按「重新安裝」。",
                UpdateReadyHeading = "準備更新",
                UpdateReadyBody = "請確認下列選項，然後按「更新」。",
                ReinstallProgressHeading = "正在重新安裝 BraroTec for Zenviza",
                ReinstallProgressBody = "正在檢查並重新安裝程式檔案，請稍候。",
                UpdateProgressHeading = "正在更新 BraroTec for Zenviza",
                UpdateProgressBody = "正在檢查新程式檔案並安裝更新，請稍候。",
                ReinstallFinishHeading = "重新安裝完成",
                ReinstallFinishBody = "已成功重新安裝 BraroTec for Zenviza。按「完成」即可關閉安裝精靈。",
                UpdateFinishHeading = "更新完成",
                UpdateFinishBody = "已成功更新 BraroTec for Zenviza。按「完成」即可關閉安裝精靈。",
                ReinstallPreparing = "正在檢查要重新安裝的程式及執行環境。",
                ReinstallInstalling = "正在重新安裝程式檔案。",
                ReinstallFinalizing = "正在更新捷徑和 Windows 安裝資訊。",
                ReinstallCompleted = "已完成重新安裝。",
                UpdatePreparing = "正在檢查要更新的程式及執行環境。",
                UpdateInstalling = "正在使用新的程式檔案進行更新。",
                UpdateFinalizing = "正在更新捷徑和 Windows 安裝資訊。",
                UpdateCompleted = "更新完成。",
                UninstallerMissing = "找不到已安裝的解除安裝程式。"
            };
        }

        /// <summary>
        /// SummarySeparator here is " : " with a space on each side, unlike the ": " of the
        /// Latin-script tables. Each separator carries its own spacing, so nothing joined around it
        /// should add more. In AlreadyInstalledHeading the particle 이 follows {0} directly, so the
        /// slot sits mid-sentence rather than at the end.
        /// </summary>
        private static LocalizedText Korean()
        {
            // This table quotes captions without marks, directly followed by a particle that must
            // suit the caption's last sound. 설치를, 재설치를 and 업데이트를 take 를 after a vowel, and 마침을
            // takes 을 after a consonant. OptionsBody adds 로 to 찾아보기 and drops its ellipsis. A
            // renamed button therefore needs its particle checked in each body that names it.
            return new LocalizedText
            {
                WindowTitle = "BraroTec — Zenviza 설치",
                Heading = "BraroTec — Zenviza",
                Subtitle = "Windows 64비트 설치",
                SecurityEyebrow = "안전한 Windows 설치",
                ScopeBadge = "Windows 64비트  ·  모든 사용자",
                ProgressPolicy = "SHA-256 검증  ·  안전한 교체  ·  자동 복구",
                LanguageWindowTitle = "BraroTec — Zenviza 설치 언어",
                LanguageEyebrow = "설치 언어",
                LanguageHeading = "설치 언어를 선택하세요",
                LanguageInstruction = "설치 과정과 BraroTec의 첫 실행에 사용할 언어를 선택합니다.",
                LanguageHandoff = "설치·재설치·업데이트 후 첫 로그인 화면에 선택한 언어가 표시됩니다.",
                ContinueButton = "계속",
                WelcomeHeading = "BraroTec — Zenviza 설치를 시작합니다",
                WelcomeBody = "이 설치 마법사는 BraroTec — Zenviza를 Windows의 표준 프로그램 영역에 설치합니다.\r\n\r\n계속하기 전에 실행 중인 BraroTec를 종료하는 것을 권장합니다.",
                OptionsHeading = "설치 옵션",
                OptionsBody = "설치 위치를 확인하거나 찾아보기로 변경하세요. 프로그램 파일과 사용자 데이터는 서로 분리됩니다.",
                ReadyHeading = "설치 준비 완료",
                ReadyBody = "아래 선택 내용을 확인한 뒤 설치를 누르세요.",
                ProgressHeading = "BraroTec — Zenviza 설치 중",
                ProgressBody = "프로그램 파일을 확인하고 안전하게 설치하고 있습니다. 완료될 때까지 잠시 기다려 주세요.",
                FinishHeading = "설치가 완료되었습니다",
                FinishBody = "BraroTec — Zenviza가 정상적으로 설치되었습니다. 마침을 누르면 설치 마법사가 종료됩니다.",
                VersionLabel = "제품 버전",
                InstallLocationLabel = "설치 위치",
                BrowseButton = "찾아보기...",
                BrowseDialogTitle = "BraroTec — Zenviza 설치 폴더를 선택하세요.",
                InvalidInstallLocation = "선택한 설치 위치를 사용할 수 없습니다. 로컬 드라이브의 BraroTec 전용 폴더를 선택하세요.",
                LanguageLabel = "프로그램 표시 언어",
                DesktopShortcutLabel = "바탕 화면에 바로가기 아이콘 생성",
                DesktopSummaryLabel = "바탕 화면에 바로가기",
                SummarySeparator = " : ",
                LaunchLabel = "BraroTec — Zenviza 실행",
                InternalWarning = "코드 서명 전 내부 검증용 상태는 내부 빌드 보고서에만 기록됩니다.",
                BackButton = "< 뒤로",
                NextButton = "다음 >",
                InstallButton = "설치",
                CancelButton = "취소",
                FinishButton = "마침",
                DesktopEnabled = "생성",
                DesktopDisabled = "생성 안 함",
                Installing = "프로그램 파일을 설치하고 있습니다.",
                Verifying = "내장 패키지와 파일 무결성을 확인하고 있습니다.",
                Preparing = "기존 설치 상태와 실행 환경을 확인하고 있습니다.",
                Finalizing = "바로가기와 Windows 설치 정보를 구성하고 있습니다.",
                Completed = "설치가 완료되었습니다.",
                InstallSuccess = "BraroTec — Zenviza 설치를 완료했습니다.",
                InstallFailed = "설치를 완료하지 못했습니다.",
                FatalMessage = "설치 프로그램을 시작하거나 완료하지 못했습니다.",
                AppRunning = "BraroTec가 현재 실행 중입니다.",
                CloseAppInstruction = "BraroTec 창을 완전히 종료한 뒤 설치를 다시 실행해 주세요.",
                UserDataPreserved = "기존 로그인 정보, 계정 연결, 프리셋 및 사용자 데이터는 설치 폴더 밖에 보존됩니다.",
                SetupIntegrityFailed = "설치 패키지 무결성 확인에 실패했습니다.",
                LaunchFailed = "설치는 완료되었지만 BraroTec를 자동으로 실행하지 못했습니다.",
                MaintenanceEyebrow = "설치 유지 관리",
                ReinstallPageTitle = "재설치",
                UpdatePageTitle = "업데이트",
                VersionCheckPageTitle = "버전 확인",
                AlreadyInstalledHeading = "BraroTec for Zenviza {0}이\r\n이미 설치되어 있습니다.",
                AlreadyInstalledBody = "프로그램 파일을 재설치하거나 프로그램을 제거할 수 있습니다.\r\n로그인 정보와 사용자 데이터는 유지됩니다.",
                UpdateHeading = "BraroTec for Zenviza를\r\n{0} 버전으로 업데이트합니다.",
                UpdateBody = "현재 설치된 버전을 새 버전으로 안전하게 교체합니다.\r\n로그인 정보와 사용자 데이터는 유지됩니다.",
                DowngradeHeading = "더 최신 버전의 BraroTec for Zenviza가 이미 설치되어 있습니다",
                DowngradeBody = "현재 설치된 버전보다 오래된 설치 파일은 사용할 수 없습니다.\r\n기존 프로그램과 사용자 데이터는 변경되지 않습니다.",
                UnknownVersionHeading = "설치된 BraroTec for Zenviza의 버전을 확인할 수 없습니다",
                UnknownVersionBody = "안전한 설치를 위해 Windows의 설치된 앱에서 기존 프로그램을 제거한 뒤 이 설치 파일을 다시 실행하세요.\r\n사용자 데이터는 제거되지 않습니다.",
                CurrentInstallInfoTitle = "현재 설치 정보",
                InstalledVersionLabel = "설치된 버전",
                SetupVersionLabel = "설치 파일 버전",
                UnknownVersionLabel = "확인할 수 없음",
                ReinstallButton = "재설치",
                UninstallButton = "프로그램 제거",
                UpdateButton = "업데이트",
                CloseButton = "닫기",
                ReinstallOptionsHeading = "재설치 옵션",
                ReinstallOptionsBody = "설치 위치와 바로가기 옵션을 확인하세요. 프로그램 파일만 안전하게 재설치되며 사용자 데이터는 유지됩니다.",
                UpdateOptionsHeading = "업데이트 옵션",
                UpdateOptionsBody = "설치 위치와 바로가기 옵션을 확인하세요. 새 버전으로 안전하게 업데이트되며 사용자 데이터는 유지됩니다.",
                ReinstallReadyHeading = "재설치 준비 완료",
                ReinstallReadyBody = "아래 선택 내용을 확인한 뒤 재설치를 누르세요.",
                UpdateReadyHeading = "업데이트 준비 완료",
                UpdateReadyBody = "아래 선택 내용을 확인한 뒤 업데이트를 누르세요.",
                ReinstallProgressHeading = "BraroTec for Zenviza 재설치 중",
                ReinstallProgressBody = "프로그램 파일을 확인하고 안전하게 재설치하고 있습니다. 완료될 때까지 잠시 기다려 주세요.",
                UpdateProgressHeading = "BraroTec for Zenviza 업데이트 중",
                UpdateProgressBody = "새 프로그램 파일을 확인하고 안전하게 업데이트하고 있습니다. 완료될 때까지 잠시 기다려 주세요.",
                ReinstallFinishHeading = "재설치가 완료되었습니다",
                ReinstallFinishBody = "BraroTec for Zenviza를 정상적으로 재설치했습니다. 마침을 누르면 설치 마법사가 종료됩니다.",
                UpdateFinishHeading = "업데이트가 완료되었습니다",
                UpdateFinishBody = "BraroTec for Zenviza를 정상적으로 업데이트했습니다. 마침을 누르면 설치 마법사가 종료됩니다.",
                ReinstallPreparing = "재설치할 기존 프로그램 상태와 실행 환경을 확인하고 있습니다.",
                ReinstallInstalling = "프로그램 파일을 재설치하고 있습니다.",
                ReinstallFinalizing = "바로가기와 Windows 설치 정보를 갱신하고 있습니다.",
                ReinstallCompleted = "재설치가 완료되었습니다.",
                UpdatePreparing = "업데이트할 기존 프로그램 상태와 실행 환경을 확인하고 있습니다.",
                UpdateInstalling = "새 프로그램 파일로 업데이트하고 있습니다.",
                UpdateFinalizing = "바로가기와 Windows 설치 정보를 갱신하고 있습니다.",
                UpdateCompleted = "업데이트가 완료되었습니다.",
                UninstallerMissing = "설치된 제거 프로그램을 찾을 수 없습니다."
            };
        }

        /// <summary>
        /// The English table. Some bodies quote a button caption, so the two must change together.
        /// ReadyBody names InstallButton, ReinstallReadyBody names ReinstallButton and
        /// UpdateReadyBody names UpdateButton. FinishBody and the reinstall and update finish
        /// bodies name FinishButton, and OptionsBody names the Browse button. The same pairing
        /// holds in each table that quotes captions.
        /// </summary>
        private static LocalizedText English()
        {
            // AlreadyInstalledHeading and UpdateHeading each hold one {0} composite-format slot
            // for the version. Every translation must keep exactly one {0}, placed where its
            // grammar needs it. Several texts carry explicit "\r\n" breaks that decide where a
            // heading or body wraps, and the translations place their own.
            return new LocalizedText
            {
                WindowTitle = "BraroTec — Zenviza Setup",
                Heading = "BraroTec — Zenviza",
                Subtitle = "Windows 64-bit setup",
                SecurityEyebrow = "Secure Windows setup",
                ScopeBadge = "Windows 64-bit  ·  All users",
                ProgressPolicy = "SHA-256 verification  ·  safe replacement  ·  automatic rollback",
                LanguageWindowTitle = "BraroTec — Zenviza Setup Language",
                LanguageEyebrow = "SETUP LANGUAGE",
                LanguageHeading = "Choose setup language",
                LanguageInstruction = "Select the language used by Setup and the first BraroTec launch.",
                LanguageHandoff = "The first sign-in screen after installation, reinstallation or update will use this language.",
                ContinueButton = "Continue",
                WelcomeHeading = "Welcome to BraroTec — Zenviza Setup",
                WelcomeBody = "This wizard installs BraroTec — Zenviza in the standard Windows program location.\r\n\r\nWe recommend closing any running BraroTec window before continuing.",
                OptionsHeading = "Installation options",
                OptionsBody = "Review the installation location or change it with Browse. Program files and user data remain separated.",
                ReadyHeading = "Ready to install",
                ReadyBody = "Review the selections below, then click Install.",
                ProgressHeading = "Installing BraroTec — Zenviza",
                ProgressBody = "Setup is verifying and safely installing the program files. Please wait until it finishes.",
                FinishHeading = "Installation completed",
                FinishBody = "BraroTec — Zenviza was installed successfully. Click Finish to close Setup.",
                VersionLabel = "Product version",
                InstallLocationLabel = "Install location",
                BrowseButton = "Browse...",
                BrowseDialogTitle = "Select the BraroTec — Zenviza installation folder.",
                InvalidInstallLocation = "The selected installation location cannot be used. Select a dedicated BraroTec folder on a local drive.",
                LanguageLabel = "Application display language",
                DesktopShortcutLabel = "Create a desktop shortcut icon",
                DesktopSummaryLabel = "Desktop shortcut",
                SummarySeparator = ": ",
                LaunchLabel = "Launch BraroTec — Zenviza",
                InternalWarning = "Unsigned internal validation status is recorded only in the internal build report.",
                BackButton = "< Back",
                NextButton = "Next >",
                InstallButton = "Install",
                CancelButton = "Cancel",
                FinishButton = "Finish",
                DesktopEnabled = "Create",
                DesktopDisabled = "Do not create",
                Installing = "Installing program files.",
                Verifying = "Verifying the embedded package and file integrity.",
                Preparing = "Checking the current installation and runtime state.",
                Finalizing = "Creating shortcuts and Windows installation metadata.",
                Completed = "Installation completed.",
                InstallSuccess = "BraroTec — Zenviza was installed successfully.",
                InstallFailed = "Installation could not be completed.",
                FatalMessage = "The setup program could not start or complete.",
                AppRunning = "BraroTec is currently running.",
                CloseAppInstruction = "Close BraroTec completely and run the installer again.",
                UserDataPreserved = "Existing login state, connected accounts, presets, and user data remain outside the program folder.",
                SetupIntegrityFailed = "Setup package integrity verification failed.",
                LaunchFailed = "Setup completed, but BraroTec could not be launched automatically.",
                MaintenanceEyebrow = "INSTALLATION MAINTENANCE",
                ReinstallPageTitle = "Reinstall",
                UpdatePageTitle = "Update",
                VersionCheckPageTitle = "Version check",
                AlreadyInstalledHeading = "BraroTec for Zenviza {0}\r\nis already installed.",
                AlreadyInstalledBody = "You can reinstall the program files or uninstall the program.\r\nLogin state and user data will be preserved.",
                UpdateHeading = "Update BraroTec for Zenviza to {0}",
                UpdateBody = "The installed version will be safely replaced with the new version.\r\nLogin state and user data will be preserved.",
                DowngradeHeading = "A newer version of BraroTec for Zenviza is already installed",
                DowngradeBody = "This older setup file cannot replace the currently installed version.\r\nThe installed program and user data will not be changed.",
                UnknownVersionHeading = "The installed BraroTec for Zenviza version could not be identified",
                UnknownVersionBody = "For a safe installation, uninstall the existing program from Windows Installed apps, then run this setup file again.\r\nUser data will not be removed.",
                CurrentInstallInfoTitle = "Current installation",
                InstalledVersionLabel = "Installed version",
                SetupVersionLabel = "Setup file version",
                UnknownVersionLabel = "Unknown",
                ReinstallButton = "Reinstall",
                UninstallButton = "Uninstall",
                UpdateButton = "Update",
                CloseButton = "Close",
                ReinstallOptionsHeading = "Reinstallation options",
                ReinstallOptionsBody = "Review the installation location and shortcut options. Only program files are safely reinstalled; user data is preserved.",
                UpdateOptionsHeading = "Update options",
                UpdateOptionsBody = "Review the installation location and shortcut options. The program is safely updated; user data is preserved.",
                ReinstallReadyHeading = "Ready to reinstall",
                ReinstallReadyBody = "Review the selections below, then click Reinstall.",
                UpdateReadyHeading = "Ready to update",
                UpdateReadyBody = "Review the selections below, then click Update.",
                ReinstallProgressHeading = "Reinstalling BraroTec for Zenviza",
                ReinstallProgressBody = "Setup is verifying and safely reinstalling the program files. Please wait until it finishes.",
                UpdateProgressHeading = "Updating BraroTec for Zenviza",
                UpdateProgressBody = "Setup is verifying and safely updating the program files. Please wait until it finishes.",
                ReinstallFinishHeading = "Reinstallation completed",
                ReinstallFinishBody = "BraroTec for Zenviza was reinstalled successfully. Click Finish to close Setup.",
                UpdateFinishHeading = "Update completed",
                UpdateFinishBody = "BraroTec for Zenviza was updated successfully. Click Finish to close Setup.",
                ReinstallPreparing = "Checking the existing program and runtime state for reinstallation.",
                ReinstallInstalling = "Reinstalling program files.",
                ReinstallFinalizing = "Refreshing shortcuts and Windows installation metadata.",
                ReinstallCompleted = "Reinstallation completed.",
                UpdatePreparing = "Checking the existing program and runtime state for update.",
                UpdateInstalling = "Updating to the new program files.",
                UpdateFinalizing = "Refreshing shortcuts and Windows installation metadata.",
                UpdateCompleted = "Update completed.",
                UninstallerMissing = "The installed uninstaller could not be found."
            };
        }

        /// <summary>
        /// Button captions are quoted in « » guillemets, for example «Установить» for InstallButton
        /// and «Готово» for FinishButton. Renaming either button means editing those bodies too.
        /// ScopeBadge and ProgressPolicy use single spaces around the middle dot, where other
        /// tables use two.
        /// </summary>
        private static LocalizedText Russian()
        {
            // Uses the form with "for" in the product name throughout, except in Heading. The
            // completion texts use masculine short participles such as "установлен",
            // "переустановлен" and "обновлён", which agree with that name. AlreadyInstalledHeading
            // ends without a full stop, unlike the English text.
            return new LocalizedText
            {
                WindowTitle = "Установка BraroTec for Zenviza",
                Heading = "BraroTec — Zenviza",
                Subtitle = "Установка для 64-разрядной Windows",
                SecurityEyebrow = "Безопасная установка",
                ScopeBadge = "Windows x64 · Все пользователи",
                ProgressPolicy = "Проверка SHA-256 · Безопасная замена · Автоматический откат",
                LanguageWindowTitle = "Выбор языка BraroTec for Zenviza",
                LanguageEyebrow = "ЯЗЫК УСТАНОВКИ",
                LanguageHeading = "Выберите язык",
                LanguageInstruction = "На этом языке откроются мастер установки и BraroTec при первом запуске.",
                LanguageHandoff = "После установки, переустановки или обновления окно входа откроется на выбранном языке.",
                ContinueButton = "Продолжить",
                WelcomeHeading = "Установка BraroTec for Zenviza",
                WelcomeBody = "Мастер установит BraroTec for Zenviza в стандартную папку программ Windows.\r\n\r\nПеред продолжением закройте все окна BraroTec.",
                OptionsHeading = "Параметры установки",
                OptionsBody = "Проверьте папку установки. Чтобы выбрать другую, нажмите «Обзор». Пользовательские данные хранятся отдельно от программы.",
                ReadyHeading = "Всё готово к установке",
                ReadyBody = "Проверьте параметры и нажмите «Установить».",
                ProgressHeading = "Установка BraroTec for Zenviza",
                ProgressBody = "Мастер проверяет и устанавливает файлы программы. Дождитесь завершения.",
                FinishHeading = "Установка завершена",
                FinishBody = "BraroTec for Zenviza установлен. Нажмите «Готово», чтобы закрыть мастер.",
                VersionLabel = "Версия программы",
                InstallLocationLabel = "Папка установки",
                BrowseButton = "Обзор…",
                BrowseDialogTitle = "Выберите папку установки BraroTec for Zenviza",
                InvalidInstallLocation = "Эта папка не подходит для установки. Выберите отдельную папку для BraroTec на локальном диске.",
                LanguageLabel = "Язык приложения",
                DesktopShortcutLabel = "Создать ярлык на рабочем столе",
                DesktopSummaryLabel = "Ярлык на рабочем столе",
                SummarySeparator = ": ",
                LaunchLabel = "Запустить BraroTec for Zenviza",
                InternalWarning = "Сведения об отсутствии подписи у проверочной сборки указываются только во внутреннем отчёте.",
                BackButton = "< Назад",
                NextButton = "Далее >",
                InstallButton = "Установить",
                CancelButton = "Отмена",
                FinishButton = "Готово",
                DesktopEnabled = "Создать",
                DesktopDisabled = "Не создавать",
                Installing = "Установка файлов программы.",
                Verifying = "Проверка встроенного пакета и целостности файлов.",
                Preparing = "Проверка установленной версии и среды выполнения.",
                Finalizing = "Создание ярлыков и регистрация программы в Windows.",
                Completed = "Установка завершена.",
                InstallSuccess = "BraroTec for Zenviza установлен.",
                InstallFailed = "Не удалось завершить установку.",
                FatalMessage = "Не удалось запустить мастер или завершить установку.",
                AppRunning = "BraroTec сейчас работает.",
                CloseAppInstruction = "Полностью закройте BraroTec и снова запустите мастер установки.",
                UserDataPreserved = "Сеанс входа, подключённые аккаунты, пресеты и пользовательские данные хранятся отдельно от файлов программы.",
                SetupIntegrityFailed = "Пакет установки не прошёл проверку целостности.",
                LaunchFailed = "Установка завершена. Не удалось автоматически запустить BraroTec.",
                MaintenanceEyebrow = "УПРАВЛЕНИЕ УСТАНОВКОЙ",
                ReinstallPageTitle = "Переустановка",
                UpdatePageTitle = "Обновление",
                VersionCheckPageTitle = "Проверка версии",
                AlreadyInstalledHeading = "BraroTec for Zenviza {0}\r\nуже установлен",
                AlreadyInstalledBody = "Вы можете переустановить или удалить программу.\r\nСеанс входа и пользовательские данные сохранятся.",
                UpdateHeading = "Обновление BraroTec for Zenviza до версии {0}",
                UpdateBody = "Мастер заменит установленную версию новой.\r\nСеанс входа и пользовательские данные сохранятся.",
                DowngradeHeading = "Уже установлена более новая версия BraroTec for Zenviza",
                DowngradeBody = "Версия в этом установщике старше установленной.\r\nПрограмма и пользовательские данные останутся без изменений.",
                UnknownVersionHeading = "Не удалось определить установленную версию BraroTec for Zenviza",
                UnknownVersionBody = "Удалите программу в разделе Windows «Установленные приложения» и запустите мастер снова.\r\nПользовательские данные сохранятся.",
                CurrentInstallInfoTitle = "Установленная программа",
                InstalledVersionLabel = "Установленная версия",
                SetupVersionLabel = "Версия установщика",
                UnknownVersionLabel = "Неизвестна",
                ReinstallButton = "Переустановить",
                UninstallButton = "Удалить",
                UpdateButton = "Обновить",
                CloseButton = "Закрыть",
                ReinstallOptionsHeading = "Параметры переустановки",
                ReinstallOptionsBody = "Проверьте папку установки и параметры ярлыка. Мастер переустановит файлы программы. Пользовательские данные сохранятся.",
                UpdateOptionsHeading = "Параметры обновления",
                UpdateOptionsBody = "Проверьте папку установки и параметры ярлыка. Мастер обновит программу и сохранит пользовательские данные.",
                ReinstallReadyHeading = "Всё готово к переустановке",
                ReinstallReadyBody = "Проверьте параметры и нажмите «Переустановить».",
                UpdateReadyHeading = "Всё готово к обновлению",
                UpdateReadyBody = "Проверьте параметры и нажмите «Обновить».",
                ReinstallProgressHeading = "Переустановка BraroTec for Zenviza",
                ReinstallProgressBody = "Мастер проверяет и переустанавливает файлы программы. Дождитесь завершения.",
                UpdateProgressHeading = "Обновление BraroTec for Zenviza",
                UpdateProgressBody = "Мастер проверяет и обновляет файлы программы. Дождитесь завершения.",
                ReinstallFinishHeading = "Переустановка завершена",
                ReinstallFinishBody = "BraroTec for Zenviza переустановлен. Нажмите «Готово», чтобы закрыть мастер.",
                UpdateFinishHeading = "Обновление завершено",
                UpdateFinishBody = "BraroTec for Zenviza обновлён. Нажмите «Готово», чтобы закрыть мастер.",
                ReinstallPreparing = "Проверка программы и среды выполнения перед переустановкой.",
                ReinstallInstalling = "Переустановка файлов программы.",
                ReinstallFinalizing = "Обновление ярлыков и сведений об установке в Windows.",
                ReinstallCompleted = "Переустановка завершена.",
                UpdatePreparing = "Проверка программы и среды выполнения перед обновлением.",
                UpdateInstalling = "Установка новых файлов программы.",
                UpdateFinalizing = "Обновление ярлыков и сведений об установке в Windows.",
                UpdateCompleted = "Обновление завершено.",
                UninstallerMissing = "Не удалось найти средство удаления программы."
            };
        }

        /// <summary>
        /// ContinueButton and NextButton share the caption "Tiếp tục", and Back and Next carry no
        /// arrow markers. The ready bodies here do not quote button captions, so renaming a button
        /// in this table needs no body change.
        /// </summary>
        private static LocalizedText Vietnamese()
        {
            // This table is shorter than the others and leaves several details out. ScopeBadge has
            // no platform, ProgressPolicy names no hash, UpdateHeading omits the product name, and
            // the finish bodies mention user data instead of a button. WindowTitle uses the
            // em-dash form of the name, while most other texts here use the form with "for".
            return new LocalizedText
            {
                WindowTitle = "Cài đặt BraroTec — Zenviza",
                Heading = "BraroTec — Zenviza",
                Subtitle = "Cài đặt cho Windows",
                SecurityEyebrow = "CÀI ĐẶT BRAROTEC",
                ScopeBadge = "MỌI NGƯỜI DÙNG",
                ProgressPolicy = "Giữ nguyên dữ liệu người dùng",
                LanguageWindowTitle = "Chọn ngôn ngữ",
                LanguageEyebrow = "NGÔN NGỮ CÀI ĐẶT",
                LanguageHeading = "Chọn ngôn ngữ",
                LanguageInstruction = "Chọn ngôn ngữ cho trình cài đặt.",
                LanguageHandoff = "Màn hình đăng nhập đầu tiên sau khi cài đặt, cài lại hoặc cập nhật sẽ dùng ngôn ngữ đã chọn.",
                ContinueButton = "Tiếp tục",
                WelcomeHeading = "Chào mừng bạn",
                WelcomeBody = "Trình hướng dẫn sẽ cài đặt BraroTec for Zenviza trên máy tính này.",
                OptionsHeading = "Tùy chọn cài đặt",
                OptionsBody = "Chọn nơi cài đặt và lối tắt trên màn hình.",
                ReadyHeading = "Sẵn sàng cài đặt",
                ReadyBody = "Kiểm tra thông tin bên dưới trước khi tiếp tục.",
                ProgressHeading = "Đang cài đặt",
                ProgressBody = "Vui lòng đợi trong khi chương trình được cài đặt.",
                FinishHeading = "Cài đặt hoàn tất",
                FinishBody = "BraroTec for Zenviza đã sẵn sàng.",
                VersionLabel = "Phiên bản",
                InstallLocationLabel = "Thư mục cài đặt",
                BrowseButton = "Chọn thư mục",
                BrowseDialogTitle = "Chọn thư mục cài đặt",
                InvalidInstallLocation = "Không thể dùng thư mục này. Hãy chọn thư mục hợp lệ trên ổ đĩa cục bộ.",
                LanguageLabel = "Ngôn ngữ",
                DesktopShortcutLabel = "Tạo lối tắt trên màn hình",
                DesktopSummaryLabel = "Lối tắt trên màn hình",
                SummarySeparator = ": ",
                LaunchLabel = "Mở BraroTec sau khi cài đặt",
                InternalWarning = "Bản thử nghiệm nội bộ chưa có chữ ký số.",
                BackButton = "Quay lại",
                NextButton = "Tiếp tục",
                InstallButton = "Cài đặt",
                CancelButton = "Hủy",
                FinishButton = "Hoàn tất",
                DesktopEnabled = "Có",
                DesktopDisabled = "Không",
                Installing = "Đang cài đặt tệp chương trình.",
                Verifying = "Đang kiểm tra tính toàn vẹn của tệp.",
                Preparing = "Đang chuẩn bị cài đặt.",
                Finalizing = "Đang hoàn tất cài đặt.",
                Completed = "Cài đặt hoàn tất.",
                InstallSuccess = "Đã cài đặt BraroTec for Zenviza.",
                InstallFailed = "Không thể hoàn tất cài đặt.",
                FatalMessage = "Không thể khởi động trình cài đặt.",
                AppRunning = "BraroTec đang chạy.",
                CloseAppInstruction = "Đóng hoàn toàn BraroTec rồi thử lại.",
                UserDataPreserved = "Dữ liệu người dùng được giữ nguyên.",
                SetupIntegrityFailed = "Không thể xác minh tính toàn vẹn của gói cài đặt.",
                LaunchFailed = "Không thể mở BraroTec. Hãy mở chương trình bằng lối tắt.",
                MaintenanceEyebrow = "BẢO TRÌ BRAROTEC",
                ReinstallPageTitle = "Cài đặt lại",
                UpdatePageTitle = "Cập nhật",
                VersionCheckPageTitle = "Kiểm tra phiên bản",
                AlreadyInstalledHeading = "BraroTec for Zenviza {0}\r\nđã được cài đặt",
                AlreadyInstalledBody = "Bạn có thể cài lại hoặc gỡ chương trình. Dữ liệu người dùng được giữ nguyên.",
                UpdateHeading = "Cập nhật lên phiên bản {0}",
                UpdateBody = "Cài phiên bản mới và giữ nguyên dữ liệu người dùng.",
                DowngradeHeading = "Không thể cài phiên bản cũ hơn",
                DowngradeBody = "Máy tính đã có phiên bản mới hơn. Hãy dùng gói cài đặt phù hợp.",
                UnknownVersionHeading = "Cần kiểm tra phiên bản",
                UnknownVersionBody = "Không xác định được phiên bản đang cài. Hãy đóng trình cài đặt và kiểm tra trước khi tiếp tục.",
                CurrentInstallInfoTitle = "Thông tin cài đặt",
                InstalledVersionLabel = "Phiên bản hiện tại",
                SetupVersionLabel = "Phiên bản gói cài",
                UnknownVersionLabel = "Chưa xác định",
                ReinstallButton = "Cài lại",
                UninstallButton = "Gỡ cài đặt",
                UpdateButton = "Cập nhật",
                CloseButton = "Đóng",
                ReinstallOptionsHeading = "Tùy chọn cài lại",
                ReinstallOptionsBody = "Kiểm tra nơi cài đặt và tùy chọn lối tắt. Dữ liệu người dùng được giữ nguyên.",
                UpdateOptionsHeading = "Tùy chọn cập nhật",
                UpdateOptionsBody = "Kiểm tra nơi cài đặt và tùy chọn lối tắt. Dữ liệu người dùng được giữ nguyên.",
                ReinstallReadyHeading = "Sẵn sàng cài lại",
                ReinstallReadyBody = "Kiểm tra thông tin bên dưới trước khi cài lại.",
                UpdateReadyHeading = "Sẵn sàng cập nhật",
                UpdateReadyBody = "Kiểm tra thông tin bên dưới trước khi cập nhật.",
                ReinstallProgressHeading = "Đang cài lại",
                ReinstallProgressBody = "Vui lòng đợi trong khi tệp chương trình được thay thế.",
                UpdateProgressHeading = "Đang cập nhật",
                UpdateProgressBody = "Vui lòng đợi trong khi phiên bản mới được cài đặt.",
                ReinstallFinishHeading = "Cài lại hoàn tất",
                ReinstallFinishBody = "BraroTec for Zenviza đã được cài lại. Dữ liệu người dùng được giữ nguyên.",
                UpdateFinishHeading = "Cập nhật hoàn tất",
                UpdateFinishBody = "BraroTec for Zenviza đã được cập nhật. Dữ liệu người dùng được giữ nguyên.",
                ReinstallPreparing = "Đang chuẩn bị cài lại.",
                ReinstallInstalling = "Đang cài lại tệp chương trình.",
                ReinstallFinalizing = "Đang hoàn tất cài lại.",
                ReinstallCompleted = "Cài lại hoàn tất.",
                UpdatePreparing = "Đang chuẩn bị cập nhật.",
                UpdateInstalling = "Đang cài đặt bản cập nhật.",
                UpdateFinalizing = "Đang hoàn tất cập nhật.",
                UpdateCompleted = "Cập nhật hoàn tất.",
                UninstallerMissing = "Không tìm thấy chương trình gỡ cài đặt."
            };
        }

        /// <summary>
        /// Captions are quoted in full-width brackets ［］, including the exact "参照..." of
        /// BrowseButton inside OptionsBody, so the two must stay identical. In
        /// AlreadyInstalledHeading, {0} is followed by the particle は, and in UpdateHeading by に.
        /// </summary>
        private static LocalizedText Japanese()
        {
            // ScopeBadge writes "64ビット" without a space, while Subtitle writes "64 ビット" with one.
            // The full-width brackets ［］ enclose ASCII dots in the BrowseButton quote.
            // SummarySeparator matches the Chinese table's full-width colon, and UpdatePageTitle
            // and UpdateButton share the text "アップデート".
            return new LocalizedText
            {
                WindowTitle = "BraroTec — Zenviza セットアップ",
                Heading = "BraroTec — Zenviza",
                Subtitle = "Windows 64 ビット セットアップ",
                SecurityEyebrow = "安全な Windows セットアップ",
                ScopeBadge = "Windows 64ビット  ·  すべてのユーザー",
                ProgressPolicy = "SHA-256 検証  ·  安全な置換  ·  自動復元",
                LanguageWindowTitle = "BraroTec — Zenviza セットアップ言語",
                LanguageEyebrow = "セットアップ言語",
                LanguageHeading = "セットアップ言語を選択",
                LanguageInstruction = "セットアップと BraroTec の初回起動で使用する言語を選択します。",
                LanguageHandoff = "インストール、再インストール、更新後の最初のログイン画面に、選択した言語が適用されます。",
                ContinueButton = "続行",
                WelcomeHeading = "BraroTec — Zenviza セットアップへようこそ",
                WelcomeBody = "このウィザードは、BraroTec — Zenviza を Windows の標準プログラム領域にインストールします。\r\n\r\n続行する前に、実行中の BraroTec を終了することをおすすめします。",
                OptionsHeading = "インストールオプション",
                OptionsBody = "インストール先を確認するか、［参照...］で変更してください。プログラムファイルとユーザーデータは分離して保持されます。",
                ReadyHeading = "インストールの準備ができました",
                ReadyBody = "以下の内容を確認してから、［インストール］をクリックしてください。",
                ProgressHeading = "BraroTec — Zenviza をインストールしています",
                ProgressBody = "プログラムファイルを確認し、安全にインストールしています。完了するまでお待ちください。",
                FinishHeading = "インストールが完了しました",
                FinishBody = "BraroTec — Zenviza を正常にインストールしました。［完了］をクリックしてセットアップを終了してください。",
                VersionLabel = "製品バージョン",
                InstallLocationLabel = "インストール先",
                BrowseButton = "参照...",
                BrowseDialogTitle = "BraroTec — Zenviza のインストール先フォルダーを選択してください。",
                InvalidInstallLocation = "選択したインストール先は使用できません。ローカルドライブ上の BraroTec 専用フォルダーを選択してください。",
                LanguageLabel = "アプリの表示言語",
                DesktopShortcutLabel = "デスクトップにショートカットアイコンを作成",
                DesktopSummaryLabel = "デスクトップショートカット",
                SummarySeparator = "：",
                LaunchLabel = "BraroTec — Zenviza を起動",
                InternalWarning = "コード署名前の内部検証状態は、内部ビルドレポートにのみ記録されます。",
                BackButton = "< 戻る",
                NextButton = "次へ >",
                InstallButton = "インストール",
                CancelButton = "キャンセル",
                FinishButton = "完了",
                DesktopEnabled = "作成",
                DesktopDisabled = "作成しない",
                Installing = "プログラムファイルをインストールしています。",
                Verifying = "内蔵パッケージとファイル整合性を確認しています。",
                Preparing = "既存のインストール状態と実行環境を確認しています。",
                Finalizing = "ショートカットと Windows のインストール情報を構成しています。",
                Completed = "インストールが完了しました。",
                InstallSuccess = "BraroTec — Zenviza のインストールが完了しました。",
                InstallFailed = "インストールを完了できませんでした。",
                FatalMessage = "セットアップを開始または完了できませんでした。",
                AppRunning = "BraroTec は現在実行中です。",
                CloseAppInstruction = "BraroTec を完全に終了してから、もう一度インストーラーを実行してください。",
                UserDataPreserved = "既存のログイン情報、接続アカウント、プリセット、ユーザーデータはプログラムフォルダー外に保持されます。",
                SetupIntegrityFailed = "セットアップパッケージの整合性確認に失敗しました。",
                LaunchFailed = "インストールは完了しましたが、BraroTec を自動起動できませんでした。",
                MaintenanceEyebrow = "インストールのメンテナンス",
                ReinstallPageTitle = "再インストール",
                UpdatePageTitle = "アップデート",
                VersionCheckPageTitle = "バージョン確認",
                AlreadyInstalledHeading = "BraroTec for Zenviza {0} は\r\nすでにインストールされています。",
                AlreadyInstalledBody = "プログラムファイルを再インストールするか、プログラムをアンインストールできます。\r\nログイン情報とユーザーデータは保持されます。",
                UpdateHeading = "BraroTec for Zenviza を {0} にアップデートします",
                UpdateBody = "インストール済みのバージョンを新しいバージョンへ安全に置き換えます。\r\nログイン情報とユーザーデータは保持されます。",
                DowngradeHeading = "より新しい BraroTec for Zenviza がすでにインストールされています",
                DowngradeBody = "現在のバージョンより古いセットアップファイルは使用できません。\r\nインストール済みのプログラムとユーザーデータは変更されません。",
                UnknownVersionHeading = "インストール済みの BraroTec for Zenviza のバージョンを確認できません",
                UnknownVersionBody = "安全にインストールするため、Windows の［インストールされているアプリ］から既存プログラムをアンインストールしてから、このセットアップを再実行してください。\r\nユーザーデータは削除されません。",
                CurrentInstallInfoTitle = "現在のインストール情報",
                InstalledVersionLabel = "インストール済みバージョン",
                SetupVersionLabel = "セットアップファイルのバージョン",
                UnknownVersionLabel = "確認できません",
                ReinstallButton = "再インストール",
                UninstallButton = "アンインストール",
                UpdateButton = "アップデート",
                CloseButton = "閉じる",
                ReinstallOptionsHeading = "再インストールオプション",
                ReinstallOptionsBody = "インストール先とショートカットの設定を確認してください。プログラムファイルのみを安全に再インストールし、ユーザーデータは保持します。",
                UpdateOptionsHeading = "アップデートオプション",
                UpdateOptionsBody = "インストール先とショートカットの設定を確認してください。新しいバージョンへ安全にアップデートし、ユーザーデータは保持します。",
                ReinstallReadyHeading = "再インストールの準備ができました",
                ReinstallReadyBody = "以下の内容を確認してから、［再インストール］をクリックしてください。",
                UpdateReadyHeading = "アップデートの準備ができました",
                UpdateReadyBody = "以下の内容を確認してから、［アップデート］をクリックしてください。",
                ReinstallProgressHeading = "BraroTec for Zenviza を再インストールしています",
                ReinstallProgressBody = "プログラムファイルを確認し、安全に再インストールしています。完了するまでお待ちください。",
                UpdateProgressHeading = "BraroTec for Zenviza をアップデートしています",
                UpdateProgressBody = "新しいプログラムファイルを確認し、安全にアップデートしています。完了するまでお待ちください。",
                ReinstallFinishHeading = "再インストールが完了しました",
                ReinstallFinishBody = "BraroTec for Zenviza を正常に再インストールしました。［完了］をクリックしてセットアップを終了してください。",
                UpdateFinishHeading = "アップデートが完了しました",
                UpdateFinishBody = "BraroTec for Zenviza を正常にアップデートしました。［完了］をクリックしてセットアップを終了してください。",
                ReinstallPreparing = "再インストールする既存プログラムと実行環境を確認しています。",
                ReinstallInstalling = "プログラムファイルを再インストールしています。",
                ReinstallFinalizing = "ショートカットと Windows のインストール情報を更新しています。",
                ReinstallCompleted = "再インストールが完了しました。",
                UpdatePreparing = "アップデートする既存プログラムと実行環境を確認しています。",
                UpdateInstalling = "新しいプログラムファイルへアップデートしています。",
                UpdateFinalizing = "ショートカットと Windows のインストール情報を更新しています。",
                UpdateCompleted = "アップデートが完了しました。",
                UninstallerMissing = "インストール済みのアンインストーラーが見つかりません。"
            };
        }
    }
}
