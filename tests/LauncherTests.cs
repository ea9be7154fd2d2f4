/*
 * Runs the built launcher from a freshly laid-out install folder and checks the lines it appends
 * to its shared log. With the updater present, the update check's exit code must be logged before
 * any runtime output, and the runtime must receive the install root as an argument. Without the
 * updater, the launch must stop with a fatal line and no runtime output. Each test records the log
 * length first and checks only the text added after it.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace BraroTec.Tests
{
    public class LauncherTests
    {
        private static readonly string LauncherLog = TestSupport.LocalData("BraroTec", "Zenviza", "runtime", "logs", "brarotec_zenviza_launcher.log");

        [Fact]
        public void Launch_runs_the_update_check_then_the_runtime_and_logs_its_output()
        {
            string root = TestSupport.LayOutInstall("BraroTec.exe", "BraroTecUpdater.exe", "BraroTecRuntime.exe");
            int before = TestSupport.ReadShared(LauncherLog).Length;

            Assert.Equal(0, TestSupport.Run(Path.Combine(root, "BraroTec.exe"), "", 60000));

            string added = TestSupport.ReadShared(LauncherLog).Substring(before);
            Assert.Contains("[UPDATER] Exit code: 0", added);
            Assert.Contains("[OUT] BraroTecRuntime stand-in started", added);
            Assert.Contains("[OUT] arg[1]=" + root, added);
            Assert.Contains("[ERR] BRAROTEC_PRODUCTION_LAUNCH=1", added);
            // Comparing first positions shows that the update check finished before the runtime
            // wrote anything.
            Assert.True(added.IndexOf("[UPDATER]") < added.IndexOf("[OUT]"));
        }

        [Fact]
        public void Launch_without_the_updater_fails_before_the_runtime_starts()
        {
            string root = TestSupport.LayOutInstall("BraroTec.exe", "BraroTecRuntime.exe");
            int before = TestSupport.ReadShared(LauncherLog).Length;
            using (Process launcher = TestSupport.Start(Path.Combine(root, "BraroTec.exe"), ""))
            {
                try
                {
                    // The failure dialog waits for the user, so the log line is what the test reads.
                    Assert.True(TestSupport.WaitUntil(() => TestSupport.ReadShared(LauncherLog).Length > before && TestSupport.ReadShared(LauncherLog).Substring(before).Contains("[LAUNCHER FATAL]"), 30000));
                    string added = TestSupport.ReadShared(LauncherLog).Substring(before);
                    Assert.Contains("BraroTec automatic updater was not found.", added);
                    Assert.DoesNotContain("[OUT]", added);
                }
                finally
                {
                    // Kill only if it is still running, since the failure dialog otherwise keeps
                    // the launcher open.
                    if (!launcher.HasExited) launcher.Kill();
                }
            }
        }
    }
}
