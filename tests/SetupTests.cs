/*
 * Exercises the setup program in two ways: in-process through its wizard form and engine methods,
 * and as a built executable run with command-line flags. Tests share the machine's uninstall
 * registry key and desktop shortcut, which the constructor clears before every test so each one
 * starts with no recorded install. Wizard tests drive the form through a window handler that finds
 * controls recursively and clicks buttons by their localized captions. Silent tests check exit
 * codes, registry values and files on disk.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BraroTec.Zenviza.Setup;
using Microsoft.Win32;
using Xunit;

namespace BraroTec.Tests
{
    public class SetupTests
    {
        private static readonly string Setup = TestSupport.Built("BraroTecZenvizaSetup.exe");
        private static readonly string Desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        private static readonly string DesktopShortcut = Path.Combine(Desktop, "BraroTec for Zenviza.lnk");

        public SetupTests()
        {
            // Passing false makes the delete do nothing when the key is absent, so a clean machine
            // does not throw.
            Registry.LocalMachine.DeleteSubKeyTree(TestSupport.UninstallRegistryPath, false);
            Directory.CreateDirectory(Desktop);
            if (File.Exists(DesktopShortcut)) File.Delete(DesktopShortcut);
        }

        /// <summary>
        /// Returns null when the key itself is missing, while Convert.ToString turns a missing
        /// value into an empty string, so a test can tell no install from an empty field.
        /// </summary>
        private static string RegistryValue(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(TestSupport.UninstallRegistryPath))
            {
                return key == null ? null : Convert.ToString(key.GetValue(name));
            }
        }

        private static void SetRegistryValue(string name, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(TestSupport.UninstallRegistryPath)) key.SetValue(name, value);
        }

        private static int SilentInstall(string setup, string arguments)
        {
            // Every silent run suppresses launching the product afterwards, and the two-minute
            // limit covers unpacking and installing.
            return TestSupport.Run(setup, "--silent --no-launch " + arguments, 120000);
        }

        [Fact]
        public void Wizard_installs_into_a_typed_folder_with_the_desktop_shortcut()
        {
            string target = Path.Combine(TestSupport.NewFolder("wizard"), "Braro Tec", "Zenviza");
            LocalizedText text = LocalizedText.ForLanguage("en");
            string[] next = { text.ContinueButton, text.NextButton, text.InstallButton, text.FinishButton };

            // The handler assumes no particular page. It sets any visible text box to the target,
            // ticks only the desktop shortcut option, then clicks the first enabled forward
            // button, so the same code carries the wizard from its first page to finish.
            TestSupport.WithWindows(form =>
            {
                foreach (TextBox path in Descendants(form).OfType<TextBox>())
                {
                    if (path.Visible && path.Text != target) path.Text = target;
                }
                foreach (CheckBox option in Descendants(form).OfType<CheckBox>())
                {
                    option.Checked = option.Text == text.DesktopShortcutLabel;
                }
                Button button = Descendants(form).OfType<Button>().FirstOrDefault(candidate => candidate.Visible && candidate.Enabled && next.Contains(candidate.Text));
                if (button != null) button.PerformClick();
            }, () =>
            {
                // Install info is read after the constructor removed the uninstall key, so the
                // wizard is expected to start as a fresh install.
                using (InstallerForm wizard = new InstallerForm("en", InstallerEngine.GetExistingInstallationInfo())) wizard.ShowDialog();
                return 0;
            });

            Assert.Equal(0, InstallerForm.ProcessExitCode);
            Assert.True(File.Exists(Path.Combine(target, "BraroTec.exe")));
            // The setup's marker must carry the preserve-outside-install-root text, which the
            // uninstaller's root validation also accepts.
            Assert.Contains("preserve-outside-install-root", File.ReadAllText(Path.Combine(target, "installed_by_setup.json")));
            Assert.Equal(target, RegistryValue("InstallLocation"));
            Assert.Equal("en", RegistryValue("InstallerLanguage"));
            // The shortcut is checked as raw bytes: a fixed 32-bit header field at offset 0, a
            // fixed sixteen-byte class identifier at offsets 4 to 19, and the target path
            // appearing when the file is read as UTF-8.
            byte[] link = File.ReadAllBytes(DesktopShortcut);
            Assert.Equal(0x4C, BitConverter.ToInt32(link, 0));
            Assert.Equal(new Guid("00021401-0000-0000-C000-000000000046"), new Guid(link.Skip(4).Take(16).ToArray()));
            Assert.Contains(Path.Combine(target, "BraroTec.exe"), Encoding.UTF8.GetString(link));
        }

        private static System.Collections.Generic.IEnumerable<Control> Descendants(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandchild in Descendants(child)) yield return grandchild;
            }
        }

        [Fact]
        public void Wizard_on_an_existing_install_offers_reinstall_and_starts_its_uninstaller()
        {
            string target = Path.Combine(TestSupport.NewFolder("reinstall"), "Zenviza");
            Assert.Equal(0, SilentInstall(Setup, "--install-dir \"" + target + "\""));
            ExistingInstallationInfo info = InstallerEngine.GetExistingInstallationInfo();
            Assert.Equal(InstallOperationMode.Reinstall, InstallerEngine.DetermineOperationMode(info));
            LocalizedText text = LocalizedText.ForLanguage("en");
            string uninstaller = Path.Combine(target, "BraroTecUninstall.exe");

            TestSupport.WithWindows(form =>
            {
                // Either caption is clicked when it is visible, so the handler moves past
                // whichever page offers the reinstall choice and reaches the step that starts the
                // old uninstaller.
                Button button = Descendants(form).OfType<Button>().FirstOrDefault(candidate => candidate.Visible && (candidate.Text == text.ContinueButton || candidate.Text == text.UninstallButton));
                if (button != null) button.PerformClick();
            }, () =>
            {
                using (InstallerForm wizard = new InstallerForm("en", info)) wizard.ShowDialog();
                return 0;
            });

            Assert.Equal(0, InstallerForm.ProcessExitCode);
            // Mono names its programs after the runtime, so the started uninstaller is found by its
            // command line.
            int started = 0;
            // The assignment inside the lambda keeps the found process id so the test can kill
            // that process afterwards; zero means not yet found.
            Assert.True(TestSupport.WaitUntil(() => (started = ProcessRunning(uninstaller)) > 0, 20000));
            Process.GetProcessById(started).Kill();
        }

        /// <summary>
        /// Scans numeric /proc entries and splits each cmdline on its NUL separators. It returns
        /// the first process id that has an argument exactly equal to the path, or 0 when none
        /// matches. Processes that vanish or cannot be read during the scan are skipped.
        /// </summary>
        private static int ProcessRunning(string executable)
        {
            foreach (string folder in Directory.GetDirectories("/proc"))
            {
                int id;
                if (!int.TryParse(Path.GetFileName(folder), out id)) continue;
                try
                {
                    if (File.ReadAllText(Path.Combine(folder, "cmdline")).Split('\0').Contains(executable)) return id;
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
            return 0;
        }

        [Fact]
        public void Silent_setup_installs_updates_in_place_and_refuses_a_downgrade_or_unknown_version()
        {
            string target = Path.Combine(TestSupport.NewFolder("silent"), "Zenviza");
            // The first install picks Korean and gets a desktop shortcut, since no shortcut flag
            // is given.
            Assert.Equal(0, SilentInstall(Setup, "--ui-language ko --install-dir \"" + target + "\""));
            Assert.Equal("ko", RegistryValue("InstallerLanguage"));
            Assert.Equal("1.1.9", RegistryValue("DisplayVersion"));
            Assert.True(File.Exists(DesktopShortcut));

            // An older install is updated where it is, as the updater's handoff runs the setup
            // with no --install-dir, and keeps no desktop shortcut when told so.
            SetRegistryValue("DisplayVersion", "1.1.8");
            // Overwriting the launcher shows whether the update really replaced files: afterwards
            // it must match the built launcher byte for byte.
            File.WriteAllText(Path.Combine(target, "BraroTec.exe"), "old");
            Assert.Equal(0, SilentInstall(Setup, "--no-desktop-shortcut --ui-language en"));
            Assert.Equal("1.1.9", RegistryValue("DisplayVersion"));
            Assert.Equal(File.ReadAllBytes(TestSupport.Built("BraroTec.exe")), File.ReadAllBytes(Path.Combine(target, "BraroTec.exe")));
            Assert.False(File.Exists(DesktopShortcut));

            // A newer installed version and a version that is not valid must both make setup exit
            // 1 without touching files or the recorded version.
            foreach (string installed in new[] { "9.9.9", "1.1.x" })
            {
                SetRegistryValue("DisplayVersion", installed);
                File.WriteAllText(Path.Combine(target, "BraroTec.exe"), "kept");

                Assert.Equal(1, SilentInstall(Setup, ""));

                Assert.Equal("kept", File.ReadAllText(Path.Combine(target, "BraroTec.exe")));
                Assert.Equal(installed, RegistryValue("DisplayVersion"));
            }
        }

        [Fact]
        public void Changed_payload_byte_fails_integrity_and_leaves_the_old_install_as_it_was()
        {
            string target = Path.Combine(TestSupport.NewFolder("integrity"), "Zenviza");
            Assert.Equal(0, SilentInstall(Setup, "--install-dir \"" + target + "\""));
            File.WriteAllText(Path.Combine(target, "BraroTec.exe"), "previous");
            byte[] setup = File.ReadAllBytes(Setup);
            // The first zip entry's data begins after its 30-byte header and name.
            int entry = Enumerable.Range(0, setup.Length - 4).First(index => setup[index] == 0x50 && setup[index + 1] == 0x4B && setup[index + 2] == 3 && setup[index + 3] == 4);
            // Offset 26 holds the entry's 16-bit name length. For example, a 12-byte name puts the
            // data at entry+42, and the byte 40 further in, at entry+82, has all bits inverted by
            // the XOR with 0xFF, so it always differs.
            setup[entry + 30 + BitConverter.ToInt16(setup, entry + 26) + 40] ^= 0xFF;
            string changed = Path.Combine(TestSupport.NewFolder("changed"), "BraroTecZenvizaSetup.exe");
            File.WriteAllBytes(changed, setup);

            // With no --install-dir the changed setup targets the registered install, which must
            // stay exactly as it was.
            Assert.Equal(1, SilentInstall(changed, ""));

            Assert.Equal("previous", File.ReadAllText(Path.Combine(target, "BraroTec.exe")));
            Assert.Equal(target, RegistryValue("InstallLocation"));
            // Setup logs go to a per-day file named by the current local date, so the run and the
            // read must fall on the same day.
            string log = TestSupport.ReadShared(TestSupport.LocalData("BraroTec", "Installer", "logs", "setup-" + DateTime.Now.ToString("yyyyMMdd") + ".log"));
            Assert.Contains(LocalizedText.ForLanguage("en").SetupIntegrityFailed, log);
        }

        [Fact]
        public void Selftest_report_passes_every_offline_check()
        {
            string report = Path.Combine(TestSupport.NewFolder("setup-report"), "setup.json");

            Assert.Equal(0, TestSupport.Run(Setup, "--selftest-report \"" + report + "\"", 60000));

            string json = File.ReadAllText(report);
            Assert.Contains("\"status\":\"PASS\"", json);
            Assert.Contains("\"payload_verified\":true", json);
        }

        [Fact]
        public void Runtime_probe_fixture_sees_its_product_named_copy_start_and_end()
        {
            Assert.Equal(0, TestSupport.Run(Setup, "--selftest-runtime-probe-fixture \"" + TestSupport.NewFolder("probe") + "\"", 120000));
        }

        [Fact]
        public void Install_folder_validation_refuses_relative_network_root_and_foreign_folders()
        {
            string foreign = TestSupport.NewFolder("foreign");
            File.WriteAllText(Path.Combine(foreign, "notes.txt"), "mine");

            Assert.Contains("full local path", Assert.Throws<InvalidOperationException>(() => InstallerEngine.NormalizeAndValidateInstallDirectory("BraroTec/Zenviza", true)).Message);
            Assert.Contains("network", Assert.Throws<InvalidOperationException>(() => InstallerEngine.NormalizeAndValidateInstallDirectory("//server/share/Zenviza", true)).Message);
            Assert.Contains("root", Assert.Throws<InvalidOperationException>(() => InstallerEngine.NormalizeAndValidateInstallDirectory("/", true)).Message);
            Assert.Contains("other files", Assert.Throws<InvalidOperationException>(() => InstallerEngine.NormalizeAndValidateInstallDirectory(foreign, true)).Message);
            // Surrounding spaces, quotes and a trailing separator are stripped, and a new
            // subfolder inside a folder that holds other files is accepted.
            Assert.Equal(Path.Combine(foreign, "Zenviza"), InstallerEngine.NormalizeAndValidateInstallDirectory(" \"" + foreign + "/Zenviza/\" ", true));
        }

        [Fact]
        public void Install_is_refused_while_the_product_runs_and_a_missing_uninstaller_is_named()
        {
            string running = Path.Combine(TestSupport.NewFolder("running"), "BraroTecRuntime");
            // A native sleep copied under the runtime's file name gives a process with that name
            // that runs for sixty seconds.
            File.Copy("/bin/sleep", running);
            LocalizedText text = LocalizedText.ForLanguage("vi");
            using (Process product = TestSupport.Start(running, "60"))
            {
                try
                {
                    InvalidOperationException refused = Assert.Throws<InvalidOperationException>(() => InstallerEngine.Install(new InstallOptions { UiLanguage = "vi", InstallDirectory = Path.Combine(TestSupport.NewFolder("refused"), "Zenviza") }, null));
                    Assert.Contains(text.AppRunning, refused.Message);
                }
                finally
                {
                    product.Kill();
                }
            }

            // The info claims an install exists but points its uninstaller into an empty new
            // folder, so launching it must fail with the missing-uninstaller text.
            ExistingInstallationInfo missing = new ExistingInstallationInfo { Exists = true, UninstallExecutable = Path.Combine(TestSupport.NewFolder("gone"), "BraroTecUninstall.exe") };
            Assert.Contains(text.UninstallerMissing, Assert.Throws<InvalidOperationException>(() => InstallerEngine.LaunchExistingUninstaller(missing, "vi")).Message);
        }

        [Fact]
        public void Language_comes_from_the_flag_then_the_file_name_then_the_preference_and_shortcut_choice_follows_the_install()
        {
            // Precedence: a valid flag wins, then a language tag in the setup file name, whether
            // separated by - or _, with zh_TW read as zh-TW, then the saved preference. An unknown
            // flag with an empty preference falls back to en.
            Assert.Equal("ja", InstallerEngine.ResolveInitialLanguage("ja", "BraroTecZenvizaSetup-ko.exe", "ru"));
            Assert.Equal("zh-TW", InstallerEngine.ResolveInitialLanguage("", "/downloads/BraroTecZenvizaSetup_1.1.9_zh_TW.exe", "ru"));
            Assert.Equal("ru", InstallerEngine.ResolveInitialLanguage(null, "BraroTecZenvizaSetup.exe", "ru"));
            Assert.Equal("en", InstallerEngine.ResolveInitialLanguage("xx", "BraroTecZenvizaSetup.exe", ""));

            // Traced from the cases: when the first argument is false, the result is the opposite
            // of the third argument; when the first is true, the result equals the second.
            Assert.False(InstallerEngine.ResolveSilentDesktopShortcut(false, false, true));
            Assert.True(InstallerEngine.ResolveSilentDesktopShortcut(false, false, false));
            Assert.False(InstallerEngine.ResolveSilentDesktopShortcut(true, false, false));
            Assert.True(InstallerEngine.ResolveSilentDesktopShortcut(true, true, false));
        }
    }
}
