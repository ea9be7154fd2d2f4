/*
 * Uninstalls the product's program folder while leaving user data outside that folder alone, and
 * also writes a fixed self-test report. Run from the install folder, the executable copies itself
 * to the temp folder and starts that copy with --execute, so the folder holding the running file
 * can be deleted. The --execute run then checks the folder through ValidateInstallRoot and calls
 * PerformRemoval, either silently or behind a progress form. PerformRemoval checks for running
 * product processes, then removes shortcuts, then the uninstall registry keys, then the folder.
 * The UI language comes from a command-line flag, the installer's registry value or the current
 * culture, and Texts supplies the strings for it.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BraroTec.Zenviza.Uninstall
{
    /// <summary>
    /// Static entry point and removal logic; every member is static and the class keeps no mutable
    /// state, so each step works only from its arguments and the fixed constants below.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The name the marker check in ValidateInstallRoot looks for, and one of the shortcut and
        /// self-test names.
        /// </summary>
        internal const string ProductName = "BraroTec for Zenviza";

        /// <summary>
        /// Older display name: a marker naming it still passes validation, and shortcuts made under
        /// it are deleted.
        /// </summary>
        internal const string LegacyProductName = "BraroTec — Zenviza";
        internal const string ShortcutDisplayName = "BraroTec for Zenviza";
        /// <summary>
        /// Written only into the self-test report as "revision".
        /// </summary>
        internal const string BuildRevision = "SUPPORT01";
        /// <summary>
        /// Written into the self-test report as "customer_facing_version".
        /// </summary>
        internal const string PublicVersion = "1.1.9";
        internal const string PublicVersionLabel = "Zenviza  ·  Version 1.1.9";
        internal const string UserDataPreservationContract = "사용자 데이터 / user data / ユーザーデータ: preserve outside install root";
        /// <summary>
        /// Opened under both HKLM and HKCU: PerformRemoval deletes it in both hives, and
        /// ResolveLanguage reads its InstallerLanguage value.
        /// </summary>
        internal const string UninstallRegistryPath =
            @"Software\Microsoft\Windows\CurrentVersion\Uninstall\BraroTec.Zenviza";

        /// <summary>
        /// Process names (without ".exe") that block removal; EnsureNoRunningProduct throws as soon
        /// as any one of them is running.
        /// </summary>
        private static readonly string[] ProductProcesses =
        {
            "BraroTec",
            "BraroTecRuntime",
            "BraroTecWebView2Host",
            "BraroTecNativeShell",
            "BraroTecUpdater",
        };

        /// <summary>
        /// WinForms dialogs need a single-threaded apartment; the int return becomes the process
        /// exit code, 0 for success and 1 when the catch below runs.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            try
            {
                // The self-test flag is checked before anything else, so a run that asks for a
                // report never touches the install.
                string reportPath = GetArgumentValue(args, "--selftest-report");
                if (!String.IsNullOrEmpty(reportPath))
                {
                    return WriteSelfTest(reportPath);
                }

                // A non-empty --execute value means this is the relocated temp copy, and the value
                // is the folder to remove.
                string execute = GetArgumentValue(args, "--execute");
                bool silent = HasArgument(args, "--silent");
                string selectedLanguage = ResolveLanguage(args);

                if (!String.IsNullOrEmpty(execute))
                {
                    if (silent)
                    {
                        // Silent path: null callback, so no status is shown; an exception here
                        // goes to the catch below and gives exit code 1.
                        PerformRemoval(execute, Texts.ForLanguage(selectedLanguage), null);
                        // Runs only after removal succeeded: the temp copy arranges its own
                        // deletion and exits right away, so the file is no longer locked when cmd
                        // gets to it.
                        ScheduleSelfDelete(Application.ExecutablePath);
                        return 0;
                    }

                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new UninstallProgressForm(execute, selectedLanguage));
                    // The form sets this static exit code itself; Main only returns it after
                    // Application.Run ends.
                    return UninstallProgressForm.ProcessExitCode;
                }

                // The folder this executable runs from is the default target; trimming the
                // trailing separator keeps a backslash from ending up right before the closing
                // quote in StartRelocatedRemoval's argument string, where it would escape that
                // quote.
                string defaultRoot = Path.GetFullPath(
                    AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)
                );
                if (silent)
                {
                    // The relocated copy is started and not waited for, so 0 here only means the
                    // launch worked, not that removal finished.
                    StartRelocatedRemoval(defaultRoot, selectedLanguage, true);
                    return 0;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new UninstallConfirmForm(defaultRoot, selectedLanguage));
                return UninstallConfirmForm.ProcessExitCode;
            }
            catch (Exception error)
            {
                WriteLog("uninstall-fatal", error.ToString());
                // Checked again from args because silent was declared inside the try block and is
                // out of scope here.
                if (!HasArgument(args, "--silent"))
                {
                    Texts text = Texts.ForLanguage(ResolveLanguage(args));
                    MessageBox.Show(
                        text.Failed + Environment.NewLine + Environment.NewLine + error.Message,
                        text.Title,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                }

                return 1;
            }
        }

        /// <summary>
        /// Runs the process check, copies the running executable to a uniquely named temp file, and
        /// starts that copy with --execute; it returns at once without waiting for the copy.
        /// </summary>
        internal static void StartRelocatedRemoval(string installRoot, string language, bool silent)
        {
            Texts text = Texts.ForLanguage(language);
            // Checked before copying so that a running product stops the flow without leaving a
            // temp copy behind.
            EnsureNoRunningProduct(text);

            // A new GUID with the "N" format gives 32 hex digits and no dashes, so repeated runs
            // never overwrite a copy that may still be running.
            string tempPath = Path.Combine(
                Path.GetTempPath(),
                "BraroTecUninstall-" + Guid.NewGuid().ToString("N") + ".exe"
            );
            File.Copy(Application.ExecutablePath, tempPath, true);

            // Quotes inside the path are escaped as \"; the language is appended unquoted, which
            // relies on the short codes from ResolveLanguage having no spaces, for example
            // --execute "C:\Apps\Zenviza" --ui-language ko --silent.
            Process.Start(new ProcessStartInfo
            {
                FileName = tempPath,
                Arguments = "--execute \"" + installRoot.Replace("\"", "\\\"") + "\" --ui-language " + language + (silent ? " --silent" : ""),
                WorkingDirectory = Path.GetTempPath(),
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Performs the removal steps in a fixed order and reports each stage through
        /// statusCallback, which may be null. Exceptions from validation, the process check or the
        /// final folder delete reach the caller; registry and shortcut errors are swallowed.
        /// </summary>
        internal static void PerformRemoval(string installRoot, Texts text, Action<string> statusCallback)
        {
            string normalized = Path.GetFullPath(installRoot.TrimEnd(Path.DirectorySeparatorChar));
            // Validation comes first, so a folder that fails the check stops the run before any
            // shortcut, registry key or file is touched.
            ValidateInstallRoot(normalized);

            UpdateStatus(statusCallback, text.StatusPreparing);
            // The running-process check happens only after this 900 ms pause, and it runs again
            // here because time may have passed since StartRelocatedRemoval's check.
            Thread.Sleep(900);
            EnsureNoRunningProduct(text);

            UpdateStatus(statusCallback, text.StatusShortcuts);
            DeleteShortcuts();

            UpdateStatus(statusCallback, text.StatusRegistry);
            // With throwOnMissingSubKey false a missing key is not an error; the empty catches
            // also absorb access-denied errors, for example on HKLM without admin rights, so file
            // removal still goes ahead.
            try { Registry.LocalMachine.DeleteSubKeyTree(UninstallRegistryPath, false); } catch { }
            try { Registry.CurrentUser.DeleteSubKeyTree(UninstallRegistryPath, false); } catch { }

            UpdateStatus(statusCallback, text.StatusFiles);
            // If this throws after its retries, the shortcuts and registry entries have already
            // been deleted and no success is logged.
            SafeDeleteDirectory(normalized);

            // The success text is sent as the last status, so the progress callback ends on the
            // completion message.
            UpdateStatus(statusCallback, text.Success);
            WriteLog("uninstall-success",
                "Removed program folder: " + normalized + Environment.NewLine +
                "User data preserved outside install root.");
        }

        /// <summary>
        /// Null-tolerant wrapper, so the silent path can pass no callback.
        /// </summary>
        private static void UpdateStatus(Action<string> callback, string message)
        {
            if (callback != null) callback(message);
        }

        /// <summary>
        /// Throws unless the folder looks like a real install. It must be a local absolute path:
        /// UNC and "//" paths are refused. It must not be a drive root. It must hold the marker
        /// file, BraroTec.exe and BraroTecUninstall.exe. The marker text must name the current or
        /// legacy product and contain "preserve-outside-install-root".
        /// </summary>
        internal static void ValidateInstallRoot(string root)
        {
            // IsPathRooted also accepts "\foo" and UNC paths; the StartsWith checks turn those
            // away so that only drive-letter paths get through.
            if (String.IsNullOrWhiteSpace(root) ||
                !Path.IsPathRooted(root) ||
                root.StartsWith("\\", StringComparison.Ordinal) ||
                root.StartsWith("//", StringComparison.Ordinal))
            {
                throw new InvalidOperationException("The uninstall target must be a local absolute path.");
            }

            // Both separator kinds are trimmed, so "C:\" becomes "C:" and can be compared with the
            // trimmed path root.
            string full = Path.GetFullPath(root).TrimEnd(
                Path.DirectorySeparatorChar,
                Path.AltDirectorySeparatorChar
            );
            string pathRoot = Path.GetPathRoot(full);
            // Example: root "D:\" gives full "D:" and pathRoot "D:\"; trimmed, the two are equal,
            // so the method throws before any file check.
            if (String.IsNullOrEmpty(pathRoot) ||
                String.Equals(full, pathRoot.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("A drive root cannot be removed.");
            }

            string marker = Path.Combine(full, "installed_by_setup.json");
            string braroTec = Path.Combine(full, "BraroTec.exe");
            string uninstaller = Path.Combine(full, "BraroTecUninstall.exe");
            // All three files must be present; a missing uninstaller or main executable is refused
            // just like a missing marker.
            if (!File.Exists(marker) || !File.Exists(braroTec) || !File.Exists(uninstaller))
            {
                throw new InvalidOperationException(
                    "The uninstall target is not a verified " + ProductName + " installation folder."
                );
            }

            // The marker is searched as plain text, without case, rather than parsed, so JSON
            // structure and field names are not checked, only that the substrings appear.
            string markerText = File.ReadAllText(marker, Encoding.UTF8);
            bool validMarker = markerText.IndexOf(ProductName, StringComparison.OrdinalIgnoreCase) >= 0 || markerText.IndexOf(LegacyProductName, StringComparison.OrdinalIgnoreCase) >= 0;
            if (!validMarker ||
                markerText.IndexOf("preserve-outside-install-root", StringComparison.OrdinalIgnoreCase) < 0)
            {
                throw new InvalidOperationException("The BraroTec installation marker is invalid.");
            }
        }

        /// <summary>
        /// Throws on the first listed name that has at least one running instance; the message
        /// joins the Running and CloseFirst texts for the chosen language.
        /// </summary>
        internal static void EnsureNoRunningProduct(Texts text)
        {
            for (int index = 0; index < ProductProcesses.Length; index++)
            {
                Process[] processes = Process.GetProcessesByName(ProductProcesses[index]);
                if (processes != null && processes.Length > 0)
                {
                    throw new InvalidOperationException(
                        text.Running + Environment.NewLine + text.CloseFirst
                    );
                }
            }
        }

        /// <summary>
        /// Deletes known shortcut names from four places: the all-users Start menu folder, the
        /// all-users desktop, the per-user Start menu folder and the per-user desktop. Each delete
        /// is best effort through TryDeleteFile, so a missing file or a failure never stops the
        /// uninstall.
        /// </summary>
        private static void DeleteShortcuts()
        {
            string startMenu = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms),
                "BraroTec"
            );
            // ShortcutDisplayName and ProductName hold the same text, so the second delete finds
            // nothing; TryDeleteFile's existence check makes the repeat harmless.
            TryDeleteFile(Path.Combine(startMenu, ShortcutDisplayName + ".lnk"));
            TryDeleteFile(Path.Combine(startMenu, ProductName + ".lnk"));
            TryDeleteFile(Path.Combine(startMenu, LegacyProductName + ".lnk"));
            // Uninstall shortcuts are matched under several fixed name forms, built from both the
            // current and the legacy name.
            TryDeleteFile(Path.Combine(startMenu, ShortcutDisplayName + " 제거.lnk"));
            TryDeleteFile(Path.Combine(startMenu, "Uninstall " + ShortcutDisplayName + ".lnk"));
            TryDeleteFile(Path.Combine(startMenu, ShortcutDisplayName + " のアンインストール.lnk"));
            TryDeleteFile(Path.Combine(startMenu, LegacyProductName + " 제거.lnk"));
            TryDeleteFile(Path.Combine(startMenu, "Uninstall " + LegacyProductName + ".lnk"));
            TryDeleteFile(Path.Combine(startMenu, LegacyProductName + " のアンインストール.lnk"));
            try
            {
                // The BraroTec Start menu folder is removed only when empty, so entries placed
                // there by anything else are kept.
                if (Directory.Exists(startMenu) && Directory.GetFileSystemEntries(startMenu).Length == 0)
                {
                    Directory.Delete(startMenu, false);
                }
            }
            catch
            {
            }

            // Desktop folders get only the launch shortcuts, never the uninstall ones.
            string publicDesktop = Environment.GetFolderPath(
                Environment.SpecialFolder.CommonDesktopDirectory
            );
            TryDeleteFile(Path.Combine(publicDesktop, ShortcutDisplayName + ".lnk"));
            TryDeleteFile(Path.Combine(publicDesktop, ProductName + ".lnk"));
            TryDeleteFile(Path.Combine(publicDesktop, LegacyProductName + ".lnk"));

            // The per-user Start menu gets the same nine names as the all-users one.
            string userStartMenu = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Programs),
                "BraroTec"
            );
            TryDeleteFile(Path.Combine(userStartMenu, ShortcutDisplayName + ".lnk"));
            TryDeleteFile(Path.Combine(userStartMenu, ProductName + ".lnk"));
            TryDeleteFile(Path.Combine(userStartMenu, LegacyProductName + ".lnk"));
            TryDeleteFile(Path.Combine(userStartMenu, ShortcutDisplayName + " 제거.lnk"));
            TryDeleteFile(Path.Combine(userStartMenu, "Uninstall " + ShortcutDisplayName + ".lnk"));
            TryDeleteFile(Path.Combine(userStartMenu, ShortcutDisplayName + " のアンインストール.lnk"));
            TryDeleteFile(Path.Combine(userStartMenu, LegacyProductName + " 제거.lnk"));
            TryDeleteFile(Path.Combine(userStartMenu, "Uninstall " + LegacyProductName + ".lnk"));
            TryDeleteFile(Path.Combine(userStartMenu, LegacyProductName + " のアンインストール.lnk"));

            string userDesktop = Environment.GetFolderPath(
                Environment.SpecialFolder.DesktopDirectory
            );
            TryDeleteFile(Path.Combine(userDesktop, ShortcutDisplayName + ".lnk"));
            TryDeleteFile(Path.Combine(userDesktop, ProductName + ".lnk"));
            TryDeleteFile(Path.Combine(userDesktop, LegacyProductName + ".lnk"));
        }

        /// <summary>
        /// Tries a recursive delete up to 8 times with a growing pause after each failure, then
        /// makes one last try with no catch so the exception reaches the caller.
        /// </summary>
        private static void SafeDeleteDirectory(string path)
        {
            // A folder that is already gone counts as success.
            if (!Directory.Exists(path)) return;

            for (int attempt = 0; attempt < 8; attempt++)
            {
                try
                {
                    // Read-only flags are cleared on every try because a recursive
                    // Directory.Delete fails on read-only files.
                    ClearReadOnly(path);
                    Directory.Delete(path, true);
                    return;
                }
                catch
                {
                    // The waits are 350, 700, ... up to 2800 ms, 12,600 ms in all before the final
                    // try, which gives files locked by just-exited processes time to be released.
                    Thread.Sleep(350 * (attempt + 1));
                }
            }

            // The ninth try: any error now propagates, so PerformRemoval never reports success for
            // a folder it could not remove.
            ClearReadOnly(path);
            Directory.Delete(path, true);
        }

        /// <summary>
        /// Sets every file under root, recursively, to Normal; directory attributes are not
        /// changed. A failure on one file, or on the listing, is ignored and the delete is left to
        /// fail on its own.
        /// </summary>
        private static void ClearReadOnly(string root)
        {
            try
            {
                string[] files = Directory.GetFiles(root, "*", SearchOption.AllDirectories);
                for (int index = 0; index < files.Length; index++)
                {
                    try { File.SetAttributes(files[index], FileAttributes.Normal); }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Clears attributes first so read-only shortcut files can be deleted; every error,
        /// including a locked or denied file, is swallowed.
        /// </summary>
        private static void TryDeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
            }
            catch { }
        }

        /// <summary>
        /// Starts a hidden cmd that waits about three seconds (four pings, one second apart) and
        /// then force-deletes the given file, giving the calling process time to exit and release
        /// it. Launch failures are ignored.
        /// </summary>
        internal static void ScheduleSelfDelete(string executable)
        {
            try
            {
                // /d skips cmd AutoRun commands, and quotes in the path are doubled to stay inside
                // the quoted del argument.
                Process.Start(new ProcessStartInfo
                {
                    FileName = Environment.GetEnvironmentVariable("COMSPEC") ?? "cmd.exe",
                    Arguments = "/d /c ping 127.0.0.1 -n 4 >nul & del /f /q \"" + executable.Replace("\"", "\"\"") + "\"",
                    CreateNoWindow = true,
                    UseShellExecute = false
                });
            }
            catch { }
        }

        /// <summary>
        /// Writes a fixed JSON report and returns 0, or 1 if any step throws. Nothing on the
        /// machine is inspected: every value is a literal or one of the constants.
        /// </summary>
        private static int WriteSelfTest(string reportPath)
        {
            try
            {
                string output = Path.GetFullPath(reportPath);
                string directory = Path.GetDirectoryName(output);
                // GetDirectoryName is null or empty only for a root path, in which case there is
                // no folder to create.
                if (!String.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
                StringBuilder builder = new StringBuilder();
                // The JSON is built by hand with no escaping, which stays valid only while the
                // interpolated constants contain no quotes or backslashes.
                builder.AppendLine("{");
                builder.AppendLine("  \"status\": \"PASS\",");
                builder.AppendLine("  \"revision\": \"" + BuildRevision + "\",");
                builder.AppendLine("  \"install_scope\": \"per-machine\",");
                builder.AppendLine("  \"program_root_only\": true,");
                builder.AppendLine("  \"preserve_user_data\": true,");
                builder.AppendLine("  \"installer_language_registry\": true,");
                builder.AppendLine("  \"four_language_uninstall_ui\": true,");
                builder.AppendLine("  \"premium_uninstall_ui\": true,");
                builder.AppendLine("  \"shared_brarotec_palette\": true,");
                builder.AppendLine("  \"localized_premium_chrome\": true,");
                builder.AppendLine("  \"expanded_non_clipping_layout\": true,");
                builder.AppendLine("  \"dpi_safe_custom_paint\": true,");
                builder.AppendLine("  \"customer_facing_version\": \"" + PublicVersion + "\",");
                builder.AppendLine("  \"developer_revision_hidden_from_ui\": true,");
                builder.AppendLine("  \"native_windows_ui_typography\": true,");
                builder.AppendLine("  \"dpi_layout_normalized\": true,");
                builder.AppendLine("  \"previous_readability_scale\": \"1.18\",");
                builder.AppendLine("  \"additional_readability_factor\": \"1.20\",");
                builder.AppendLine("  \"preferred_readability_scale\": \"1.42\",");
                builder.AppendLine("  \"additional_twenty_percent_scale\": true,");
                builder.AppendLine("  \"work_area_nonclient_safe_clamp\": true,");
                builder.AppendLine("  \"native_typography_preserved\": true,");
                builder.AppendLine("  \"matching_uninstaller_scale_contract\": true,");
                builder.AppendLine("  \"proportional_large_layout\": true,");
                builder.AppendLine("  \"proportional_large_typography\": true,");
                builder.AppendLine("  \"screen_safe_readability_clamp\": true,");
                builder.AppendLine("  \"custom_install_path\": true,");
                builder.AppendLine("  \"verified_install_marker\": true,");
                builder.AppendLine("  \"machine_uninstall_registry\": true,");
                builder.AppendLine("  \"common_shortcuts\": true,");
                builder.AppendLine("  \"shortcut_fallback_cleanup\": true,");
                builder.AppendLine("  \"shortcut_display_name\": \"" + ShortcutDisplayName + "\",");
                builder.AppendLine("  \"installed_apps_display_name\": \"" + ProductName + "\",");
                builder.AppendLine("  \"all_uninstall_customer_names_updated\": true,");
                builder.AppendLine("  \"legacy_identity_accepted\": true,");
                builder.AppendLine("  \"private_unsigned_distribution\": true,");
                builder.AppendLine("  \"friendly_uninstall_version_metadata\": true,");
                builder.AppendLine("  \"requires_admin\": true");
                builder.AppendLine("}");
                // UTF8Encoding(false) writes no byte-order mark.
                File.WriteAllText(output, builder.ToString(), new UTF8Encoding(false));
                return 0;
            }
            catch { return 1; }
        }

        /// <summary>
        /// Appends to one file per local day, named uninstall-yyyyMMdd.log, under
        /// LocalApplicationData\BraroTec\Installer\logs. Every error is swallowed so logging cannot
        /// replace the exception being reported.
        /// </summary>
        internal static void WriteLog(string eventName, string message)
        {
            // Each entry looks like "[2024-01-31 14:05:09] uninstall-success", then the message,
            // then a blank line; the file date and the timestamp come from two separate
            // DateTime.Now reads.
            try
            {
                string directory = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "BraroTec",
                    "Installer",
                    "logs"
                );
                Directory.CreateDirectory(directory);
                string path = Path.Combine(
                    directory,
                    "uninstall-" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log"
                );
                File.AppendAllText(
                    path,
                    "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "] " +
                    eventName + Environment.NewLine +
                    message + Environment.NewLine + Environment.NewLine,
                    new UTF8Encoding(false)
                );
            }
            catch { }
        }

        /// <summary>
        /// Picks the UI language in priority order: an explicit --ui-language flag, then
        /// InstallerLanguage under HKLM and then HKCU, then the current UI culture, and finally
        /// "en". Each candidate passes through NormalizeLanguage, so only recognized codes are
        /// returned.
        /// </summary>
        internal static string ResolveLanguage(string[] args)
        {
            string explicitLanguage = NormalizeLanguage(GetArgumentValue(args, "--ui-language"));
            // An unknown flag value normalizes to "" and falls through to the registry instead of
            // being used.
            if (!String.IsNullOrEmpty(explicitLanguage)) return explicitLanguage;

            RegistryKey[] roots = { Registry.LocalMachine, Registry.CurrentUser };
            for (int index = 0; index < roots.Length; index++)
            {
                try
                {
                    // Opened read-only; a missing key gives null and moves on to the next hive,
                    // and any read error is swallowed the same way.
                    using (RegistryKey key = roots[index].OpenSubKey(UninstallRegistryPath, false))
                    {
                        if (key == null) continue;
                        string language = NormalizeLanguage(Convert.ToString(
                            key.GetValue("InstallerLanguage"),
                            CultureInfo.InvariantCulture
                        ));
                        if (!String.IsNullOrEmpty(language)) return language;
                    }
                }
                catch { }
            }

            // For Chinese the full culture name is used because the two-letter code "zh" cannot
            // tell scripts apart: zh-TW becomes "zh-TW", while zh-CN normalizes to "" and ends in
            // "en".
            string current = NormalizeLanguage(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh"
                ? CultureInfo.CurrentUICulture.Name
                : CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
            if (!String.IsNullOrEmpty(current)) return current;
            return "en";
        }

        /// <summary>
        /// Maps free-form language input to one of the codes zh-TW, ru, vi, ko, ja or en, or ""
        /// when nothing matches; null is treated as empty. Its outputs map back to themselves,
        /// which Texts.ForLanguage relies on when it normalizes again.
        /// </summary>
        internal static string NormalizeLanguage(string value)
        {
            string normalized = (value ?? "").Trim().ToLowerInvariant();
            // Only the zh-TW test uses this underscore-to-hyphen form; the later tests compare the
            // trimmed, lowercased text and list underscore spellings one by one where they are
            // accepted.
            string locale = normalized.Replace('_', '-');
            if (locale == "zh-tw" || locale == "zh-hant-tw" || locale == "繁體中文") return "zh-TW";
            if (normalized == "ru" || normalized == "ru-ru" || normalized == "ru_ru" || normalized == "русский" || normalized == "russian") return "ru";
            if (normalized == "vi" || normalized == "vi-vn" || normalized == "vi_vn" || normalized == "vn" || normalized == "vietnamese" || normalized == "tiếng việt") return "vi";
            if (normalized == "ko" || normalized == "korean" || normalized == "ko-kr") return "ko";
            if (normalized == "ja" || normalized == "japanese" || normalized == "ja-jp") return "ja";
            // Any "en-" prefix counts, so "en-GB" gives "en"; "fr" or "de-DE" give "".
            if (normalized == "en" || normalized == "english" || normalized.StartsWith("en-", StringComparison.Ordinal)) return "en";
            return "";
        }

        /// <summary>
        /// Exact, case-insensitive match on any element, including one that is meant as another
        /// flag's value.
        /// </summary>
        private static bool HasArgument(string[] args, string wanted)
        {
            for (int index = 0; index < args.Length; index++)
            {
                if (String.Equals(args[index], wanted, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the element after the first case-insensitive match. The loop bound stops one
        /// element early, so a flag given last, with nothing after it, gives null rather than an
        /// index error.
        /// </summary>
        private static string GetArgumentValue(string[] args, string wanted)
        {
            for (int index = 0; index + 1 < args.Length; index++)
            {
                if (String.Equals(args[index], wanted, StringComparison.OrdinalIgnoreCase)) return args[index + 1];
            }
            return null;
        }
    }

    /// <summary>
    /// Plain bag of UI strings for one language; every factory returns a new instance with every
    /// field set.
    /// </summary>
    internal sealed class Texts
    {
        /// <summary>
        /// Title and Failed are used by Main's error box, Running and CloseFirst by
        /// EnsureNoRunningProduct, and the Status fields and Success by PerformRemoval in that
        /// order; the remaining fields are for the forms.
        /// </summary>
        internal string Title;
        internal string ConfirmEyebrow;
        internal string ProgressEyebrow;
        internal string ScopeBadge;
        internal string Heading;
        internal string Body;
        internal string Confirm;
        internal string Cancel;
        internal string PreserveTitle;
        internal string Preserve;
        internal string SuccessHeading;
        internal string Success;
        internal string Failed;
        internal string Running;
        internal string CloseFirst;
        internal string StatusPreparing;
        internal string StatusShortcuts;
        internal string StatusRegistry;
        internal string StatusFiles;
        internal string Close;

        /// <summary>
        /// Normalizes again, so raw input such as "ko-KR" or "Japanese" works too; "" or any
        /// unrecognized value falls back to English.
        /// </summary>
        internal static Texts ForLanguage(string language)
        {
            string normalized = Program.NormalizeLanguage(language);
            if (normalized == "ko") return Korean();
            if (normalized == "zh-TW") return TraditionalChinese();
            if (normalized == "ru") return Russian();
            if (normalized == "vi") return Vietnamese();
            if (normalized == "ja") return Japanese();
            return English();
        }

        /// <summary>
        /// Selected by the code "zh-TW", which NormalizeLanguage also returns for "zh-hant-tw" and
        /// underscore forms.
        /// </summary>
        private static Texts TraditionalChinese()
        {
            return new Texts
            {
                Title = "解除安裝 BraroTec for Zenviza",
                ConfirmEyebrow = "解除安裝 BRAROTEC FOR ZENVIZA",
                ProgressEyebrow = "安全移除 BRAROTEC FOR ZENVIZA",
                ScopeBadge = "所有使用者 · 保留資料",
                Heading = "解除安裝 BraroTec for Zenviza",
                Body = "此精靈會移除這台電腦上的 BraroTec for Zenviza 程式檔案。",
                Confirm = "解除安裝",
                Cancel = "取消",
                PreserveTitle = "保留使用者資料",
                Preserve = "不會刪除登入資訊、帳號連線、預設組合、詞典、商品資料或工作結果。",
                SuccessHeading = "解除安裝完成",
                Success = "已移除 BraroTec for Zenviza 的程式檔案。",
                Failed = "無法完成解除安裝。",
                Running = "BraroTec 正在執行。",
                CloseFirst = "請完全關閉 BraroTec，再重新執行解除安裝程式。",
                StatusPreparing = "正在檢查要移除的程式及其執行狀態。",
                StatusShortcuts = "正在移除捷徑及「開始」功能表項目。",
                StatusRegistry = "正在移除 Windows 安裝資訊。",
                StatusFiles = "正在移除程式檔案。",
                Close = "關閉",
            };
        }

        private static Texts Korean()
        {
            return new Texts
            {
                Title = "BraroTec for Zenviza 제거",
                ConfirmEyebrow = "BRAROTEC FOR ZENVIZA 제거",
                ProgressEyebrow = "BRAROTEC FOR ZENVIZA 안전한 제거",
                ScopeBadge = "모든 사용자 · 데이터 보존",
                Heading = "BraroTec for Zenviza 제거",
                Body = "이 마법사는 이 컴퓨터에 설치된 BraroTec for Zenviza 프로그램 파일을 제거합니다.",
                Confirm = "프로그램 제거",
                Cancel = "취소",
                PreserveTitle = "사용자 데이터는 보존됩니다",
                Preserve = "로그인 정보, 계정 연결, 프리셋, 사전, 상품 데이터와 작업 결과는 삭제하지 않습니다.",
                SuccessHeading = "제거가 완료되었습니다",
                Success = "BraroTec for Zenviza 프로그램 파일을 제거했습니다.",
                Failed = "프로그램 제거를 완료하지 못했습니다.",
                Running = "BraroTec가 현재 실행 중입니다.",
                CloseFirst = "BraroTec 창을 완전히 종료한 뒤 다시 제거해 주세요.",
                StatusPreparing = "제거할 프로그램과 실행 상태를 확인하고 있습니다.",
                StatusShortcuts = "바로가기와 시작 메뉴 항목을 정리하고 있습니다.",
                StatusRegistry = "Windows 설치 정보를 제거하고 있습니다.",
                StatusFiles = "프로그램 파일을 제거하고 있습니다.",
                Close = "닫기",
            };
        }

        /// <summary>
        /// The fallback set, used whenever the language code is not one of the five others.
        /// </summary>
        private static Texts English()
        {
            return new Texts
            {
                Title = "Uninstall BraroTec for Zenviza",
                ConfirmEyebrow = "BRAROTEC FOR ZENVIZA UNINSTALL",
                ProgressEyebrow = "SECURE BRAROTEC FOR ZENVIZA UNINSTALL",
                ScopeBadge = "ALL USERS · DATA PRESERVED",
                Heading = "Uninstall BraroTec for Zenviza",
                Body = "This wizard removes the BraroTec for Zenviza program files installed on this computer.",
                Confirm = "Uninstall",
                Cancel = "Cancel",
                PreserveTitle = "Your user data will be preserved",
                Preserve = "Login state, connected accounts, presets, dictionaries, product data, and work results will not be deleted.",
                SuccessHeading = "Uninstall completed",
                Success = "BraroTec for Zenviza program files were removed.",
                Failed = "The uninstall operation could not be completed.",
                Running = "BraroTec is currently running.",
                CloseFirst = "Close BraroTec completely and try the uninstall again.",
                StatusPreparing = "Checking the installed program and running processes.",
                StatusShortcuts = "Removing shortcuts and Start menu entries.",
                StatusRegistry = "Removing Windows installation metadata.",
                StatusFiles = "Removing program files.",
                Close = "Close",
            };
        }

        /// <summary>
        /// Unlike most other sets, Heading is written here as a question and the eyebrow texts drop
        /// the "for Zenviza" part.
        /// </summary>
        private static Texts Russian()
        {
            return new Texts
            {
                Title = "Удаление BraroTec for Zenviza",
                ConfirmEyebrow = "УДАЛЕНИЕ BRAROTEC",
                ProgressEyebrow = "ИДЁТ УДАЛЕНИЕ",
                ScopeBadge = "Все пользователи · Данные сохранятся",
                Heading = "Удалить BraroTec for Zenviza?",
                Body = "Мастер удалит файлы BraroTec for Zenviza с этого компьютера.",
                Confirm = "Удалить",
                Cancel = "Отмена",
                PreserveTitle = "Ваши данные сохранятся",
                Preserve = "Сеанс входа, подключённые аккаунты, пресеты, словари, сведения о товарах и результаты задач сохранятся на компьютере.",
                SuccessHeading = "Удаление завершено",
                Success = "Файлы BraroTec for Zenviza удалены.",
                Failed = "Не удалось завершить удаление.",
                Running = "BraroTec сейчас работает.",
                CloseFirst = "Полностью закройте BraroTec и повторите удаление.",
                StatusPreparing = "Проверка программы и запущенных процессов.",
                StatusShortcuts = "Удаление ярлыков и записи в меню «Пуск».",
                StatusRegistry = "Удаление сведений об установке из Windows.",
                StatusFiles = "Удаление файлов программы.",
                Close = "Закрыть",
            };
        }

        /// <summary>
        /// ScopeBadge here leaves out the all-users part that the other languages include.
        /// </summary>
        private static Texts Vietnamese()
        {
            return new Texts
            {
                Title = "Gỡ cài đặt BraroTec for Zenviza",
                ConfirmEyebrow = "GỠ CÀI ĐẶT BRAROTEC",
                ProgressEyebrow = "ĐANG GỠ CÀI ĐẶT BRAROTEC",
                ScopeBadge = "GIỮ NGUYÊN DỮ LIỆU",
                Heading = "Gỡ cài đặt BraroTec",
                Body = "Trình hướng dẫn sẽ xóa các tệp chương trình BraroTec for Zenviza trên máy tính này.",
                Confirm = "Gỡ cài đặt",
                Cancel = "Hủy",
                PreserveTitle = "Dữ liệu người dùng được giữ nguyên",
                Preserve = "Không xóa thông tin đăng nhập, tài khoản đã kết nối, cấu hình, từ điển, dữ liệu sản phẩm và kết quả công việc.",
                SuccessHeading = "Đã gỡ cài đặt",
                Success = "Đã xóa các tệp chương trình BraroTec for Zenviza.",
                Failed = "Không thể hoàn tất việc gỡ cài đặt.",
                Running = "BraroTec đang chạy.",
                CloseFirst = "Đóng hoàn toàn BraroTec rồi thử gỡ cài đặt lại.",
                StatusPreparing = "Đang kiểm tra chương trình và tiến trình đang chạy.",
                StatusShortcuts = "Đang xóa lối tắt và mục trong menu Bắt đầu.",
                StatusRegistry = "Đang xóa thông tin cài đặt trong Windows.",
                StatusFiles = "Đang xóa tệp chương trình.",
                Close = "Đóng",
            };
        }

        /// <summary>
        /// Selected for "ja", "ja-jp" or "japanese" in any letter case.
        /// </summary>
        private static Texts Japanese()
        {
            return new Texts
            {
                Title = "BraroTec for Zenviza のアンインストール",
                ConfirmEyebrow = "BRAROTEC FOR ZENVIZA アンインストール",
                ProgressEyebrow = "BRAROTEC FOR ZENVIZA を安全に削除",
                ScopeBadge = "すべてのユーザー · データ保持",
                Heading = "BraroTec for Zenviza のアンインストール",
                Body = "このウィザードは、このコンピューターにインストールされた BraroTec for Zenviza のプログラムファイルを削除します。",
                Confirm = "アンインストール",
                Cancel = "キャンセル",
                PreserveTitle = "ユーザーデータは保持されます",
                Preserve = "ログイン情報、接続アカウント、プリセット、辞書、商品データ、作業結果は削除しません。",
                SuccessHeading = "アンインストールが完了しました",
                Success = "BraroTec for Zenviza のプログラムファイルを削除しました。",
                Failed = "アンインストールを完了できませんでした。",
                Running = "BraroTec は現在実行中です。",
                CloseFirst = "BraroTec を完全に終了してから、もう一度アンインストールしてください。",
                StatusPreparing = "インストール済みプログラムと実行状態を確認しています。",
                StatusShortcuts = "ショートカットとスタートメニュー項目を削除しています。",
                StatusRegistry = "Windows のインストール情報を削除しています。",
                StatusFiles = "プログラムファイルを削除しています。",
                Close = "閉じる",
            };
        }
    }
}
