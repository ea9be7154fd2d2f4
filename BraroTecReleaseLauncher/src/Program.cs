/*
 * Ensures a single instance per logon session, checks that the installed package files are
 * present, runs a bundled updater and waits for it, then runs the packaged runtime and waits for
 * it, copying its output into a rotating log under the user's local application data. Main drives
 * the whole sequence while holding a named mutex. A second launch either brings an existing window
 * titled AppTitle to the front or polls until the earlier instance releases the mutex. Failures
 * are logged and shown in a message box, with known phrases translated for Traditional Chinese or
 * Russian settings. The runtime's exit code becomes the launcher's exit code.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace BraroTec.ReleaseLauncher
{
    internal static class Program
    {
        private const string AppTitle = "BraroTec — Zenviza";
        private const string AppUserModelId = "BraroTec.Zenviza";
        /// <summary>
        /// Every launcher that uses this exact string in the same session shares one mutex, so
        /// launchers built with different names do not exclude each other.
        /// </summary>
        private const string MutexName = @"Local\BraroTec_Zenviza_ProductionLauncher_0_9_7";
        private const string RuntimeExecutable = "BraroTecRuntime.exe";
        private const string UpdaterExecutable = "BraroTecUpdater.exe";
        private const string PublicVersion = "1.1.9";
        /// <summary>
        /// This is 5 MiB, or 5,242,880 bytes. RotateLog checks it only at startup, so a single run
        /// can push the file past it.
        /// </summary>
        private const long MaxLogBytes = 5L * 1024L * 1024L;
        /// <summary>
        /// Number of numbered backups kept beside the live log: .1 through .3.
        /// </summary>
        private const int MaxRotatedLogs = 3;
        /// <summary>
        /// With a 250 ms poll this allows 80 WaitOne attempts. Elapsed counts only nominal poll
        /// time, so real waiting can run longer than 20 seconds when window lookups take time.
        /// </summary>
        private const int InstanceTransitionWaitMilliseconds = 20000;
        private const int InstanceTransitionPollMilliseconds = 250;

        /// <summary>
        /// Acquired means this process now owns the mutex and should launch. Activated and TimedOut
        /// both end Main with exit code 0.
        /// </summary>
        private enum InstanceTransitionResult
        {
            Acquired,
            Activated,
            TimedOut
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, Int32 nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SetCurrentProcessExplicitAppUserModelID(string appId);

        /// <summary>
        /// Sets an explicit taskbar identity so the launcher's windows group under AppUserModelId.
        /// Windows expects this before any UI is shown, which is why Main calls it first. A
        /// negative HRESULT or any interop exception yields false, and Main ignores the result
        /// either way.
        /// </summary>
        private static bool TrySetTaskbarIdentity()
        {
            try
            {
                return SetCurrentProcessExplicitAppUserModelID(AppUserModelId) >= 0;
            }
            catch
            {
                return false;
            }
        }

        [STAThread]
        private static int Main(string[] args)
        {
            TrySetTaskbarIdentity();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Mutex instanceMutex = null;
            // Drives the finally block: ReleaseMutex is attempted only when this thread holds the
            // mutex, because releasing an unowned mutex throws.
            bool ownsInstance = false;
            try
            {
                // Local\ scopes the name to the current logon session. When ownsInstance is false
                // this thread does not own the mutex and must wait for it below.
                instanceMutex = new Mutex(true, MutexName, out ownsInstance);
                if (!ownsInstance)
                {
                    // A window already titled AppTitle is focused, and the launcher exits 0
                    // without launching again.
                    if (BringExistingProductWindowToFront())
                    {
                        return 0;
                    }

                    // Reached when the mutex exists but no matching window is found yet, for
                    // example while a previous launcher is still starting or shutting down.
                    InstanceTransitionResult transition = WaitForPreviousInstanceOrActivate(instanceMutex);
                    if (transition == InstanceTransitionResult.Activated)
                    {
                        return 0;
                    }
                    if (transition == InstanceTransitionResult.TimedOut)
                    {
                        // The busy message is passed as written. LocalizeLauncherText replaces it
                        // only for Traditional Chinese or Russian settings, so every other
                        // language shows the original text.
                        MessageBox.Show(LocalizeLauncherText("이전 BraroTec — Zenviza가 시작 또는 종료 중입니다. 잠시 후 다시 실행해 주세요."), AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return 0;
                    }
                    // WaitOne succeeded, so this thread now holds the mutex and the finally block
                    // must release it.
                    ownsInstance = true;
                }

                // Root is later wrapped by Quote. A path ending in a backslash just before the
                // closing quote would make the command-line parser treat that quote as escaped, so
                // trailing separators are trimmed here.
                string root = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                // Creates and rotates the log before anything writes to it; the path is also
                // needed by the catch below.
                string logPath = PrepareLogPath();

                string runtime;
                string updater;
                try
                {
                    runtime = Path.Combine(root, RuntimeExecutable);
                    updater = Path.Combine(root, UpdaterExecutable);
                    // The messages thrown here match keys in LocalizeLauncherText, so the catch
                    // below shows them translated inside the failure text.
                    if (!File.Exists(runtime))
                    {
                        throw new FileNotFoundException("BraroTec packaged runtime was not found.", runtime);
                    }
                    if (!File.Exists(updater))
                    {
                        throw new FileNotFoundException("BraroTec automatic updater was not found.", updater);
                    }

                    string indexHtml = Path.Combine(root, "gui_foundation", "static", "index.html");
                    string host = Path.Combine(root, "gui_foundation", "webview2_host", "BraroTecWebView2Host.exe");
                    string nativeShell = Path.Combine(root, "gui_foundation", "native_shell", "BraroTecNativeShell.exe");
                    // All three GUI files must exist. One missing file aborts with the same
                    // message regardless of which file it is.
                    if (!File.Exists(indexHtml) || !File.Exists(host) || !File.Exists(nativeShell))
                    {
                        throw new InvalidOperationException("BraroTec release data is incomplete. Reinstall the signed package.");
                    }

                    // Exit codes 10 and 20 end the launcher with 0 without starting the runtime.
                    // Any other code continues to the installed runtime, including the 0 that
                    // RunUpdater returns when the updater fails.
                    int updateExit = RunUpdater(root, updater, logPath);
                    if (updateExit == 10 || updateExit == 20)
                    {
                        return 0;
                    }

                    int exitCode = RunRuntime(root, runtime, logPath);
                    // A non-zero runtime exit code is reported with the log path and is also
                    // returned as the launcher's own exit code.
                    if (exitCode != 0)
                    {
                        ShowFailure("BraroTec — Zenviza could not start or closed with an error.\n\nDiagnostic log:\n" + logPath);
                    }
                    return exitCode;
                }
                catch (Exception ex)
                {
                    // ex.ToString keeps the stack trace in the log, while the dialog shows only
                    // ex.Message.
                    AppendLog(logPath, "[LAUNCHER FATAL] " + ex.ToString());
                    ShowFailure("BraroTec — Zenviza could not start.\n\n" + ex.Message + "\n\nDiagnostic log:\n" + logPath);
                    return 1;
                }
            }
            finally
            {
                if (ownsInstance && instanceMutex != null)
                {
                    // Swallowing a release error keeps it from replacing Main's return value or an
                    // exception already in flight.
                    try { instanceMutex.ReleaseMutex(); } catch { }
                }
                if (instanceMutex != null)
                {
                    instanceMutex.Dispose();
                }
            }
        }

        /// <summary>
        /// Polls the mutex in 250 ms slices rather than one long wait. Between slices it checks
        /// whether the other instance has opened its window, and focuses that window instead of
        /// continuing to wait.
        /// </summary>
        private static InstanceTransitionResult WaitForPreviousInstanceOrActivate(Mutex mutex)
        {
            int elapsed = 0;
            while (elapsed < InstanceTransitionWaitMilliseconds)
            {
                try
                {
                    if (mutex.WaitOne(InstanceTransitionPollMilliseconds))
                    {
                        return InstanceTransitionResult.Acquired;
                    }
                }
                catch (AbandonedMutexException)
                {
                    // An abandoned mutex is still acquired by the waiting thread, so it counts as
                    // ownership.
                    return InstanceTransitionResult.Acquired;
                }

                elapsed += InstanceTransitionPollMilliseconds;
                if (BringExistingProductWindowToFront())
                {
                    return InstanceTransitionResult.Activated;
                }
            }
            // After 80 unsuccessful slices, Main shows the busy message and exits without
            // launching.
            return InstanceTransitionResult.TimedOut;
        }

        /// <summary>
        /// Finds a top-level window by exact title, so any window titled AppTitle matches. Returns
        /// true once a window is found, whether or not SetForegroundWindow succeeds.
        /// </summary>
        private static bool BringExistingProductWindowToFront()
        {
            IntPtr existing = FindWindow(null, AppTitle);
            if (existing == IntPtr.Zero) return false;
            // 9 is SW_RESTORE, which un-minimizes the window before it is brought forward.
            if (IsIconic(existing)) ShowWindow(existing, 9);
            SetForegroundWindow(existing);
            return true;
        }

        /// <summary>
        /// Falls back to the install folder when the local application data path is unavailable.
        /// CreateDirectory does nothing if the folder already exists.
        /// </summary>
        private static string PrepareLogPath()
        {
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (string.IsNullOrWhiteSpace(local)) local = AppDomain.CurrentDomain.BaseDirectory;
            string logDir = Path.Combine(local, "BraroTec", "Zenviza", "runtime", "logs");
            Directory.CreateDirectory(logDir);
            string path = Path.Combine(logDir, "brarotec_zenviza_launcher.log");
            RotateLog(path);
            return path;
        }

        /// <summary>
        /// Example with a 6 MB log: .3 is deleted, .2 becomes .3, .1 becomes .2 and the live file
        /// becomes .1, so the next write starts a new file. A missing log, or one under 5 MiB, is
        /// left untouched.
        /// </summary>
        private static void RotateLog(string path)
        {
            try
            {
                FileInfo info = new FileInfo(path);
                if (!info.Exists || info.Length < MaxLogBytes) return;
                string oldest = path + "." + MaxRotatedLogs.ToString(CultureInfo.InvariantCulture);
                if (File.Exists(oldest)) File.Delete(oldest);
                // Renaming runs from the highest index down so each target name is already free.
                // Ascending order would make File.Move fail on an existing file.
                for (int index = MaxRotatedLogs - 1; index >= 1; index--)
                {
                    string source = path + "." + index.ToString(CultureInfo.InvariantCulture);
                    string target = path + "." + (index + 1).ToString(CultureInfo.InvariantCulture);
                    if (File.Exists(source)) File.Move(source, target);
                }
                File.Move(path, path + ".1");
            }
            catch
            {
                // Log rotation is diagnostic-only and must never block startup.
            }
        }

        /// <summary>
        /// Runs the updater hidden and waits with no timeout. If it cannot start, or any exception
        /// occurs, this returns 0 and startup proceeds with the installed version; otherwise the
        /// updater's own exit code goes back to Main.
        /// </summary>
        private static int RunUpdater(string root, string updater, string logPath)
        {
            try
            {
                ProcessStartInfo updateInfo = new ProcessStartInfo();
                updateInfo.FileName = updater;
                updateInfo.Arguments = "--startup-check --parent-pid " + Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture);
                updateInfo.WorkingDirectory = root;
                updateInfo.UseShellExecute = false;
                updateInfo.CreateNoWindow = true;
                updateInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // The child environment starts as a copy of the launcher's, and these removals
                // keep the three variables out of the updater. Removing an absent key does
                // nothing.
                updateInfo.EnvironmentVariables.Remove("BRAROTEC_SAAS_URL");
                updateInfo.EnvironmentVariables.Remove("BRAROTEC_ZENVIZA_SAAS_ACCESS_TOKEN");
                updateInfo.EnvironmentVariables.Remove("BRAROTEC_SAAS_ENABLED");

                using (Process process = Process.Start(updateInfo))
                {
                    if (process == null)
                    {
                        AppendLog(logPath, "[UPDATER] The updater process could not be started; continuing with the installed version.");
                        return 0;
                    }
                    process.WaitForExit();
                    AppendLog(logPath, "[UPDATER] Exit code: " + process.ExitCode.ToString(CultureInfo.InvariantCulture));
                    return process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                AppendLog(logPath, "[UPDATER] Startup check failed open: " + ex.ToString());
                return 0;
            }
        }

        /// <summary>
        /// Runs the runtime hidden, captures stdout and stderr into the log, and blocks until the
        /// runtime exits. Its exit code flows straight back to Main.
        /// </summary>
        private static int RunRuntime(string root, string runtime, string logPath)
        {
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (string.IsNullOrWhiteSpace(local))
            {
                local = root;
            }
            // Falls back to the install root, mirroring PrepareLogPath's fallback.
            string profileRoot = Path.Combine(local, "BraroTec", "Zenviza", "runtime", "gui_webview2_profile");
            Directory.CreateDirectory(profileRoot);

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = runtime;
            // With root C:\App this produces --root "C:\App" --profile-root
            // "<local>\...\gui_webview2_profile". Blank values would be dropped by JoinArguments.
            startInfo.Arguments = JoinArguments("--root", Quote(root), "--profile-root", Quote(profileRoot));
            startInfo.WorkingDirectory = root;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.StandardOutputEncoding = Encoding.UTF8;
            startInfo.StandardErrorEncoding = Encoding.UTF8;
            startInfo.EnvironmentVariables.Remove("BRAROTEC_SAAS_URL");
            startInfo.EnvironmentVariables.Remove("BRAROTEC_ZENVIZA_SAAS_ACCESS_TOKEN");
            startInfo.EnvironmentVariables.Remove("BRAROTEC_SAAS_ENABLED");
            startInfo.EnvironmentVariables["BRAROTEC_PRODUCTION_LAUNCH"] = "1";
            startInfo.EnvironmentVariables["BRAROTEC_PACKAGED_RUNTIME"] = "1";
            startInfo.EnvironmentVariables["BRAROTEC_ZENVIZA_I18N_SKIP_PYCACHE_PURGE"] = "1";
            startInfo.EnvironmentVariables["BRAROTEC_APP_ROOT"] = root;
            startInfo.EnvironmentVariables["BRAROTEC_ZENVIZA_APP_ROOT"] = root;
            // These are standard Python settings. They request UTF-8 I/O to match the UTF-8
            // decoding of the redirected streams, unbuffered output so lines reach the log
            // promptly, and no bytecode files.
            startInfo.EnvironmentVariables["PYTHONUTF8"] = "1";
            startInfo.EnvironmentVariables["PYTHONIOENCODING"] = "utf-8:backslashreplace";
            startInfo.EnvironmentVariables["PYTHONLEGACYWINDOWSSTDIO"] = "0";
            startInfo.EnvironmentVariables["PYTHONUNBUFFERED"] = "1";
            startInfo.EnvironmentVariables["PYTHONDONTWRITEBYTECODE"] = "1";

            // Output and error events can arrive on different threads, so every write to the
            // shared writer goes through this lock.
            object logLock = new object();
            using (StreamWriter log = new StreamWriter(logPath, true, new UTF8Encoding(false)))
            {
                // Each line reaches the file immediately, so the log stays current even if the
                // launcher is killed.
                log.AutoFlush = true;
                log.WriteLine();
                log.WriteLine("============================================================");
                log.WriteLine("[{0:yyyy-MM-dd HH:mm:ss}] BraroTec — Zenviza packaged launch", DateTime.Now);
                log.WriteLine("Root: {0}", root);
                log.WriteLine("Runtime: {0}", runtime);

                using (Process process = new Process())
                {
                    process.StartInfo = startInfo;
                    process.OutputDataReceived += (object sender, DataReceivedEventArgs eventArgs) =>
                    {
                        // Null Data marks the end of that stream, not an empty line.
                        if (eventArgs.Data == null) return;
                        lock (logLock) log.WriteLine("[OUT] " + eventArgs.Data);
                    };
                    process.ErrorDataReceived += (object sender, DataReceivedEventArgs eventArgs) =>
                    {
                        if (eventArgs.Data == null) return;
                        lock (logLock) log.WriteLine("[ERR] " + eventArgs.Data);
                    };
                    if (!process.Start())
                    {
                        throw new InvalidOperationException("The BraroTec packaged runtime process could not be started.");
                    }
                    // Asynchronous reads must begin after Start. Without them, a child that writes
                    // a lot of output could fill the pipe and block.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    // The parameterless WaitForExit also waits for both redirected streams to
                    // finish, so every output line is logged before the exit-code line.
                    process.WaitForExit();
                    lock (logLock) log.WriteLine("[{0:yyyy-MM-dd HH:mm:ss}] Exit code: {1}", DateTime.Now, process.ExitCode);
                    return process.ExitCode;
                }
            }
        }

        /// <summary>
        /// Drops null or whitespace-only values and trims the rest before joining them with single
        /// spaces. With no usable values the result is an empty string.
        /// </summary>
        private static string JoinArguments(params string[] values)
        {
            System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
            foreach (string value in values)
            {
                if (!string.IsNullOrWhiteSpace(value)) parts.Add(value.Trim());
            }
            return string.Join(" ", parts.ToArray());
        }

        /// <summary>
        /// Wraps value in double quotes and escapes embedded quotes as \". Other backslashes are
        /// left unchanged, which is why Main trims root.
        /// </summary>
        private static string Quote(string value)
        {
            return "\"" + value.Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Opens, appends to and closes the file on every call, prefixing a timestamp and writing
        /// no BOM.
        /// </summary>
        private static void AppendLog(string path, string value)
        {
            try
            {
                File.AppendAllText(path, "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] " + value + Environment.NewLine, new UTF8Encoding(false));
            }
            catch
            {
                // Diagnostic logging must never block product startup.
            }
        }

        /// <summary>
        /// Picks a language, and for Traditional Chinese or Russian replaces known phrases anywhere
        /// inside message. Composed texts that carry exception messages and log paths are therefore
        /// translated piece by piece. Any other language gets message unchanged.
        /// </summary>
        private static string LocalizeLauncherText(string message)
        {
            CultureInfo ui = CultureInfo.CurrentUICulture;
            // For Chinese the full culture name is kept so zh-TW can be recognized. Other cultures
            // reduce to two letters, so ru-RU becomes ru.
            string language = ui.TwoLetterISOLanguageName == "zh" ? ui.Name : ui.TwoLetterISOLanguageName;
            try
            {
                string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                FileInfo preferences = new FileInfo(Path.Combine(local, "BraroTec", "Zenviza", "gui_preferences.json"));
                // The 64 KiB cap avoids reading a large preferences file. A ui_language value
                // found there overrides the system culture.
                if (preferences.Exists && preferences.Length <= 65536L)
                {
                    string value = File.ReadAllText(preferences.FullName, Encoding.UTF8);
                    // Only zh-TW, zh-Hant-TW, or ko, en, ja, vi or ru with an optional suffix are
                    // accepted, case-insensitively. Any other value leaves the system language in
                    // place.
                    Match match = Regex.Match(value, "\"ui_language\"\\s*:\\s*\"(zh[-_]TW|zh[-_]Hant[-_]TW|(?:ko|en|ja|vi|ru)(?:[-_][a-zA-Z]+)?)\"", RegexOptions.IgnoreCase);
                    if (match.Success) language = match.Groups[1].Value;
                }
            }
            catch (IOException)
            {
                // The system language remains sufficient for launcher diagnostics.
            }
            catch (UnauthorizedAccessException)
            {
                // The system language remains sufficient for launcher diagnostics.
            }

            // Example: a preference of "zh_Hant_TW" normalizes to zh-hant-tw and takes the
            // Traditional Chinese branch.
            string normalized = language.Replace('_', '-').ToLowerInvariant();
            if (normalized == "zh-tw" || normalized == "zh-hant-tw")
            {
                return message
                    .Replace("이전 BraroTec — Zenviza가 시작 또는 종료 중입니다. 잠시 후 다시 실행해 주세요.", "BraroTec — Zenviza 正在啟動或關閉，請稍後再試。")
                    .Replace("BraroTec — Zenviza could not start or closed with an error.", "BraroTec — Zenviza 無法啟動，或因發生錯誤而關閉。")
                    .Replace("BraroTec — Zenviza could not start.", "無法啟動 BraroTec — Zenviza。")
                    .Replace("BraroTec packaged runtime was not found.", "找不到 BraroTec 隨附的執行環境。")
                    .Replace("BraroTec automatic updater was not found.", "找不到 BraroTec 自動更新程式。")
                    .Replace("BraroTec release data is incomplete. Reinstall the signed package.", "BraroTec 程式檔案不完整。請使用已簽署的安裝套件重新安裝。")
                    .Replace("The BraroTec packaged runtime process could not be started.", "無法啟動 BraroTec 隨附的執行環境。")
                    .Replace("Diagnostic log:", "診斷記錄：");
            }
            // Region variants such as ru-RU or ru_UA collapse to ru. The check below ignores case,
            // so "RU" from the preferences file also matches.
            if (normalized.StartsWith("ru-", StringComparison.Ordinal)) language = "ru";
            if (!string.Equals(language, "ru", StringComparison.OrdinalIgnoreCase)) return message;
            return message
                .Replace("이전 BraroTec — Zenviza가 시작 또는 종료 중입니다. 잠시 후 다시 실행해 주세요.", "BraroTec — Zenviza ещё запускается или завершает работу. Повторите попытку через несколько секунд.")
                .Replace("BraroTec — Zenviza could not start or closed with an error.", "Не удалось запустить BraroTec — Zenviza, либо приложение завершило работу с ошибкой.")
                .Replace("BraroTec — Zenviza could not start.", "Не удалось запустить BraroTec — Zenviza.")
                .Replace("BraroTec packaged runtime was not found.", "Среда выполнения BraroTec не найдена.")
                .Replace("BraroTec automatic updater was not found.", "Модуль автоматического обновления BraroTec не найден.")
                .Replace("BraroTec release data is incomplete. Reinstall the signed package.", "Файлы приложения неполны. Переустановите BraroTec из официального пакета.")
                .Replace("The BraroTec packaged runtime process could not be started.", "Не удалось запустить среду выполнения BraroTec.")
                .Replace("Diagnostic log:", "Журнал диагностики:");
        }

        /// <summary>
        /// Every failure dialog goes through localization first, including the exception text and
        /// log path embedded in message.
        /// </summary>
        private static void ShowFailure(string message)
        {
            MessageBox.Show(LocalizeLauncherText(message), AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
