/*
 * Chooses one of four runs from the command line: the runtime probe fixture, the self-test report,
 * a silent install, or the setup window. For a normal run it resolves the language, reads the
 * existing install and picks the operation mode before anything is installed. Any exception
 * reaching Main is logged as "fatal" and gives exit code 1, with a localized message box unless
 * --silent was passed.
 */
using System;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace BraroTec.Zenviza.Setup
{
    internal static class Program
    {
        internal const string ProductName = "BraroTec — Zenviza";
        internal const string InstalledAppDisplayName = "BraroTec for Zenviza";
        internal const string ShortcutDisplayName = "BraroTec for Zenviza";
        internal const string SetupDisplayName = "BraroTec for Zenviza Setup";
        internal const string ProductVersion = "0.9.7-rc2";
        /// <summary>
        /// PublicVersion and ReleaseSequence must equal the manifest's "version" and
        /// "release_sequence" meta rows, or VerifyPayload rejects the payload; they are also what
        /// DetermineOperationMode compares against and what the registry entry and marker record.
        /// </summary>
        internal const string PublicVersion = "1.1.9";
        internal const long ReleaseSequence = 268L;
        internal const string PublicVersionLabel = "Version 1.1.9";
        internal const string BuildRevision = "SUPPORT01";
        internal const string AppId = "BraroTec.Zenviza";
        internal const string Publisher = "BraroTec";
        internal const string PayloadResource = "BraroTec.Payload.zip";
        internal const string ManifestResource = "BraroTec.Payload.manifest.tsv";
        /// <summary>
        /// Opened under HKLM both to read the existing install and to write the entry after a
        /// successful install.
        /// </summary>
        internal const string UninstallRegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\BraroTec.Zenviza";

        [STAThread]
        private static int Main(string[] args)
        {
            try
            {
                // Checked first because the probe's child copy is started with both
                // --selftest-runtime-probe-fixture and --selftest-runtime-probe-child, and it must
                // reach the fixture rather than the install paths.
                string runtimeProbeFixture = GetArgumentValue(args, "--selftest-runtime-probe-fixture");
                if (!String.IsNullOrEmpty(runtimeProbeFixture))
                {
                    return InstallerEngine.RunRuntimeProbeFixture(runtimeProbeFixture, GetArgumentValue(args, "--selftest-runtime-probe-child"));
                }


                string selfTest = GetArgumentValue(args, "--selftest-report");
                if (!String.IsNullOrEmpty(selfTest))
                {
                    return InstallerEngine.RunSelfTest(selfTest);
                }

                bool silent = HasArgument(args, "--silent");
                bool noLaunch = HasArgument(args, "--no-launch");
                bool noDesktop = HasArgument(args, "--no-desktop-shortcut");
                string explicitLanguage = GetArgumentValue(args, "--ui-language");
                string requestedInstallDirectory = GetArgumentValue(args, "--install-dir");
                // Order of preference: --ui-language, a language tag in this executable's file
                // name, the existing install's InstallerLanguage, the Windows UI language, then
                // "en".
                string initialLanguage = InstallerEngine.ResolveInitialLanguage(explicitLanguage, System.Windows.Forms.Application.ExecutablePath, InstallerEngine.GetPreferredInstallerLanguage());
                ExistingInstallationInfo info = InstallerEngine.GetExistingInstallationInfo();
                InstallOperationMode operationMode = InstallerEngine.DetermineOperationMode(info);

                if (silent)
                {
                    // The exception lands in the catch below, so a silent downgrade ends with exit
                    // code 1 and only a log entry.
                    if (operationMode == InstallOperationMode.DowngradeBlocked || operationMode == InstallOperationMode.UnknownVersionBlocked)
                    {
                        throw new InvalidOperationException("A newer or unrecognized " + InstalledAppDisplayName + " version is already installed. Silent downgrade is not allowed.");
                    }

                    // Install checks the folder itself, so an --install-dir value that is
                    // relative, a network path or a drive root fails there. Without --install-dir,
                    // the existing install's folder or Program Files is used.
                    InstallerEngine.Install(new InstallOptions
                    {
                        CreateDesktopShortcut = InstallerEngine.ResolveSilentDesktopShortcut(info.Exists, info.DesktopShortcutExists, noDesktop),
                        LaunchAfterInstall = !noLaunch,
                        Silent = true,
                        UiLanguage = initialLanguage,
                        OperationMode = operationMode,
                        InstallDirectory = String.IsNullOrWhiteSpace(requestedInstallDirectory) ? InstallerEngine.PreferredInstallDirectory : requestedInstallDirectory
                    }, null);
                    return 0;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new InstallerForm(initialLanguage, info));
                return InstallerForm.ProcessExitCode;
            }
            catch (Exception ex)
            {
                InstallerEngine.WriteLog("fatal", ex.ToString());
                // Checks the arguments again because the silent flag read inside the try is out of
                // scope here.
                if (!HasArgument(args, "--silent"))
                {
                    string language = InstallerEngine.ResolveInitialLanguage(GetArgumentValue(args, "--ui-language"), System.Windows.Forms.Application.ExecutablePath, InstallerEngine.GetPreferredInstallerLanguage());
                    LocalizedText text = LocalizedText.ForLanguage(language);
                    MessageBox.Show(text.FatalMessage + Environment.NewLine + Environment.NewLine + ex.Message, text.WindowTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return 1;
            }
        }

        private static bool HasArgument(string[] args, string wanted)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (String.Equals(args[i], wanted, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the first match counts, compared case-insensitively, and its value is the next
        /// argument as it stands. A flag given as the last argument returns null, as if it were
        /// absent.
        /// </summary>
        private static string GetArgumentValue(string[] args, string wanted)
        {
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (String.Equals(args[i], wanted, StringComparison.OrdinalIgnoreCase))
                {
                    return args[i + 1];
                }
            }
            return null;
        }
    }
}
