using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BraroTec.Zenviza.Setup
{
    internal enum InstallOperationMode
    {
        FreshInstall,
        Reinstall,
        Update,
        DowngradeBlocked,
        UnknownVersionBlocked
    }

    /// <summary>
    /// Exists and DesktopShortcutExists decide the shortcut choice in silent runs.
    /// </summary>
    internal sealed class ExistingInstallationInfo
    {
        internal bool Exists;
        internal string InstallDirectory;
        internal string DisplayVersion;
        internal long ReleaseSequence;
        internal string InstallerLanguage;
        internal string InstallScope;
        internal string UninstallExecutable;
        internal bool DesktopShortcutExists;
    }

    /// <summary>
    /// Silent runs started by Program never leave InstallDirectory empty.
    /// </summary>
    internal sealed class InstallOptions
    {
        internal bool CreateDesktopShortcut;
        internal bool LaunchAfterInstall;
        internal bool Silent;
        internal string UiLanguage;
        internal string InstallDirectory;
        internal InstallOperationMode OperationMode;
    }

    /// <summary>
    /// Everything setup does outside its window: reading the existing install from the uninstall
    /// registry entry, choosing the mode, language and folder, verifying and laying out the
    /// embedded payload, writing the marker, registry entry and shortcuts, and the self-test and
    /// runtime probe modes.
    /// </summary>
    internal static class InstallerEngine
    {
        /// <summary>
        /// The uninstaller's ValidateInstallRoot requires this file, with the product name and
        /// "preserve-outside-install-root" in its text, before it deletes the folder.
        /// </summary>
        private const string MarkerFileName = "installed_by_setup.json";
        private const string ApplicationExecutable = "BraroTec.exe";
        private const string UninstallExecutable = "BraroTecUninstall.exe";
        private const string StartMenuFolderName = "BraroTec";
        private const string InstallScope = "per-machine";

        /// <summary>
        /// Process names without extension, the same list the uninstaller refuses to run against.
        /// Install refuses while any one of them is running.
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
        /// The six languages LocalizedText has a table for. The self-test checks every field in
        /// each.
        /// </summary>
        private static readonly string[] SupportedLanguages = { "en", "ko", "ja", "ru", "vi", "zh-TW" };

        /// <summary>
        /// Set by SetInstallDirectory once the options page accepts a folder, and by Install once
        /// the files are in place, so the launch after install opens the folder just written.
        /// </summary>
        private static string selectedInstallDirectory;

        /// <summary>
        /// The folder chosen in this run if any, else the folder of the existing install, else
        /// ProgramFiles\BraroTec\Zenviza. ProgramFiles is read from the environment, because
        /// SpecialFolder.ProgramFiles is empty under Mono; the special folder is only the fallback.
        /// </summary>
        internal static string PreferredInstallDirectory
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(selectedInstallDirectory))
                {
                    return selectedInstallDirectory;
                }

                ExistingInstallationInfo info = GetExistingInstallationInfo();
                if (info.Exists && !String.IsNullOrWhiteSpace(info.InstallDirectory))
                {
                    return info.InstallDirectory;
                }

                string programFiles = Environment.GetEnvironmentVariable("ProgramFiles");
                if (String.IsNullOrWhiteSpace(programFiles))
                {
                    programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                }
                // With neither set this is the relative "BraroTec\Zenviza", which
                // NormalizeAndValidateInstallDirectory rejects.
                return Path.Combine(programFiles ?? "", "BraroTec", "Zenviza");
            }
        }

        internal static void SetInstallDirectory(string path)
        {
            selectedInstallDirectory = path;
        }

        /// <summary>
        /// Reads the uninstall entry under HKLM, where Install writes it. A missing key, or any
        /// error reading it, gives an info with Exists false. DesktopShortcutExists is checked
        /// on disk in both the all-users and the per-user desktop.
        /// </summary>
        internal static ExistingInstallationInfo GetExistingInstallationInfo()
        {
            ExistingInstallationInfo info = new ExistingInstallationInfo();
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Program.UninstallRegistryPath, false))
                {
                    if (key != null)
                    {
                        info.Exists = true;
                        string location = ReadRegistryString(key, "InstallLocation").Trim();
                        // Empty stays null, so callers can fall back with ??.
                        info.InstallDirectory = location.Length == 0 ? null : location;
                        info.DisplayVersion = ReadRegistryString(key, "DisplayVersion").Trim();
                        long sequence;
                        // An absent or unreadable sequence counts as 0, an older build than any
                        // released one.
                        info.ReleaseSequence = Int64.TryParse(ReadRegistryString(key, "ReleaseSequence").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out sequence) ? sequence : 0L;
                        info.InstallerLanguage = LocalizedText.NormalizeLanguage(ReadRegistryString(key, "InstallerLanguage"));
                        info.InstallScope = ReadRegistryString(key, "InstallScope");
                        info.UninstallExecutable = ParseUninstallExecutable(ReadRegistryString(key, "UninstallString"), info.InstallDirectory);
                    }
                }
            }
            catch (Exception error)
            {
                WriteLog("existing-install-read-failure", error.ToString());
            }

            string[] desktops = DesktopDirectories();
            for (int index = 0; index < desktops.Length; index++)
            {
                if (File.Exists(Path.Combine(desktops[index], Program.ShortcutDisplayName + ".lnk")))
                {
                    info.DesktopShortcutExists = true;
                }
            }
            return info;
        }

        /// <summary>
        /// Compares the installed build with this setup the way the updater's ShouldOfferUpdate
        /// does: version first, and the release sequence only when the versions are equal. For
        /// example, against 1.1.9 #268: 1.1.9 #268 is Reinstall, 1.1.9 #267 and 1.1.8 #999 are
        /// Update, 1.1.9 #269 and 1.2.0 #1 are DowngradeBlocked, and "" or "1.1.x" is
        /// UnknownVersionBlocked.
        /// </summary>
        internal static InstallOperationMode DetermineOperationMode(ExistingInstallationInfo info)
        {
            if (info == null || !info.Exists)
            {
                return InstallOperationMode.FreshInstall;
            }

            int[] installed = ParseVersion(info.DisplayVersion);
            if (installed == null)
            {
                return InstallOperationMode.UnknownVersionBlocked;
            }

            int comparison = CompareVersions(installed, ParseVersion(Program.PublicVersion));
            if (comparison == 0)
            {
                comparison = info.ReleaseSequence.CompareTo(Program.ReleaseSequence);
            }
            if (comparison < 0)
            {
                return InstallOperationMode.Update;
            }
            return comparison == 0 ? InstallOperationMode.Reinstall : InstallOperationMode.DowngradeBlocked;
        }

        /// <summary>
        /// The first of: the explicit --ui-language value, a language tag in the setup's file name
        /// (as in "BraroTecZenvizaSetup_ko.exe" or "BraroTec-Setup-1.1.9-zh-TW.exe"), and the
        /// preferred language. Values that do not normalize are skipped, and "en" is the last
        /// resort.
        /// </summary>
        internal static string ResolveInitialLanguage(string explicitLanguage, string setupPath, string preferredLanguage)
        {
            string language = LocalizedText.NormalizeLanguage(explicitLanguage);
            if (!String.IsNullOrEmpty(language))
            {
                return language;
            }

            language = LanguageFromFileName(setupPath);
            if (!String.IsNullOrEmpty(language))
            {
                return language;
            }

            language = LocalizedText.NormalizeLanguage(preferredLanguage);
            return String.IsNullOrEmpty(language) ? "en" : language;
        }

        /// <summary>
        /// The InstallerLanguage of the existing install, else the Windows UI language, else "en".
        /// For Chinese the full culture name is used, so only zh-TW gets the Traditional Chinese
        /// table.
        /// </summary>
        internal static string GetPreferredInstallerLanguage()
        {
            string installed = GetExistingInstallationInfo().InstallerLanguage;
            if (!String.IsNullOrEmpty(installed))
            {
                return installed;
            }

            string windows = LocalizedText.NormalizeLanguage(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh"
                ? CultureInfo.CurrentUICulture.Name
                : CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
            return String.IsNullOrEmpty(windows) ? "en" : windows;
        }

        /// <summary>
        /// --no-desktop-shortcut always wins. Otherwise an existing install keeps what it has, so
        /// an update started by the updater neither adds nor removes the desktop icon, and a fresh
        /// install creates one.
        /// </summary>
        internal static bool ResolveSilentDesktopShortcut(bool exists, bool desktopShortcutExists, bool noDesktopShortcut)
        {
            if (noDesktopShortcut)
            {
                return false;
            }
            return exists ? desktopShortcutExists : true;
        }

        /// <summary>
        /// Returns the full path without a trailing separator, or throws with the reason. The
        /// folder must be a full local path ("C:\..." on Windows, "/..." under Mono), not a UNC
        /// or mapped network path and not a drive or file-system root. With
        /// requireDedicatedFolder, an existing folder that holds anything must also hold the
        /// setup's marker, because the uninstaller deletes the whole folder.
        /// </summary>
        internal static string NormalizeAndValidateInstallDirectory(string path, bool requireDedicatedFolder)
        {
            string value = (path ?? "").Trim().Trim('"').Trim();
            if (value.Length == 0)
            {
                throw new InvalidOperationException("No installation folder was given.");
            }
            if (value.StartsWith("\\\\", StringComparison.Ordinal) || value.StartsWith("//", StringComparison.Ordinal))
            {
                throw new InvalidOperationException("A network folder cannot be used: " + value);
            }

            // On Windows a full path has a root such as "C:\". "C:folder" (root "C:") and
            // "\folder" (root "\") depend on the current drive or folder and are refused.
            string root = Path.IsPathRooted(value) ? Path.GetPathRoot(value) : "";
            bool fullPath = Path.DirectorySeparatorChar == '\\'
                ? root.Length >= 3 && root[1] == ':'
                : root.Length > 0;
            if (!fullPath)
            {
                throw new InvalidOperationException("The installation folder must be a full local path: " + value);
            }

            string full = Path.GetFullPath(value).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fullRoot = Path.GetPathRoot(Path.GetFullPath(value)).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (full.Length == 0 || String.Equals(full, fullRoot, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("A drive root cannot be used as the installation folder: " + value);
            }

            try
            {
                if (new DriveInfo(Path.GetPathRoot(full)).DriveType == DriveType.Network)
                {
                    throw new InvalidOperationException("A network drive cannot be used: " + full);
                }
            }
            catch (ArgumentException)
            {
                // DriveInfo knows no drive for this root. The path checks above still hold.
            }

            if (File.Exists(full))
            {
                throw new InvalidOperationException("A file with this name already exists: " + full);
            }
            if (requireDedicatedFolder &&
                Directory.Exists(full) &&
                Directory.GetFileSystemEntries(full).Length > 0 &&
                !File.Exists(Path.Combine(full, MarkerFileName)))
            {
                throw new InvalidOperationException("The folder already holds other files and is not a BraroTec installation folder: " + full);
            }
            return full;
        }

        /// <summary>
        /// Installs in five reported stages: preparing (running check and folder), verifying (the
        /// payload against its manifest), installing (layout in a staging folder beside the
        /// target, then a swap), finalizing (shortcuts, then the registry entry) and completed. Once the
        /// old folder has been moved aside, any failure puts it back before the exception
        /// reaches the caller. The user-facing failures throw InvalidOperationException with the
        /// localized text, which the window shows under InstallFailed. status may be null, as in
        /// silent runs.
        /// </summary>
        internal static void Install(InstallOptions options, Action<string> status)
        {
            string language = LocalizedText.NormalizeLanguage(options.UiLanguage);
            if (String.IsNullOrEmpty(language))
            {
                language = "en";
            }
            LocalizedText text = LocalizedText.ForLanguage(language);
            InstallOperationMode mode = options.OperationMode;

            Report(status, ForMode(mode, text.Preparing, text.ReinstallPreparing, text.UpdatePreparing));
            if (IsProductRunning())
            {
                throw new InvalidOperationException(text.AppRunning + Environment.NewLine + text.CloseAppInstruction);
            }
            string directory = NormalizeAndValidateInstallDirectory(options.InstallDirectory, true);
            WriteLog("install-start", "Mode: " + mode + Environment.NewLine + "Folder: " + directory + Environment.NewLine + "Language: " + language);

            Report(status, text.Verifying);
            byte[] payload;
            try
            {
                payload = ReadResource(Program.PayloadResource);
                VerifyPayload(payload, ReadPayloadManifest());
            }
            catch (Exception error)
            {
                WriteLog("payload-integrity-failure", error.ToString());
                throw new InvalidOperationException(text.SetupIntegrityFailed, error);
            }

            Report(status, ForMode(mode, text.Installing, text.ReinstallInstalling, text.UpdateInstalling));
            string parent = Path.GetDirectoryName(directory);
            Directory.CreateDirectory(parent);
            // Both folders sit beside the target, on the same volume, so the swap is two
            // renames.
            string token = Guid.NewGuid().ToString("N").Substring(0, 12);
            string staging = directory + ".setup-new-" + token;
            string backup = directory + ".setup-old-" + token;
            bool movedAside = false;
            bool swapped = false;
            try
            {
                ExtractPayload(payload, staging);
                WriteMarker(staging, language);

                if (Directory.Exists(directory))
                {
                    Directory.Move(directory, backup);
                    movedAside = true;
                }
                Directory.Move(staging, directory);
                swapped = true;

                // The registry entry comes last: once it names this folder, the updater and the
                // uninstaller take the install as complete.
                Report(status, ForMode(mode, text.Finalizing, text.ReinstallFinalizing, text.UpdateFinalizing));
                WriteShortcuts(directory, options.CreateDesktopShortcut);
                WriteUninstallEntry(directory, language);
            }
            catch (Exception error)
            {
                WriteLog("install-rollback", error.ToString());
                TryDeleteDirectory(swapped ? directory : staging);
                if (movedAside)
                {
                    try
                    {
                        Directory.Move(backup, directory);
                    }
                    catch (Exception restoreError)
                    {
                        WriteLog("install-restore-failure", "Previous folder left at: " + backup + Environment.NewLine + restoreError);
                    }
                }
                throw;
            }

            // The old files are no longer needed. A leftover here does not undo the install.
            TryDeleteDirectory(backup);
            SetInstallDirectory(directory);
            Report(status, ForMode(mode, text.Completed, text.ReinstallCompleted, text.UpdateCompleted));
            WriteLog("install-success", "Mode: " + mode + Environment.NewLine + "Folder: " + directory);

            if (options.LaunchAfterInstall)
            {
                // The install itself succeeded, so a failed launch is only logged, as the window
                // only warns about it.
                try
                {
                    LaunchInstalledApplication();
                }
                catch (Exception error)
                {
                    WriteLog("post-install-launch-failure", error.ToString());
                }
            }
        }

        /// <summary>
        /// Starts BraroTec.exe from PreferredInstallDirectory, which Install has set to the folder
        /// it just wrote.
        /// </summary>
        internal static void LaunchInstalledApplication()
        {
            string directory = PreferredInstallDirectory;
            string executable = Path.Combine(directory, ApplicationExecutable);
            if (!File.Exists(executable))
            {
                throw new FileNotFoundException("BraroTec was not found in the installation folder.", executable);
            }

            Process.Start(new ProcessStartInfo
            {
                FileName = executable,
                WorkingDirectory = directory,
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Starts the installed uninstaller in the setup's language. The uninstaller then confirms
        /// and relocates itself, so setup does not wait for it.
        /// </summary>
        internal static void LaunchExistingUninstaller(ExistingInstallationInfo info, string language)
        {
            string executable = info == null ? null : info.UninstallExecutable;
            if (String.IsNullOrWhiteSpace(executable) || !File.Exists(executable))
            {
                throw new InvalidOperationException(
                    LocalizedText.ForLanguage(language).UninstallerMissing +
                    (String.IsNullOrWhiteSpace(executable) ? "" : Environment.NewLine + executable)
                );
            }

            string normalized = LocalizedText.NormalizeLanguage(language);
            Process.Start(new ProcessStartInfo
            {
                FileName = executable,
                Arguments = "--ui-language " + (String.IsNullOrEmpty(normalized) ? "en" : normalized),
                WorkingDirectory = Path.GetDirectoryName(executable),
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Appends to one file per local day, named setup-yyyyMMdd.log, beside the uninstaller's
        /// logs under LocalApplicationData\BraroTec\Installer\logs. Every error is swallowed so
        /// logging cannot replace the exception being reported.
        /// </summary>
        internal static void WriteLog(string eventName, string message)
        {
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
                    "setup-" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log"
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
        /// Checks what can be checked without installing: the brand art, the step number
        /// alignment, the embedded payload against its manifest, every LocalizedText field in all
        /// six languages and fixed DetermineOperationMode cases. Writes a JSON report to
        /// reportPath and returns 0 when every check passed, 1 otherwise or when the report
        /// cannot be written.
        /// </summary>
        internal static int RunSelfTest(string reportPath)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            result["product"] = Program.InstalledAppDisplayName;
            result["version"] = Program.PublicVersion;
            result["release_sequence"] = Program.ReleaseSequence;

            bool artwork = false;
            try
            {
                artwork = InstallerBrandArtwork.Verify();
            }
            catch (Exception error)
            {
                result["brand_artwork_error"] = error.Message;
            }
            result["brand_artwork"] = artwork;

            // VerifyStepNumberAlignment checks 3 scales of 6 digits and returns 18.
            bool alignment = false;
            try
            {
                int glyphs = BrandRail.VerifyStepNumberAlignment();
                result["step_number_glyphs"] = glyphs;
                alignment = glyphs == 18;
            }
            catch (Exception error)
            {
                result["step_number_alignment_error"] = error.Message;
            }
            result["step_number_alignment"] = alignment;

            bool payloadOk = false;
            try
            {
                PayloadManifest manifest = ReadPayloadManifest();
                VerifyPayload(ReadResource(Program.PayloadResource), manifest);
                result["payload_files"] = manifest.Entries.Count;
                payloadOk = true;
            }
            catch (Exception error)
            {
                result["payload_error"] = error.Message;
            }
            result["payload_verified"] = payloadOk;

            List<string> missing = new List<string>();
            FieldInfo[] fields = typeof(LocalizedText).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            for (int language = 0; language < SupportedLanguages.Length; language++)
            {
                LocalizedText table = LocalizedText.ForLanguage(SupportedLanguages[language]);
                for (int field = 0; field < fields.Length; field++)
                {
                    if (fields[field].FieldType == typeof(string) && String.IsNullOrWhiteSpace((string)fields[field].GetValue(table)))
                    {
                        missing.Add(SupportedLanguages[language] + ":" + fields[field].Name);
                    }
                }
            }
            result["localized_text_languages"] = SupportedLanguages.Length;
            result["localized_text_missing"] = missing.ToArray();
            result["localized_text_complete"] = missing.Count == 0;

            bool modes = DetermineOperationMode(new ExistingInstallationInfo()) == InstallOperationMode.FreshInstall
                && ModeFor(Program.PublicVersion, Program.ReleaseSequence) == InstallOperationMode.Reinstall
                && ModeFor(Program.PublicVersion, Program.ReleaseSequence - 1) == InstallOperationMode.Update
                && ModeFor("1.1.8", 999L) == InstallOperationMode.Update
                && ModeFor(Program.PublicVersion, Program.ReleaseSequence + 1) == InstallOperationMode.DowngradeBlocked
                && ModeFor("1.2.0", 1L) == InstallOperationMode.DowngradeBlocked
                && ModeFor("", Program.ReleaseSequence) == InstallOperationMode.UnknownVersionBlocked
                && ModeFor("1.1.x", Program.ReleaseSequence) == InstallOperationMode.UnknownVersionBlocked;
            result["operation_mode_cases"] = modes;

            bool pass = artwork && alignment && payloadOk && missing.Count == 0 && modes;
            result["status"] = pass ? "PASS" : "FAIL";
            try
            {
                string output = Path.GetFullPath(reportPath);
                Directory.CreateDirectory(Path.GetDirectoryName(output));
                File.WriteAllText(output, new JavaScriptSerializer().Serialize(result), new UTF8Encoding(false));
            }
            catch (Exception error)
            {
                WriteLog("selftest-report-failure", error.ToString());
                return 1;
            }
            return pass ? 0 : 1;
        }

        /// <summary>
        /// Proves that the running-product check Install uses sees a product process start and
        /// end. Without childToken, setup copies itself into directory as BraroTecRuntime.exe,
        /// starts the copy with a child token, waits for the check to see it, releases it by
        /// writing TOKEN.release into directory and waits for the check to see it gone; 0 means
        /// both were seen. With childToken, this process is that copy and waits for its release
        /// file, at most 60 s.
        /// </summary>
        internal static int RunRuntimeProbeFixture(string directory, string childToken)
        {
            string root = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (!String.IsNullOrEmpty(childToken))
            {
                string releaseFile = Path.Combine(root, childToken + ".release");
                Stopwatch waited = Stopwatch.StartNew();
                while (!File.Exists(releaseFile))
                {
                    if (waited.ElapsedMilliseconds > 60000)
                    {
                        return 1;
                    }
                    Thread.Sleep(100);
                }
                return 0;
            }

            Directory.CreateDirectory(root);
            string copy = Path.Combine(root, "BraroTecRuntime.exe");
            string token = Guid.NewGuid().ToString("N");
            string release = Path.Combine(root, token + ".release");
            File.Copy(Application.ExecutablePath, copy, true);

            bool seenRunning = false;
            bool seenGone = false;
            Process child = Process.Start(new ProcessStartInfo
            {
                FileName = copy,
                Arguments = "--selftest-runtime-probe-fixture \"" + root + "\" --selftest-runtime-probe-child " + token,
                WorkingDirectory = root,
                UseShellExecute = false,
                CreateNoWindow = true
            });
            try
            {
                seenRunning = WaitForProductRunning(true, 30000);
            }
            finally
            {
                File.WriteAllText(release, token);
                if (child != null && !child.WaitForExit(30000))
                {
                    try
                    {
                        child.Kill();
                    }
                    catch { }
                }
            }
            seenGone = WaitForProductRunning(false, 10000);

            TryDeleteFile(release);
            TryDeleteFile(copy);
            WriteLog("runtime-probe-fixture", "Seen running: " + seenRunning + Environment.NewLine + "Seen gone: " + seenGone);
            return seenRunning && seenGone ? 0 : 1;
        }

        /// <summary>
        /// The running-product check. GetProcessesByName takes names without ".exe". Under Mono
        /// another managed program is named after the runtime ("mono-sgen"), so for those the
        /// program is the first .exe on the process's command line.
        /// </summary>
        private static bool IsProductRunning()
        {
            for (int index = 0; index < ProductProcesses.Length; index++)
            {
                Process[] processes = Process.GetProcessesByName(ProductProcesses[index]);
                if (processes != null && processes.Length > 0)
                {
                    return true;
                }
            }

            Process[] all = Process.GetProcesses();
            for (int process = 0; process < all.Length; process++)
            {
                try
                {
                    if (!all[process].ProcessName.StartsWith("mono", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    string[] arguments = File.ReadAllText("/proc/" + all[process].Id.ToString(CultureInfo.InvariantCulture) + "/cmdline").Split('\0');
                    for (int argument = 1; argument < arguments.Length; argument++)
                    {
                        if (!arguments[argument].EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        string name = Path.GetFileNameWithoutExtension(arguments[argument]);
                        if (Array.Exists(ProductProcesses, product => String.Equals(product, name, StringComparison.OrdinalIgnoreCase)))
                        {
                            return true;
                        }
                        break;
                    }
                }
                catch
                {
                    // The process ended or its command line cannot be read.
                }
            }
            return false;
        }

        /// <summary>
        /// Polls IsProductRunning every 100 ms until it returns expected or the time is up.
        /// </summary>
        private static bool WaitForProductRunning(bool expected, int timeoutMilliseconds)
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (IsProductRunning() != expected)
            {
                if (waited.ElapsedMilliseconds > timeoutMilliseconds)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }

        private static InstallOperationMode ModeFor(string version, long sequence)
        {
            return DetermineOperationMode(new ExistingInstallationInfo { Exists = true, DisplayVersion = version, ReleaseSequence = sequence });
        }

        private static string ForMode(InstallOperationMode mode, string fresh, string reinstall, string update)
        {
            if (mode == InstallOperationMode.Reinstall) return reinstall;
            if (mode == InstallOperationMode.Update) return update;
            return fresh;
        }

        private static void Report(Action<string> status, string message)
        {
            if (status != null) status(message);
        }

        /// <summary>
        /// Dotted non-negative numbers such as "1.1.9". Anything else, including "" and a suffix
        /// like "1.1.9+abc", gives null.
        /// </summary>
        private static int[] ParseVersion(string value)
        {
            string[] parts = (value ?? "").Trim().Split('.');
            int[] numbers = new int[parts.Length];
            for (int index = 0; index < parts.Length; index++)
            {
                if (!Int32.TryParse(parts[index], NumberStyles.None, CultureInfo.InvariantCulture, out numbers[index]))
                {
                    return null;
                }
            }
            return numbers;
        }

        /// <summary>
        /// Missing trailing parts count as 0, so "1.1" equals "1.1.0".
        /// </summary>
        private static int CompareVersions(int[] left, int[] right)
        {
            for (int index = 0; index < Math.Max(left.Length, right.Length); index++)
            {
                int a = index < left.Length ? left[index] : 0;
                int b = index < right.Length ? right[index] : 0;
                if (a != b) return a.CompareTo(b);
            }
            return 0;
        }

        /// <summary>
        /// Splits the file name on separators and tries runs of three, two and one tokens joined
        /// by "-", so "zh_Hant_TW", "zh-TW" and "ko" are all found. The first run that
        /// normalizes wins; none gives "".
        /// </summary>
        private static string LanguageFromFileName(string setupPath)
        {
            string name;
            try
            {
                name = Path.GetFileNameWithoutExtension(setupPath ?? "");
            }
            catch (ArgumentException)
            {
                return "";
            }

            string[] tokens = name.Split(new[] { ' ', '_', '-', '.', '(', ')', '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
            for (int start = 0; start < tokens.Length; start++)
            {
                for (int length = Math.Min(3, tokens.Length - start); length >= 1; length--)
                {
                    string language = LocalizedText.NormalizeLanguage(String.Join("-", tokens, start, length));
                    if (!String.IsNullOrEmpty(language))
                    {
                        return language;
                    }
                }
            }
            return "";
        }

        private static string ReadRegistryString(RegistryKey key, string name)
        {
            return Convert.ToString(key.GetValue(name), CultureInfo.InvariantCulture) ?? "";
        }

        /// <summary>
        /// The executable from UninstallString, quoted or not; with none, BraroTecUninstall.exe
        /// in the install folder.
        /// </summary>
        private static string ParseUninstallExecutable(string uninstallString, string installDirectory)
        {
            string value = (uninstallString ?? "").Trim();
            if (value.StartsWith("\"", StringComparison.Ordinal))
            {
                int end = value.IndexOf('"', 1);
                if (end > 1) return value.Substring(1, end - 1);
            }
            else if (value.Length > 0)
            {
                int extension = value.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                return extension >= 0 ? value.Substring(0, extension + 4) : value;
            }
            return String.IsNullOrEmpty(installDirectory) ? null : Path.Combine(installDirectory, UninstallExecutable);
        }

        private static byte[] ReadResource(string name)
        {
            using (Stream source = typeof(InstallerEngine).Assembly.GetManifestResourceStream(name))
            {
                if (source == null)
                {
                    throw new InvalidDataException("The embedded resource " + name + " is missing.");
                }
                using (MemoryStream buffer = new MemoryStream())
                {
                    source.CopyTo(buffer);
                    return buffer.ToArray();
                }
            }
        }

        /// <summary>
        /// Reads the tab-separated manifest the build writes. Rows are "meta", name, value or
        /// "file", relative path with "/", size in bytes, SHA-256 in hex. Blank lines are
        /// skipped; any other row is an error.
        /// </summary>
        private static PayloadManifest ReadPayloadManifest()
        {
            PayloadManifest manifest = new PayloadManifest();
            string[] lines = Encoding.UTF8.GetString(ReadResource(Program.ManifestResource)).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            for (int index = 0; index < lines.Length; index++)
            {
                string line = lines[index].TrimStart('\uFEFF');
                if (line.Trim().Length == 0)
                {
                    continue;
                }

                string[] columns = line.Split('\t');
                long size;
                if (columns.Length == 3 && columns[0] == "meta")
                {
                    manifest.Metadata[columns[1]] = columns[2];
                }
                else if (columns.Length == 4 && columns[0] == "file" &&
                    Int64.TryParse(columns[2], NumberStyles.None, CultureInfo.InvariantCulture, out size))
                {
                    string relative = columns[1].Replace('\\', '/');
                    manifest.Entries[relative] = new ManifestEntry { RelativePath = relative, Size = size, Sha256 = columns[3].ToLowerInvariant() };
                }
                else
                {
                    throw new InvalidDataException("Malformed payload manifest row " + (index + 1).ToString(CultureInfo.InvariantCulture) + ".");
                }
            }
            return manifest;
        }

        /// <summary>
        /// Throws InvalidDataException unless the manifest names this product, version and release
        /// sequence, and the archive holds exactly the manifest's files with their sizes and
        /// SHA-256 hashes.
        /// </summary>
        private static void VerifyPayload(byte[] payload, PayloadManifest manifest)
        {
            string value;
            if (!manifest.Metadata.TryGetValue("product", out value) || value != Program.InstalledAppDisplayName ||
                !manifest.Metadata.TryGetValue("version", out value) || value != Program.PublicVersion ||
                !manifest.Metadata.TryGetValue("release_sequence", out value) || value != Program.ReleaseSequence.ToString(CultureInfo.InvariantCulture))
            {
                throw new InvalidDataException("The payload manifest is for another product or build.");
            }
            if (manifest.Entries.Count == 0)
            {
                throw new InvalidDataException("The payload manifest lists no files.");
            }

            int seen = 0;
            using (ZipArchive archive = new ZipArchive(new MemoryStream(payload), ZipArchiveMode.Read))
            using (SHA256 sha = SHA256.Create())
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // Folder entries have an empty name and carry no data.
                    if (entry.Name.Length == 0)
                    {
                        continue;
                    }

                    string relative = entry.FullName.Replace('\\', '/');
                    ManifestEntry expected;
                    if (!manifest.Entries.TryGetValue(relative, out expected))
                    {
                        throw new InvalidDataException("The payload holds a file the manifest does not list: " + relative);
                    }

                    byte[] hash;
                    long size;
                    using (Stream data = entry.Open())
                    using (MemoryStream buffer = new MemoryStream())
                    {
                        data.CopyTo(buffer);
                        size = buffer.Length;
                        hash = sha.ComputeHash(buffer.ToArray());
                    }
                    if (size != expected.Size ||
                        !String.Equals(BitConverter.ToString(hash).Replace("-", ""), expected.Sha256, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidDataException("The payload file does not match its manifest: " + relative);
                    }
                    seen++;
                }
            }
            if (seen != manifest.Entries.Count)
            {
                throw new InvalidDataException("The payload is missing files listed in its manifest.");
            }
        }

        private static void ExtractPayload(byte[] payload, string destination)
        {
            Directory.CreateDirectory(destination);
            using (ZipArchive archive = new ZipArchive(new MemoryStream(payload), ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    if (entry.Name.Length == 0)
                    {
                        continue;
                    }
                    string target = Path.Combine(destination, entry.FullName.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
            }
        }

        /// <summary>
        /// The marker the uninstaller's ValidateInstallRoot reads: it must name the product and
        /// hold "preserve-outside-install-root".
        /// </summary>
        private static void WriteMarker(string directory, string language)
        {
            Dictionary<string, object> marker = new Dictionary<string, object>();
            marker["product"] = Program.InstalledAppDisplayName;
            marker["app_id"] = Program.AppId;
            marker["version"] = Program.PublicVersion;
            marker["release_sequence"] = Program.ReleaseSequence;
            marker["installer_language"] = language;
            marker["install_scope"] = InstallScope;
            marker["installed_utc"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            marker["user_data"] = "preserve-outside-install-root";
            File.WriteAllText(Path.Combine(directory, MarkerFileName), new JavaScriptSerializer().Serialize(marker), new UTF8Encoding(false));
        }

        /// <summary>
        /// Writes the entry that Installed apps lists and the updater and uninstaller read, under
        /// HKLM at the same path they use.
        /// </summary>
        private static void WriteUninstallEntry(string directory, string language)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Program.UninstallRegistryPath))
            {
                if (key == null)
                {
                    throw new InvalidOperationException("The Windows uninstall entry could not be created.");
                }
                key.SetValue("DisplayName", Program.InstalledAppDisplayName, RegistryValueKind.String);
                key.SetValue("DisplayVersion", Program.PublicVersion, RegistryValueKind.String);
                key.SetValue("Publisher", Program.Publisher, RegistryValueKind.String);
                key.SetValue("InstallLocation", directory, RegistryValueKind.String);
                key.SetValue("ReleaseSequence", Program.ReleaseSequence, RegistryValueKind.QWord);
                key.SetValue("InstallerLanguage", language, RegistryValueKind.String);
                key.SetValue("InstallScope", InstallScope, RegistryValueKind.String);
                key.SetValue("UninstallString", "\"" + Path.Combine(directory, UninstallExecutable) + "\"", RegistryValueKind.String);
            }
        }

        /// <summary>
        /// The Start menu shortcut goes into BraroTec under the all-users Programs folder, else
        /// the user's; the desktop one onto the all-users desktop, else the user's. These are the
        /// places the uninstaller cleans. A folder the system does not report (under Mono
        /// CommonPrograms, Programs and CommonDesktopDirectory are empty) is skipped, and so is a
        /// desktop folder that does not exist. An unchecked desktop shortcut is removed from both
        /// desktops.
        /// </summary>
        private static void WriteShortcuts(string directory, bool createDesktopShortcut)
        {
            string target = Path.Combine(directory, ApplicationExecutable);
            string fileName = Program.ShortcutDisplayName + ".lnk";

            string programs = FirstFolder(Environment.SpecialFolder.CommonPrograms, Environment.SpecialFolder.Programs);
            if (programs != null)
            {
                string startMenu = Path.Combine(programs, StartMenuFolderName);
                Directory.CreateDirectory(startMenu);
                WriteShellLink(Path.Combine(startMenu, fileName), target, directory, Program.ShortcutDisplayName);
            }

            if (createDesktopShortcut)
            {
                string desktop = FirstFolder(Environment.SpecialFolder.CommonDesktopDirectory, Environment.SpecialFolder.DesktopDirectory);
                if (desktop != null && Directory.Exists(desktop))
                {
                    WriteShellLink(Path.Combine(desktop, fileName), target, directory, Program.ShortcutDisplayName);
                }
            }
            else
            {
                string[] desktops = DesktopDirectories();
                for (int index = 0; index < desktops.Length; index++)
                {
                    TryDeleteFile(Path.Combine(desktops[index], fileName));
                }
            }
        }

        private static string FirstFolder(Environment.SpecialFolder common, Environment.SpecialFolder user)
        {
            string folder = Environment.GetFolderPath(common);
            if (String.IsNullOrEmpty(folder))
            {
                folder = Environment.GetFolderPath(user);
            }
            return String.IsNullOrEmpty(folder) ? null : folder;
        }

        /// <summary>
        /// The all-users and the user's desktop, leaving out any the system does not report.
        /// </summary>
        private static string[] DesktopDirectories()
        {
            List<string> folders = new List<string>();
            string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
            string user = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            if (!String.IsNullOrEmpty(common)) folders.Add(common);
            if (!String.IsNullOrEmpty(user)) folders.Add(user);
            return folders.ToArray();
        }

        /// <summary>
        /// Writes a .lnk file in the Shell Link binary format ([MS-SHLLINK]) without COM, which
        /// Mono lacks: a ShellLinkHeader, a LinkInfo that names the target by its local path (no
        /// item ID list, which Windows does not need to open a local file), the description and
        /// working folder as Unicode StringData, and the terminal block. All integers are
        /// little-endian.
        /// </summary>
        private static void WriteShellLink(string linkPath, string targetPath, string workingDirectory, string description)
        {
            const int HasLinkInfo = 0x00000002;
            const int HasName = 0x00000004;
            const int HasWorkingDir = 0x00000010;
            const int IsUnicode = 0x00000080;
            const int FileAttributeArchive = 0x00000020;
            const int ShowNormal = 1;
            const int LinkInfoHeaderSize = 0x24;
            const int VolumeIdSize = 0x11;
            const int DriveFixed = 3;

            // LocalBasePath is in the ANSI code page; the Unicode copy is what Windows prefers
            // when the header is 0x24 bytes, so non-ANSI folder names still resolve.
            byte[] basePathAnsi = Encoding.Default.GetBytes(targetPath + "\0");
            byte[] basePathUnicode = Encoding.Unicode.GetBytes(targetPath + "\0");
            int volumeIdOffset = LinkInfoHeaderSize;
            int basePathOffset = volumeIdOffset + VolumeIdSize;
            int suffixOffset = basePathOffset + basePathAnsi.Length;
            int basePathUnicodeOffset = suffixOffset + 1;
            int suffixUnicodeOffset = basePathUnicodeOffset + basePathUnicode.Length;
            int linkInfoSize = suffixUnicodeOffset + 2;

            using (MemoryStream buffer = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(buffer))
            {
                // ShellLinkHeader, 76 bytes. The CLSID is 00021401-0000-0000-C000-000000000046;
                // the times, file size, icon index and hot key are left 0.
                writer.Write(0x4C);
                writer.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                writer.Write(HasLinkInfo | HasName | HasWorkingDir | IsUnicode);
                writer.Write(FileAttributeArchive);
                writer.Write(0L);
                writer.Write(0L);
                writer.Write(0L);
                writer.Write(0);
                writer.Write(0);
                writer.Write(ShowNormal);
                writer.Write((short)0);
                writer.Write((short)0);
                writer.Write(0);
                writer.Write(0);

                // LinkInfo with VolumeIDAndLocalBasePath: header, VolumeID (fixed drive, serial
                // 0, empty label), LocalBasePath, an empty CommonPathSuffix, then the Unicode
                // forms of both.
                writer.Write(linkInfoSize);
                writer.Write(LinkInfoHeaderSize);
                writer.Write(1);
                writer.Write(volumeIdOffset);
                writer.Write(basePathOffset);
                writer.Write(0);
                writer.Write(suffixOffset);
                writer.Write(basePathUnicodeOffset);
                writer.Write(suffixUnicodeOffset);
                writer.Write(VolumeIdSize);
                writer.Write(DriveFixed);
                writer.Write(0);
                writer.Write(0x10);
                writer.Write((byte)0);
                writer.Write(basePathAnsi);
                writer.Write((byte)0);
                writer.Write(basePathUnicode);
                writer.Write((short)0);

                // StringData in flag order: NAME_STRING, then WORKING_DIR, each a character count
                // and UTF-16 text without a terminator.
                WriteCountedString(writer, description);
                WriteCountedString(writer, workingDirectory);

                // TerminalBlock: a 4-byte size below 4 ends the ExtraData.
                writer.Write(0);
                writer.Flush();
                File.WriteAllBytes(linkPath, buffer.ToArray());
            }
        }

        private static void WriteCountedString(BinaryWriter writer, string value)
        {
            writer.Write((ushort)value.Length);
            writer.Write(Encoding.Unicode.GetBytes(value));
        }

        /// <summary>
        /// Clears attributes first so read-only files do not stop the delete. Errors are logged
        /// and ignored.
        /// </summary>
        private static void TryDeleteDirectory(string path)
        {
            try
            {
                if (!Directory.Exists(path)) return;
                string[] files = Directory.GetFiles(path, "*", SearchOption.AllDirectories);
                for (int index = 0; index < files.Length; index++)
                {
                    File.SetAttributes(files[index], FileAttributes.Normal);
                }
                Directory.Delete(path, true);
            }
            catch (Exception error)
            {
                WriteLog("folder-cleanup-failure", path + Environment.NewLine + error);
            }
        }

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
    }
}
