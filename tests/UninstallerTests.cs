/*
 * Tests the uninstaller's removal routine and install-root validation in-process, and runs the
 * built uninstaller for the silent and self-test paths. Removal must delete the install folder,
 * its uninstall registry key and the desktop shortcut while leaving per-user preference data, and
 * it reports progress through a status callback in a fixed order. Validation refuses relative,
 * network and root paths, as well as folders that lack the launcher or a recognised marker.
 * Removal is also refused while a process with the product's name runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using BraroTec.Zenviza.Uninstall;
using Microsoft.Win32;
using Xunit;

namespace BraroTec.Tests
{
    public class UninstallerTests
    {
        [Fact]
        public void Removal_deletes_the_folder_registry_entry_and_shortcut_and_keeps_user_data()
        {
            string root = TestSupport.LayOutInstall("BraroTec.exe", "BraroTecUninstall.exe", "BraroTecRuntime.exe");
            // Creating the key here means its absence afterwards proves that removal deleted it.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(TestSupport.UninstallRegistryPath))
            {
                key.SetValue("InstallLocation", root);
            }
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            Directory.CreateDirectory(desktop);
            string shortcut = Path.Combine(desktop, "BraroTec for Zenviza.lnk");
            File.WriteAllText(shortcut, "link");
            string userData = TestSupport.LocalData("BraroTec", "Zenviza", "gui_preferences.json");
            Directory.CreateDirectory(Path.GetDirectoryName(userData));
            // This preference file lies outside the install root and must survive removal.
            File.WriteAllText(userData, "{\"ui_language\":\"ko\"}");
            Texts text = Texts.ForLanguage("en");
            List<string> statuses = new List<string>();

            // statuses.Add collects each status text in the order removal reports it.
            Program.PerformRemoval(root, text, statuses.Add);

            Assert.False(Directory.Exists(root));
            Assert.False(File.Exists(shortcut));
            Assert.True(File.Exists(userData));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(TestSupport.UninstallRegistryPath))
            {
                Assert.Null(key);
            }
            Assert.Equal(new[] { text.StatusPreparing, text.StatusShortcuts, text.StatusRegistry, text.StatusFiles, text.Success }, statuses);
        }

        [Fact]
        public void Silent_uninstall_started_in_the_install_folder_removes_it_through_a_relocated_copy()
        {
            string root = TestSupport.LayOutInstall("BraroTec.exe", "BraroTecUninstall.exe");

            // The uninstaller runs from inside the folder it deletes. Exit 0 arrives before the
            // folder is gone, so the test polls for its removal.
            Assert.Equal(0, TestSupport.Run(Path.Combine(root, "BraroTecUninstall.exe"), "--silent --ui-language en", 30000));

            Assert.True(TestSupport.WaitUntil(() => !Directory.Exists(root), 30000), "The install folder was not removed.");
        }

        [Fact]
        public void Selftest_report_is_written_and_passes()
        {
            string report = Path.Combine(TestSupport.NewFolder("report"), "sub", "uninstall.json");

            // The report's sub folder does not exist beforehand, so the self-test must create it
            // before writing.
            Assert.Equal(0, TestSupport.Run(TestSupport.Built("BraroTecUninstall.exe"), "--selftest-report \"" + report + "\"", 30000));

            string json = File.ReadAllText(report);
            // This report's JSON has a space after each colon, unlike the setup report's compact
            // form.
            Assert.Contains("\"status\": \"PASS\"", json);
            Assert.Contains("\"preserve_user_data\": true", json);
        }

        [Fact]
        public void Install_root_validation_refuses_what_is_not_a_verified_install()
        {
            string noMarker = TestSupport.LayOutInstall("BraroTec.exe", "BraroTecUninstall.exe");
            File.Delete(Path.Combine(noMarker, "installed_by_setup.json"));
            string otherMarker = TestSupport.LayOutInstall("BraroTec.exe", "BraroTecUninstall.exe");
            // A JSON marker naming the product but lacking the expected text is reported as
            // invalid rather than as unverified.
            File.WriteAllText(Path.Combine(otherMarker, "installed_by_setup.json"), "{\"product\":\"BraroTec for Zenviza\"}");
            string noLauncher = TestSupport.LayOutInstall("BraroTecUninstall.exe");
            string legacy = TestSupport.LayOutInstall("BraroTec.exe", "BraroTecUninstall.exe");
            // A plain-text marker holding the preserve-outside-install-root text is still
            // accepted.
            File.WriteAllText(Path.Combine(legacy, "installed_by_setup.json"), "BraroTec — Zenviza preserve-outside-install-root");

            Assert.Contains("local absolute path", Assert.Throws<InvalidOperationException>(() => Program.ValidateInstallRoot("relative" + Path.DirectorySeparatorChar + "BraroTec")).Message);
            Assert.Contains("local absolute path", Assert.Throws<InvalidOperationException>(() => Program.ValidateInstallRoot("//server/share/BraroTec")).Message);
            // "/" trims to "" under Mono, where GetPathRoot refuses it before the drive-root message.
            Assert.ThrowsAny<ArgumentException>(() => Program.ValidateInstallRoot(Path.GetPathRoot(noMarker)));
            Assert.Contains("not a verified", Assert.Throws<InvalidOperationException>(() => Program.ValidateInstallRoot(noMarker)).Message);
            Assert.Contains("not a verified", Assert.Throws<InvalidOperationException>(() => Program.ValidateInstallRoot(noLauncher)).Message);
            Assert.Contains("marker is invalid", Assert.Throws<InvalidOperationException>(() => Program.ValidateInstallRoot(otherMarker)).Message);
            // Passing here means no exception is thrown.
            Program.ValidateInstallRoot(legacy);
        }

        [Fact]
        public void Removal_is_refused_while_the_product_runs_and_the_folder_stays()
        {
            string root = TestSupport.LayOutInstall("BraroTec.exe", "BraroTecUninstall.exe");
            // Mono names its programs after the runtime, so a native sleep copied under the product's
            // process name stands for the running product.
            string running = Path.Combine(TestSupport.NewFolder("running"), "BraroTec");
            File.Copy("/bin/sleep", running);
            Texts text = Texts.ForLanguage("ko");
            using (Process product = TestSupport.Start(running, "60"))
            {
                try
                {
                    // Waits until the name is visible to process lookups, since removal checks for
                    // it by name.
                    Assert.True(TestSupport.WaitUntil(() => Process.GetProcessesByName("BraroTec").Length > 0, 20000));

                    // Removal must throw with the Korean running-product text and leave the
                    // launcher file in place.
                    InvalidOperationException refused = Assert.Throws<InvalidOperationException>(() => Program.PerformRemoval(root, text, null));

                    Assert.Contains(text.Running, refused.Message);
                    Assert.True(File.Exists(Path.Combine(root, "BraroTec.exe")));
                }
                finally
                {
                    product.Kill();
                    // Waiting for exit keeps the killed process from still being listed in later
                    // tests.
                    product.WaitForExit();
                }
            }
        }
    }
}
