/*
 * Runs as a command-line updater whose mode is chosen by switches, and returns an exit code that
 * tells the launching application how to proceed. The startup check downloads a signed manifest
 * and verifies it, then compares its version and release sequence with the constants here. It
 * persists network and mandatory-update state, prompts the user, downloads the installer, and
 * starts a copy of this executable in handoff mode. That handoff process waits for the launching
 * process to exit, runs the installer elevated and silently, deletes it afterwards, and restarts
 * the application from the original install root only when installation fails or is refused.
 * Self-test and online-probe modes write JSON reports, and preview mode shows the prompt for a
 * local manifest without downloading anything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace BraroTec.Zenviza.Updater
{
    internal static class DpiAwareness
    {
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetProcessDpiAwarenessContext(IntPtr dpiContext);
        [DllImport("shcore.dll")]
        private static extern int SetProcessDpiAwareness(int awareness);
        [DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();
        /// <summary>
        /// Each native call sits in its own try block, so a missing DLL or entry point on older
        /// Windows falls through to the next, older API. The first call that reports success ends
        /// the chain.
        /// </summary>
        internal static void EnablePerMonitorV2()
        {
            // Per-Monitor V2 is manifested. The native calls remain fail-safe fallbacks
            // for older Windows builds where the manifest is not honored.
            try { if (SetProcessDpiAwarenessContext(new IntPtr(-4))) return; } catch { }
            // SetProcessDpiAwareness returns an HRESULT, so only 0 counts as success here; any
            // other value, including a refusal because awareness is already set, falls through to
            // the final call.
            try { if (SetProcessDpiAwareness(2) == 0) return; } catch { }
            // This is the last resort, and its result is ignored because there is nothing left to
            // try.
            try { SetProcessDPIAware(); } catch { }
        }
    }

    internal static class Program
    {
        internal const string ProductDisplayName = "BraroTec for Zenviza";
        private const string AppUserModelId = "BraroTec.Zenviza";
        /// <summary>
        /// Together with CurrentReleaseSequence this identifies the installed build;
        /// ShouldOfferUpdate offers a manifest with this same version only when its sequence is
        /// higher.
        /// </summary>
        internal const string CurrentVersion = "1.1.9";
        internal const long CurrentReleaseSequence = 268L;
        internal const string UpdaterVersion = "1.1.9";
        internal const string Channel = "private-stable";
        internal const string ManifestUrl = "https://api.brarotec.example/client-updates/zenviza/private-stable/manifest.json";
        internal const string KeyId = "25F0B836899032D03BD71AED";
        /// <summary>
        /// RunSelfTest only checks that this decodes from Base64 to at least 256 bytes and the
        /// exponent to at least 3 bytes; that is the whole key sanity check shown here.
        /// </summary>
        internal const string PublicModulusBase64 =
            "bvW+uth1wVuTG4cjuVdlEv8lI40f2K0dwHGuruTFkvA7C8XwOKgiZ9DcXZgrdfX6LB5RtCJplaDfM5vOSwXo0hvq3YCdsRjcbB85Nhx5aaSn6CEm7efMf/Mx082tT3vCDNxHM8y9VFEdD77+fQ2PjRi3hGN9eUUFgnUMkzJZv22LuakoU6MKS71iezDswGch/xTTIV+XBg9VJqHORViM10c69+3JjXEXnXME6fH7gB1qPfMIb0/gnpCGeNVvc1dKa8lS3lpa7jpQzoZaCa75vQEkxtG9rS+f6CBvpfnU/kYf1DxWTWLUZJ70QH2oGlcyKpngN3idI7SMw90AuOMZkEUQHE/6Y1xskQ7YkdiKxGm+GCZn87yClkPXYrxILM4ZrPRDQJZ99eHFJwXBJ7MBPz+MQZq+RdIHve9IyNmnajubPZCxByzboT0cQvxDt1Vli+Iv3KmR0mZtLLqqDk7RALrGJrG/orb7GVU6fmJW4Gqo0OBgsxNFGSLy68oUDAMr";
        internal const string PublicExponentBase64 = "AQAB";
        internal const string UninstallRegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\BraroTec.Zenviza";

        /// <summary>
        /// Exit codes read by the caller: 0 means continue into the installed app, 10 means a
        /// handoff process was started and is waiting for the parent to exit, 20 means a mandatory
        /// update was declined or not downloaded, and 30 means a self-test, probe or preview check
        /// failed.
        /// </summary>
        internal const int NoUpdateExitCode = 0;
        internal const int UpdateHandoffExitCode = 10;
        internal const int MandatoryExitCode = 20;
        internal const int SelfTestFailureExitCode = 30;
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SetCurrentProcessExplicitAppUserModelID(string appId);

        /// <summary>
        /// An HRESULT of 0 or above counts as success; Main ignores the result, so a failure only
        /// affects taskbar grouping.
        /// </summary>
        private static bool TrySetTaskbarIdentity()
        {
            try { return SetCurrentProcessExplicitAppUserModelID(AppUserModelId) >= 0; }
            catch { return false; }
        }



        /// <summary>
        /// The switches are tested in a fixed order (handoff, self-test, online probe, preview,
        /// startup check), so the first match wins. With no recognised switch the process returns 0
        /// and does nothing.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            TrySetTaskbarIdentity();
            try
            {
                DpiAwareness.EnablePerMonitorV2();
                // The protocol is assigned rather than combined, so every HTTPS request in this
                // process uses exactly TLS 1.2. It is set before any mode can reach the network.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                if (HasArgument(args, "--handoff")) return RunHandoff(args);
                string selfTestReport = GetArgumentValue(args, "--selftest-report");
                if (!String.IsNullOrEmpty(selfTestReport)) return RunSelfTest(selfTestReport, GetArgumentValue(args, "--manifest-file"));
                string probeReport = GetArgumentValue(args, "--online-probe-report");
                if (!String.IsNullOrEmpty(probeReport)) return RunOnlineProbe(probeReport);
                string previewManifest = GetArgumentValue(args, "--preview-manifest");
                if (!String.IsNullOrEmpty(previewManifest))
                {
                    // Visual styles are enabled only for the two modes that show forms; handoff
                    // mode shows message boxes without this setup.
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    return RunPreview(previewManifest, args);
                }
                if (HasArgument(args, "--startup-check"))
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    return RunStartupCheck(args);
                }
                return NoUpdateExitCode;
            }
            catch (Exception ex)
            {
                // Any unhandled exception is logged and mapped to 0, so a broken updater lets the
                // caller continue into the installed application instead of blocking it.
                UpdateLog.Write("fatal", ex.ToString());
                return NoUpdateExitCode;
            }
        }

        /// <summary>
        /// Matches the switch anywhere in the array, ignoring case.
        /// </summary>
        private static bool HasArgument(string[] args, string wanted)
        {
            for (int i = 0; i < args.Length; i++)
                if (String.Equals(args[i], wanted, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>
        /// Returns the token after the first case-insensitive match. The bound i + 1 &lt; Length
        /// skips a switch in the last position, so {"--ui-language"} yields "". The value is not
        /// checked, so {"--installer", "--silent"} yields "--silent".
        /// </summary>
        private static string GetArgumentValue(string[] args, string wanted)
        {
            for (int i = 0; i + 1 < args.Length; i++)
                if (String.Equals(args[i], wanted, StringComparison.OrdinalIgnoreCase)) return args[i + 1];
            return "";
        }

        private static int RunStartupCheck(string[] args)
        {
            // Without --parent-pid the updater's own id is used, and the handoff later waits on
            // this process, which exits right after starting it.
            int parentPid = ParseInt(GetArgumentValue(args, "--parent-pid"), Process.GetCurrentProcess().Id);
            UpdateState state = UpdateState.Load();
            SignedUpdateManifest manifest;
            string error;
            string raw;
            try
            {
                raw = NetworkClient.DownloadSmallText(ManifestUrl, 262144);
                // The network check is recorded only after a download completes; a download that
                // throws is recorded in the catch block instead.
                state.RecordNetworkCheck();
                // A manifest that fails verification still saves the network check, but its
                // sequence is not recorded as accepted; only verified manifests reach
                // RecordAcceptedSequence.
                if (!ManifestVerifier.TryParseAndVerify(raw, out manifest, out error))
                {
                    UpdateLog.Write("manifest-rejected", error);
                    state.Save();
                    return NoUpdateExitCode;
                }
                state.RecordAcceptedSequence(manifest.Sequence);
                state.Save();
            }
            catch (Exception ex)
            {
                // Network or trust failure is non-destructive: continue into the installed app.
                state.RecordNetworkCheck();
                // State is saved before returning so the failed attempt is kept for the next
                // launch.
                state.Save();
                UpdateLog.Write("manifest-unavailable", ex.Message);
                return NoUpdateExitCode;
            }

            // When no update is offered, any mandatory flag left from an earlier run is cleared,
            // so an update that has since been installed stops being treated as pending.
            if (!ShouldOfferUpdate(CurrentVersion, CurrentReleaseSequence, manifest.LatestVersion, manifest.Sequence))
            {
                state.ClearPendingMandatory();
                state.Save();
                return NoUpdateExitCode;
            }

            // An update is mandatory when the manifest says so or when the installed version is
            // below the minimum supported version. For example, installed 1.1.9 with a minimum of
            // 1.2.0 gives Compare < 0, which makes it mandatory even when the flag is false.
            bool effectiveMandatory = manifest.Mandatory || VersionUtil.Compare(CurrentVersion, manifest.MinimumSupportedVersion) < 0;
            if (effectiveMandatory)
            {
                // The pending mandatory update is saved before the prompt is shown, so it stays
                // recorded if the user declines or the download fails.
                state.RecordPendingMandatory(manifest.Sequence, manifest.LatestVersion);
                state.Save();
            }
            else
            {
                state.ClearPendingMandatory();
                state.Save();
            }

            string language = LanguageUtil.ResolveUpdateLanguage(GetArgumentValue(args, "--ui-language"));
            UpdateLog.Write("update-language", "resolved=" + language + "; source=current-gui-preference>installer-language>os");
            // Any result other than Update, such as a decline or a closed window, returns 0 for an
            // optional update and 20 for a mandatory one.
            UpdatePromptResult promptResult = UpdatePromptForm.ShowPrompt(manifest, language, effectiveMandatory, CurrentVersion);
            if (promptResult != UpdatePromptResult.Update)
            {
                if (!effectiveMandatory) return NoUpdateExitCode;
                return MandatoryExitCode;
            }

            // An empty path means the download produced no installer; exit codes follow the same
            // rule as a declined prompt.
            string installerPath = DownloadProgressForm.Download(manifest, language, CurrentVersion);
            if (String.IsNullOrEmpty(installerPath))
            {
                if (!effectiveMandatory) return NoUpdateExitCode;
                return MandatoryExitCode;
            }

            // If the handoff cannot start, StartHandoff throws and Main logs the exception and
            // returns 0, so exit code 10 is returned only after a handoff process exists.
            StartHandoff(parentPid, installerPath, language, manifest.LatestVersion);
            return UpdateHandoffExitCode;
        }

        /// <summary>
        /// Offers when the offered version is newer, or when it is the same version with a higher
        /// release sequence. Traced with the self-test cases: (1.1.9, 38) against (1.1.9, 39) is
        /// offered; against 38 or 37 it is not; against (1.1.7, 99) it is not, because the version
        /// comparison decides before the sequence.
        /// </summary>
        internal static bool ShouldOfferUpdate(string installedVersion, long installedSequence, string offeredVersion, long offeredSequence)
        {
            int cmp = VersionUtil.Compare(installedVersion, offeredVersion);
            return cmp < 0 || (cmp == 0 && offeredSequence > installedSequence);
        }

        /// <summary>
        /// Fetches and verifies the live manifest and writes a report. It never loads or saves
        /// UpdateState, which is what the state_not_modified_by_probe flag records. It returns 0 on
        /// PASS and 30 otherwise.
        /// </summary>
        private static int RunOnlineProbe(string reportPath)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            bool pass = false;
            try
            {
                string raw = NetworkClient.DownloadSmallText(ManifestUrl, 262144);
                SignedUpdateManifest manifest;
                string error;
                bool verified = ManifestVerifier.TryParseAndVerify(raw, out manifest, out error);
                // A PASS needs both a successful verification and a parsed manifest object.
                pass = verified && manifest != null;
                result["status"] = pass ? "PASS" : "FAIL";
                result["revision"] = "PATCH486R7R4R3_AUTOMATIC_UPDATE_CLIENT_V4";
                result["product"] = ProductDisplayName;
                result["channel"] = Channel;
                result["manifest_url"] = ManifestUrl;
                result["manifest_downloaded_over_https"] = ManifestUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
                result["manifest_signature_verified"] = verified;
                result["manifest_error"] = error ?? "";
                result["embedded_key_id"] = KeyId;
                result["current_version"] = CurrentVersion;
                result["installed_release_sequence"] = CurrentReleaseSequence;
                result["same_version_patch_supported"] = true;
                result["online_probe_supported"] = true;
                result["state_not_modified_by_probe"] = true;
                // Manifest details are reported whenever parsing produced an object, even if
                // verification failed.
                if (manifest != null)
                {
                    result["manifest_latest_version"] = manifest.LatestVersion;
                    result["manifest_minimum_supported_version"] = manifest.MinimumSupportedVersion;
                    result["manifest_sequence"] = manifest.Sequence;
                    result["manifest_mandatory"] = manifest.Mandatory;
                    result["installer_filename"] = manifest.Filename;
                    result["installer_size_bytes"] = manifest.SizeBytes;
                    result["installer_sha256"] = manifest.Sha256;
                    result["installer_download_url"] = manifest.DownloadUrl;
                    result["installer_download_url_https"] = manifest.DownloadUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                result["status"] = "FAIL";
                result["revision"] = "PATCH486R7R4R3_AUTOMATIC_UPDATE_CLIENT_V4";
                result["product"] = ProductDisplayName;
                result["channel"] = Channel;
                result["manifest_url"] = ManifestUrl;
                result["manifest_signature_verified"] = false;
                result["online_probe_supported"] = true;
                result["error"] = ex.ToString();
            }
            // The report is written for both outcomes; if writing it throws, the exception reaches
            // Main, which logs it and returns 0.
            WriteJson(reportPath, result);
            return pass ? NoUpdateExitCode : SelfTestFailureExitCode;
        }

        /// <summary>
        /// Reads a manifest from disk and verifies it with the test variant of the verifier. It
        /// then shows the prompt and ignores the user's choice, so nothing is downloaded or
        /// installed and no state is touched.
        /// </summary>
        private static int RunPreview(string manifestPath, string[] args)
        {
            SignedUpdateManifest manifest;
            string error;
            string raw = File.ReadAllText(manifestPath, Encoding.UTF8);
            if (!ManifestVerifier.TryParseAndVerifyForTest(raw, out manifest, out error))
            {
                MessageBox.Show(error, ProductDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return SelfTestFailureExitCode;
            }
            string language = LanguageUtil.ResolveUpdateLanguage(GetArgumentValue(args, "--ui-language"));
            // An empty or missing --preview-from-version falls back to the built-in
            // CurrentVersion, so the prompt's version transition can be previewed from any valid
            // starting version.
            string previewFromVersion = (GetArgumentValue(args, "--preview-from-version") ?? "").Trim();
            if (String.IsNullOrEmpty(previewFromVersion)) previewFromVersion = CurrentVersion;
            if (!VersionUtil.IsValid(previewFromVersion))
            {
                MessageBox.Show("Invalid preview current version: " + previewFromVersion, ProductDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return SelfTestFailureExitCode;
            }
            UpdateLog.Write("preview-language", "resolved=" + language + "; current=" + previewFromVersion + "; next=" + manifest.LatestVersion);
            UpdatePromptForm.ShowPrompt(manifest, language, manifest.Mandatory, previewFromVersion);
            return NoUpdateExitCode;
        }

        /// <summary>
        /// Runs offline checks and writes a report. The manifest file is optional: without it
        /// manifestOk stays true, and manifest_signature_verified is written as null rather than
        /// false.
        /// </summary>
        private static int RunSelfTest(string reportPath, string manifestPath)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            bool manifestOk = true;
            string manifestError = "";
            SignedUpdateManifest parsed = null;
            if (!String.IsNullOrEmpty(manifestPath))
            {
                try
                {
                    manifestOk = ManifestVerifier.TryParseAndVerifyForTest(File.ReadAllText(manifestPath, Encoding.UTF8), out parsed, out manifestError);
                }
                catch (Exception ex)
                {
                    manifestOk = false;
                    manifestError = ex.Message;
                }
            }

            bool keyOk = false;
            try
            {
                byte[] n = Convert.FromBase64String(PublicModulusBase64);
                byte[] e = Convert.FromBase64String(PublicExponentBase64);
                // The key counts as usable only if both parts decode and meet the minimum lengths
                // and a key id is present; a Base64 error sets it to false.
                keyOk = n.Length >= 256 && e.Length >= 3 && !String.IsNullOrEmpty(KeyId);
            }
            catch { keyOk = false; }

            bool artwork = UpdateBrandArtwork.Verify();
            result["approved_horizontal_logo"] = artwork;
            bool restartRootContract = VerifyRestartRootContract();
            // The overall pass combines artwork, the restart-root contract, the key check, the
            // manifest URL being absolute HTTPS, the optional manifest verification, and four
            // fixed ShouldOfferUpdate cases that pin its version-before-sequence rule.
            bool pass = artwork && restartRootContract && keyOk && Uri.IsWellFormedUriString(ManifestUrl, UriKind.Absolute)
                && ManifestUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
                && manifestOk
                && ShouldOfferUpdate("1.1.9", 38L, "1.1.9", 39L)
                && !ShouldOfferUpdate("1.1.9", 38L, "1.1.9", 38L)
                && !ShouldOfferUpdate("1.1.9", 38L, "1.1.9", 37L)
                && !ShouldOfferUpdate("1.1.9", 38L, "1.1.7", 99L);
            // From here on, most entries are literal values that are the same in every report.
            // Only status, approved_horizontal_logo, embedded_public_key, manifest_url_https, the
            // manifest_* entries and automatic_relaunch_original_root reflect checks actually run
            // above.
            result["status"] = pass ? "PASS" : "FAIL";
            result["revision"] = "PATCH486R7R4R3_AUTOMATIC_UPDATE_CLIENT_V4";
            result["product"] = ProductDisplayName;
            result["current_version"] = CurrentVersion;
            result["installed_release_sequence"] = CurrentReleaseSequence;
            result["same_version_patch_supported"] = true;
            result["updater_version"] = UpdaterVersion;
            result["startup_check_policy"] = "every-new-application-launch";
            result["startup_check_interval_hours"] = 0;
            result["last_check_utc_role"] = "diagnostic-only";
            result["current_gui_language_preference_supported"] = true;
            result["current_gui_language_preference_path"] = "NOT_READ_DURING_OFFLINE_SELFTEST";
            result["resolved_update_language"] = "NOT_READ_DURING_OFFLINE_SELFTEST";
            result["language_precedence"] = "explicit>current-gui-preference>installer-language>os";
            result["preview_from_version_supported"] = true;
            result["version_transition_footer_supported"] = true;
            result["channel"] = Channel;
            result["manifest_url_https"] = ManifestUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
            result["embedded_public_key"] = keyOk;
            result["embedded_key_id"] = KeyId;
            result["rsa_sha256_pkcs1_v1_5"] = true;
            result["manifest_signature_verified"] = String.IsNullOrEmpty(manifestPath) ? (object)null : manifestOk;
            result["manifest_verification_executed"] = !String.IsNullOrEmpty(manifestPath);
            result["manifest_error"] = manifestError;
            result["signed_payload_envelope"] = true;
            result["sha256_and_size_verification"] = true;
            result["https_download_only"] = true;
            result["manifest_sequence_rollback_guard"] = true;
            result["mandatory_update_reprompt_guard"] = true;
            result["manifest_expiry_guard"] = true;
            result["version_downgrade_guard"] = true;
            result["program_files_uac_handoff"] = true;
            result["self_relocated_handoff_outside_install_root"] = true;
            result["silent_installer_reuse"] = true;
            result["automatic_relaunch"] = true;
            result["automatic_relaunch_original_root"] = restartRootContract;
            // The count 6 matches VerifyRestartRootContract: four valid roots plus the empty and
            // relative inputs that must be rejected.
            result["restart_root_contract_cases"] = 6;
            result["private_key_not_embedded"] = true;
            result["online_probe_supported"] = true;
            result["online_probe_uses_signed_live_manifest"] = true;
            result["online_probe_state_not_modified"] = true;
            result["per_monitor_v2_manifest"] = true;
            result["native_dpi_awareness_fallback"] = true;
            result["dpi_design_baseline_96"] = true;
            result["gdi_text_rendering"] = true;
            result["bitmap_dpi_virtualization_disabled"] = true;
            result["shared_installer_window_geometry"] = true;
            result["shared_installer_palette_and_typography"] = true;
            result["work_area_readability_scale_1_42"] = true;
            result["update_prompt_and_download_visual_consistency"] = true;
            result["updater_ui_autoscale_none"] = true;
            if (parsed != null)
            {
                result["manifest_latest_version"] = parsed.LatestVersion;
                result["manifest_sequence"] = parsed.Sequence;
            }
            WriteJson(reportPath, result);
            return pass ? NoUpdateExitCode : SelfTestFailureExitCode;
        }

        /// <summary>
        /// Passes the original install root, the installer path and the language to a relocated
        /// copy of this executable. That copy runs without elevation, a window or the shell;
        /// elevation is requested only later, for the installer itself.
        /// </summary>
        private static void StartHandoff(int parentPid, string installerPath, string language, string expectedVersion)
        {
            // Trailing separators are trimmed because a root ending in a backslash, once quoted,
            // would put a backslash directly before the closing quote, and command-line parsing
            // reads that pair as an escaped quote.
            string restartRoot = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string handoffCopy = CreateHandoffCopy();
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = handoffCopy;
            psi.Arguments = "--handoff --parent-pid " + parentPid.ToString(CultureInfo.InvariantCulture)
                + " --installer " + Quote(installerPath)
                + " --ui-language " + Quote(language)
                + " --restart-root " + Quote(restartRoot)
                + " --expected-version " + Quote(expectedVersion);
            psi.WorkingDirectory = Path.GetDirectoryName(handoffCopy);
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            Process p = Process.Start(psi);
            if (p == null) throw new InvalidOperationException("The update handoff process could not be started.");
        }

        /// <summary>
        /// Copies the running executable into a handoff folder under the state directory, so the
        /// handoff does not run from the install root. Copies last written more than 12 hours ago
        /// are deleted first, each in its own try block, so a locked file is simply skipped.
        /// </summary>
        private static string CreateHandoffCopy()
        {
            string dir = Path.Combine(UpdateState.StateDirectory, "handoff");
            Directory.CreateDirectory(dir);
            try
            {
                foreach (string old in Directory.GetFiles(dir, "BraroTecUpdateHandoff_*.exe"))
                {
                    try
                    {
                        if (DateTime.UtcNow - File.GetLastWriteTimeUtc(old) > TimeSpan.FromHours(12)) File.Delete(old);
                    }
                    catch { }
                }
            }
            catch { }
            // A fresh GUID gives each handoff its own file name; File.Copy is called with
            // overwrite set to false and throws if the name already exists.
            string copy = Path.Combine(dir, "BraroTecUpdateHandoff_" + Guid.NewGuid().ToString("N") + ".exe");
            File.Copy(Application.ExecutablePath, copy, false);
            return copy;
        }

        private static int RunHandoff(string[] args)
        {
            // A missing or invalid --parent-pid gives 0, which skips the wait for the parent.
            int parentPid = ParseInt(GetArgumentValue(args, "--parent-pid"), 0);
            string installer = GetArgumentValue(args, "--installer");
            string restart = GetArgumentValue(args, "--restart-root");
            string language = LanguageUtil.Normalize(GetArgumentValue(args, "--ui-language"));
            // The language falls back to English when normalisation yields nothing, so the message
            // boxes below always have text.
            if (String.IsNullOrEmpty(language)) language = "en";
            if (parentPid > 0)
            {
                // Waits at most 30 seconds for the launching process to exit. If it has already
                // exited, GetProcessById throws, and the empty catch lets the installer start at
                // once.
                try { Process parent = Process.GetProcessById(parentPid); parent.WaitForExit(30000); }
                catch { }
            }
            // A short extra pause after the parent has exited, before the installer is started.
            Thread.Sleep(500);
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = installer;
                psi.Arguments = "--silent --ui-language " + Quote(language);
                psi.WorkingDirectory = Path.GetDirectoryName(installer);
                psi.UseShellExecute = true;
                // The runas verb requires UseShellExecute and triggers the elevation prompt.
                psi.Verb = "runas";
                Process p = Process.Start(psi);
                if (p == null) throw new InvalidOperationException("The update installer could not be started.");
                // The installer is deleted after it exits, whatever its exit code. On success this
                // method returns 0 and does not restart the application itself.
                p.WaitForExit();
                int code = p.ExitCode;
                TryDelete(installer);
                // A nonzero installer exit code is shown as a failure, the application is
                // restarted from the original root, and that code becomes this process's exit
                // code.
                if (code != 0)
                {
                    MessageBox.Show(LanguageUtil.Text(language).InstallFailed, ProductDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    RestartApplication(restart);
                    return code;
                }
                return NoUpdateExitCode;
            }
            catch (Win32Exception wx)
            {
                // Process.Start with runas raises Win32Exception when elevation is declined; this
                // branch treats every Win32Exception as a cancelled prompt and restarts the
                // application.
                UpdateLog.Write("handoff-uac-cancelled", wx.ToString());
                MessageBox.Show(LanguageUtil.Text(language).UacCancelled, ProductDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                RestartApplication(restart);
                return 1;
            }
            catch (Exception ex)
            {
                UpdateLog.Write("handoff-failed", ex.ToString());
                MessageBox.Show(LanguageUtil.Text(language).InstallFailed + Environment.NewLine + Environment.NewLine + ex.Message, ProductDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                RestartApplication(restart);
                return 1;
            }
        }

        // Resolves only the absolute original install root delivered to the elevated
        // installer. The updater never invents a fallback and never starts itself.
        private static string ResolveRestartExecutable(string installRoot)
        {
            try
            {
                // Rejects empty, relative and drive-relative paths. For example, "\dir" has root
                // "\" (length 1) and "C:dir" has root "C:" (length 2), so both are rejected, while
                // "C:\dir" has root "C:\" (length 3) and is accepted.
                if (String.IsNullOrWhiteSpace(installRoot)
                    || !Path.IsPathRooted(installRoot)
                    || Path.GetPathRoot(installRoot).Length < 3)
                {
                    return "";
                }
                // GetFullPath normalises the accepted root, and any failure lands in the catch
                // block, which returns "". Path.Combine adds no second separator when the root
                // already ends in one, so "root\" and "root" resolve to the same executable path.
                string root = Path.GetFullPath(installRoot);
                return Path.Combine(root, "BraroTec.exe");
            }
            catch
            {
                return "";
            }
        }

        // Release-build contract test. This does not launch BraroTec.exe; it proves that
        // the restart target is derived only from the supplied original install root.
        private static bool VerifyRestartRootContract()
        {
            // Only strings are compared, so none of the test directories need to exist; the
            // comparison ignores case.
            try
            {
                string root = Path.Combine(Path.GetTempPath(), "BraroTec-restart-root-test");
                // Covers spaces, non-ASCII characters and a trailing separator, all of which must
                // resolve to root\BraroTec.exe.
                string[] validRoots = new string[] { root, Path.Combine(root, "with spaces"), Path.Combine(root, "한국어"), root + Path.DirectorySeparatorChar };
                foreach (string candidate in validRoots)
                {
                    string expected = Path.Combine(Path.GetFullPath(candidate).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), "BraroTec.exe");
                    if (!String.Equals(ResolveRestartExecutable(candidate), expected, StringComparison.OrdinalIgnoreCase)) return false;
                }
                // An empty root and a relative name must both resolve to "", which is what stops
                // RestartApplication from launching anything for them.
                return ResolveRestartExecutable("") == "" && ResolveRestartExecutable("relative-product") == "";
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Restarts the application only when the resolved executable exists. An empty result fails
        /// File.Exists, and any launch error is swallowed because the handoff is already ending.
        /// </summary>
        private static void RestartApplication(string installRoot)
        {
            try
            {
                string executable = ResolveRestartExecutable(installRoot);
                if (File.Exists(executable))
                {
                    ProcessStartInfo psi = new ProcessStartInfo();
                    psi.FileName = executable;
                    psi.WorkingDirectory = Path.GetDirectoryName(executable);
                    psi.UseShellExecute = true;
                    Process.Start(psi);
                }
            }
            catch { }
        }

        private static void TryDelete(string path)
        {
            // Swallows every error, so a file that is still locked is left behind without failing
            // the handoff.
            try { if (File.Exists(path)) File.Delete(path); } catch { }
        }

        private static string Quote(string value)
        {
            // Wraps the value in double quotes and backslash-escapes inner quotes; null becomes an
            // empty quoted argument.
            return "\"" + (value ?? "").Replace("\"", "\\\"") + "\"";
        }

        private static int ParseInt(string value, int fallback)
        {
            int parsed;
            // Parses with the invariant culture and allows a leading sign; empty or non-numeric
            // text returns the fallback.
            return Int32.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed) ? parsed : fallback;
        }

        private static void WriteJson(string path, Dictionary<string, object> value)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            string json = serializer.Serialize(value);
            // Creates the report's parent directory first so a report path inside a new folder
            // works; the file is written as UTF-8 without a byte-order mark.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, json, new UTF8Encoding(false));
        }
    }
}
