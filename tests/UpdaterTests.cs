/*
 * Tests the updater's signed-manifest handling, update decision, prompt and download windows, and
 * installer handoff. Manifests are built here: a payload dictionary is serialized to JSON, UTF-8
 * encoded, signed with an RSA key using SHA-256, and wrapped with a key id into an envelope. This
 * lets a test sign with the matching key, a fresh foreign key, or a wrong key id. In-process tests
 * give the verifier the test key's modulus and exponent, while process tests run the built updater
 * with flags and read its exit code, JSON reports, daily log and shared state file. Tests that
 * write the state file delete it afterwards so a recorded sequence does not carry over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using BraroTec.Zenviza.Updater;
using Xunit;

namespace BraroTec.Tests
{
    public class UpdaterTests
    {
        private static readonly string UpdaterLogFolder = TestSupport.LocalData("BraroTec", "Zenviza", "updater", "logs");
        private static readonly string StateFile = TestSupport.LocalData("BraroTec", "Zenviza", "updater", "update_state.json");

        /// <summary>
        /// The manifest payload fields; each test changes what it checks.
        /// </summary>
        private static Dictionary<string, object> Payload()
        {
            // Sequence 269 sits just below the 270 that other tests record as accepted, and the
            // expiry is thirty days ahead so live checks pass on expiry.
            return new Dictionary<string, object>
            {
                { "product", "BraroTec for Zenviza" },
                { "channel", "private-stable" },
                { "platform", "windows-x64" },
                { "latest_version", "1.1.9" },
                { "minimum_supported_version", "1.0.0" },
                { "mandatory", false },
                { "sequence", 269 },
                { "filename", "BraroTecZenvizaSetup.exe" },
                { "size_bytes", 1024 },
                { "sha256", new string('a', 64) },
                { "download_url", "https://localhost/BraroTecZenvizaSetup.exe" },
                { "released_at_utc", "2026-12-01T00:00:00Z" },
                { "expires_at_utc", DateTime.UtcNow.AddDays(30).ToString("o") },
                { "release_notes", new Dictionary<string, object> { { "en", "Fixes." } } },
            };
        }

        private static string Envelope(Dictionary<string, object> payload, RSAParameters key, string keyId)
        {
            // The exact bytes signed are the ones base64-encoded into the payload field, so any
            // change to that JSON after signing breaks the signature.
            byte[] bytes = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(payload));
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(key);
                return new JavaScriptSerializer().Serialize(new Dictionary<string, object>
                {
                    { "key_id", keyId },
                    { "payload", Convert.ToBase64String(bytes) },
                    { "signature", Convert.ToBase64String(rsa.SignData(bytes, "SHA256")) },
                });
            }
        }

        private static RSAParameters NewKey()
        {
            // Each call makes a new 2048-bit key and exports its private parts so it can sign.
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048)) return rsa.ExportParameters(true);
        }

        private static string WriteManifestSignedByAnotherKey()
        {
            string path = Path.Combine(TestSupport.NewFolder("manifest"), "manifest.json");
            // The throwaway key is labeled with the updater's own key id, so the key id check
            // passes and signature verification is what fails.
            File.WriteAllText(path, Envelope(Payload(), NewKey(), Program.KeyId));
            return path;
        }

        private static bool Verify(string raw, bool live, RSAParameters key, out SignedUpdateManifest manifest, out string error)
        {
            // The verifier receives this key as base64 modulus and exponent under key id TEST-KEY,
            // while live switches on the expiry and recorded-sequence checks.
            return ManifestVerifier.TryParseAndVerify(raw, live, "TEST-KEY", Convert.ToBase64String(key.Modulus), Convert.ToBase64String(key.Exponent), out manifest, out error);
        }

        private static string UpdaterLog()
        {
            // The log is named by today's local date, so a test that spans midnight would read a
            // different file.
            string path = Path.Combine(UpdaterLogFolder, "update-" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            return TestSupport.ReadShared(path);
        }

        [Fact]
        public void Startup_check_with_no_reachable_server_continues_and_logs_manifest_unavailable()
        {
            string before = UpdaterLog();

            // With no reachable server the startup check still exits 0, which lets the launcher
            // continue, and it records the check time in the state file.
            Assert.Equal(0, TestSupport.Run(TestSupport.Built("BraroTecUpdater.exe"), "--startup-check --parent-pid 1 --ui-language en", 60000));

            string added = UpdaterLog().Substring(before.Length);
            Assert.Contains("manifest-unavailable", added);
            Assert.Contains("\"last_check_utc\"", File.ReadAllText(StateFile));
        }

        [Fact]
        public void Selftest_report_names_the_signature_failure_of_a_manifest_signed_by_another_key()
        {
            string report = Path.Combine(TestSupport.NewFolder("report"), "update.json");

            int exit = TestSupport.Run(TestSupport.Built("BraroTecUpdater.exe"), "--selftest-report \"" + report + "\" --manifest-file \"" + WriteManifestSignedByAnotherKey() + "\"", 60000);

            // Exit code 30 marks the verification failure, while the report still states the fixed
            // checks that pass.
            Assert.Equal(30, exit);
            Dictionary<string, object> values = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(File.ReadAllText(report));
            Assert.Equal(false, values["manifest_signature_verified"]);
            Assert.Contains("signature", (string)values["manifest_error"]);
            Assert.Equal(true, values["approved_horizontal_logo"]);
            Assert.Equal(true, values["embedded_public_key"]);
        }

        [Fact]
        public void Online_probe_writes_a_failure_report_and_leaves_the_state_untouched()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StateFile));
            // The seeded state must be byte-identical afterwards, which shows the failed probe
            // saved nothing.
            File.WriteAllText(StateFile, "{\"last_accepted_sequence\":270}");
            string report = Path.Combine(TestSupport.NewFolder("probe"), "probe.json");

            Assert.Equal(30, TestSupport.Run(TestSupport.Built("BraroTecUpdater.exe"), "--online-probe-report \"" + report + "\"", 60000));

            Assert.Contains("\"status\":\"FAIL\"", File.ReadAllText(report));
            Assert.Equal("{\"last_accepted_sequence\":270}", File.ReadAllText(StateFile));
            File.Delete(StateFile);
        }

        [Fact]
        public void Preview_of_a_manifest_signed_by_another_key_shows_the_error_and_exits_30()
        {
            List<string> seen = new List<string>();

            // The updater's entry point is invoked in-process so its windows reach the handler,
            // which records each form's type name and closes it.
            int exit = TestSupport.WithWindows(form => { seen.Add(form.GetType().Name); form.Close(); },
                () => (int)typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "--preview-manifest", WriteManifestSignedByAnotherKey(), "--ui-language", "ja" } }));

            Assert.Equal(30, exit);
            Assert.NotEmpty(seen);
            // Some window must appear, but none of the update prompt type, since the manifest
            // fails its signature.
            Assert.DoesNotContain("UpdatePromptForm", seen);
        }

        [Fact]
        public void Verifier_accepts_only_the_payload_its_key_signed()
        {
            RSAParameters key = NewKey();
            string good = Envelope(Payload(), key, "TEST-KEY");
            SignedUpdateManifest manifest;
            string error;

            // The error string is the assertion message, so a failure shows why verification
            // refused.
            Assert.True(Verify(good, true, key, out manifest, out error), error);
            Assert.Equal(269L, manifest.Sequence);
            // The lookup with EN succeeds for a payload whose notes were keyed en.
            Assert.Equal("Fixes.", manifest.ReleaseNotes["EN"]);

            // With live false, the expiry and sequence checks are skipped (see the expired and
            // sequence cases below), so only signature and key id failures remain.
            Assert.False(Verify(Envelope(Payload(), NewKey(), "TEST-KEY"), false, key, out manifest, out error));
            Assert.Contains("signature verification failed", error);
            Assert.False(Verify(Envelope(Payload(), key, "OTHER-KEY"), false, key, out manifest, out error));
            Assert.Contains("key id", error);
            Dictionary<string, object> envelope = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(good);
            Dictionary<string, object> changed = Payload();
            // Changing the sequence after signing while keeping the original signature must be
            // refused, with no manifest returned.
            changed["sequence"] = 999;
            envelope["payload"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(changed)));
            Assert.False(Verify(new JavaScriptSerializer().Serialize(envelope), false, key, out manifest, out error));
            Assert.Null(manifest);
            Assert.False(Verify("not json", false, key, out manifest, out error));
        }

        [Fact]
        public void Payload_guards_reject_each_field_the_selftest_names()
        {
            // Each key is a fragment that the matching error must contain, and each value lists
            // the field changes that should trigger it; one bad field per case keeps the error
            // unambiguous.
            Dictionary<string, KeyValuePair<string, object>[]> cases = new Dictionary<string, KeyValuePair<string, object>[]>
            {
                { "another product", new[] { new KeyValuePair<string, object>("product", "BraroTec for Other") } },
                { "another channel", new[] { new KeyValuePair<string, object>("channel", "beta") } },
                { "another platform", new[] { new KeyValuePair<string, object>("platform", "macos-arm64") } },
                { "version is invalid", new[] { new KeyValuePair<string, object>("latest_version", "1.1.x") } },
                { "minimum supported version is invalid", new[] { new KeyValuePair<string, object>("minimum_supported_version", "") } },
                { "not a plain file name", new[] { new KeyValuePair<string, object>("filename", "..\\BraroTec.exe") } },
                { "not HTTPS", new[] { new KeyValuePair<string, object>("download_url", "http://localhost/setup.exe") } },
                { "SHA-256 is malformed", new[] { new KeyValuePair<string, object>("sha256", new string('g', 64)) } },
                { "size is invalid", new[] { new KeyValuePair<string, object>("size_bytes", 0) } },
            };
            foreach (KeyValuePair<string, KeyValuePair<string, object>[]> item in cases)
            {
                Dictionary<string, object> payload = Payload();
                // Fields are overwritten on a fresh valid payload, so every case starts from the
                // same good baseline.
                foreach (KeyValuePair<string, object> field in item.Value) payload[field.Key] = field.Value;
                string error;

                // Parse checks the payload JSON alone, without an envelope or signature.
                Assert.Null(ManifestVerifier.Parse(new JavaScriptSerializer().Serialize(payload), out error));
                Assert.Contains(item.Key, error);
            }
        }

        [Fact]
        public void Live_check_rejects_an_expired_manifest_and_a_sequence_below_the_accepted_one()
        {
            RSAParameters key = NewKey();
            Dictionary<string, object> expired = Payload();
            // A past expiry fails only the live check; the same envelope verifies when live is
            // false.
            expired["expires_at_utc"] = "2020-01-01T00:00:00Z";
            SignedUpdateManifest manifest;
            string error;

            Assert.False(Verify(Envelope(expired, key, "TEST-KEY"), true, key, out manifest, out error));
            Assert.Contains("expired", error);
            Assert.True(Verify(Envelope(expired, key, "TEST-KEY"), false, key, out manifest, out error), error);

            UpdateState state = UpdateState.Load();
            // Recording 270 as accepted makes the default sequence 269 too low for a live check;
            // it is saved to the shared state file that a live check compares against.
            state.RecordAcceptedSequence(270);
            state.Save();
            try
            {
                Assert.False(Verify(Envelope(Payload(), key, "TEST-KEY"), true, key, out manifest, out error));
                Assert.Contains("sequence", error);
                Assert.True(Verify(Envelope(Payload(), key, "TEST-KEY"), false, key, out manifest, out error), error);
            }
            finally
            {
                File.Delete(StateFile);
            }
        }

        [Fact]
        public void Versions_compare_by_numeric_parts_with_missing_parts_as_zero()
        {
            // Parts compare as numbers: 1.1.10 against 1.1.9 compares 10 with 9 in the third place
            // and is greater, while 1.1 is padded to 1.1.0 and is lower than 1.1.9.
            Assert.Equal(0, VersionUtil.Compare("1.1.9.0", "1.1.9"));
            Assert.True(VersionUtil.Compare("1.1.10", "1.1.9") > 0);
            Assert.True(VersionUtil.Compare("1.1", "1.1.9") < 0);
            // Build metadata, empty parts and more than four parts are invalid, and comparing a
            // non-numeric version throws instead of returning a result.
            Assert.False(VersionUtil.IsValid("1.1.9+abc"));
            Assert.False(VersionUtil.IsValid("1..9"));
            Assert.False(VersionUtil.IsValid("1.2.3.4.5"));
            Assert.Throws<FormatException>(() => VersionUtil.Compare("1.1.9", "next"));
            Assert.False(Program.ShouldOfferUpdate("1.1.9", 268L, "1.1.9.0", 268L));
            Assert.True(Program.ShouldOfferUpdate("1.1.9", 268L, "1.2", 1L));
        }

        [Fact]
        public void Prompt_opens_in_each_language_and_returns_update_later_or_exit()
        {
            // The manifest is parsed from the payload alone, since the prompt only displays it.
            SignedUpdateManifest manifest = ManifestVerifier.Parse(new JavaScriptSerializer().Serialize(Payload()), out string unused);
            foreach (string language in new[] { "ko", "en", "ja", "zh-TW", "ru", "vi" })
            {
                LocalizedUpdateText text = LanguageUtil.Text(language);
                List<string> titles = new List<string>();
                // Clicking the localized Update caption must return Update in every language, and
                // the first window's title must be that language's title.
                UpdatePromptResult result = TestSupport.WithWindows(form => { titles.Add(form.Text); TestSupport.Click(form, text.Update); },
                    () => UpdatePromptForm.ShowPrompt(manifest, language, false, "1.1.8"));

                Assert.Equal(UpdatePromptResult.Update, result);
                Assert.Equal(text.WindowTitle, titles.First());
            }

            LocalizedUpdateText english = LanguageUtil.Text("en");
            Assert.Equal(UpdatePromptResult.Later, TestSupport.WithWindows(form => TestSupport.Click(form, english.Later), () => UpdatePromptForm.ShowPrompt(manifest, "en", false, "1.1.8")));
            // With the third argument true the prompt offers Exit, and closing the window from the
            // title bar also returns Exit.
            Assert.Equal(UpdatePromptResult.Exit, TestSupport.WithWindows(form => TestSupport.Click(form, english.Exit), () => UpdatePromptForm.ShowPrompt(manifest, "en", true, "1.1.8")));
            Assert.Equal(UpdatePromptResult.Exit, TestSupport.WithWindows(form => form.Close(), () => UpdatePromptForm.ShowPrompt(manifest, "en", true, "1.1.8")));
        }

        [Fact]
        public void Download_hands_back_a_verified_setup_and_refuses_one_that_fails_a_check()
        {
            string served = TestSupport.NewFolder("served");
            // The built uninstaller carries the product's name and version 1.1.9, as a setup does.
            byte[] executable = File.ReadAllBytes(TestSupport.Built("BraroTecUninstall.exe"));
            File.WriteAllBytes(Path.Combine(served, "BraroTecZenvizaSetup.exe"), executable);
            byte[] text = Encoding.ASCII.GetBytes("not an executable");
            File.WriteAllBytes(Path.Combine(served, "notes.exe"), text);
            // Downloads are staged by file name under the state directory, with a .partial file
            // present while bytes are arriving.
            string staged = Path.Combine(UpdateState.StateDirectory, "downloads", "BraroTecZenvizaSetup.exe");
            bool closeMidway = false;
            using (TestSupport.HttpsFolderServer server = new TestSupport.HttpsFolderServer(served))
            {
                // Builds a manifest whose URL, size and hash match the served bytes, lets the case
                // spoil one field, then runs the download window and returns the staged path or
                // null.
                Func<string, byte[], Action<Dictionary<string, object>>, string> download = (name, bytes, change) =>
                {
                    Dictionary<string, object> payload = Payload();
                    payload["filename"] = name;
                    payload["download_url"] = server.BaseUrl + name;
                    payload["size_bytes"] = bytes.Length;
                    // The hash is uppercase hex without dashes, as BitConverter.ToString produces
                    // once the dashes are removed.
                    using (SHA256 sha = SHA256.Create()) payload["sha256"] = BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", "");
                    change(payload);
                    string error;
                    SignedUpdateManifest manifest = ManifestVerifier.Parse(new JavaScriptSerializer().Serialize(payload), out error);
                    Assert.True(manifest != null, error);
                    // A refused file ends in the failure message box, which the test closes; with
                    // closeMidway the download window is closed too, once bytes are arriving.
                    return TestSupport.WithWindows(form => { if (!(form is DownloadProgressForm) || closeMidway && File.Exists(staged + ".partial")) form.Close(); },
                        () => DownloadProgressForm.Download(manifest, "en", "1.1.8"));
                };

                string path = download("BraroTecZenvizaSetup.exe", executable, payload => { });
                Assert.NotNull(path);
                Assert.Equal(executable, File.ReadAllBytes(path));

                // A wrong size, a wrong hash, a version the file does not carry, and a file that
                // is not an executable must each return null.
                Assert.Null(download("BraroTecZenvizaSetup.exe", executable, payload => payload["size_bytes"] = executable.Length - 1));
                Assert.Null(download("BraroTecZenvizaSetup.exe", executable, payload => payload["sha256"] = new string('0', 64)));
                Assert.Null(download("BraroTecZenvizaSetup.exe", executable, payload => payload["latest_version"] = "1.2.0"));
                Assert.Null(download("notes.exe", text, payload => { }));
                // A refused file is not left behind in the downloads folder.
                Assert.False(File.Exists(Path.Combine(UpdateState.StateDirectory, "downloads", "notes.exe")));

                // Closed from the title bar mid-download: the download stops and stages nothing.
                File.Delete(staged);
                File.Delete(staged + ".partial");
                closeMidway = true;
                // The appended query is expected to slow the serving, so the window can be closed
                // while the .partial file exists.
                Assert.Null(download("BraroTecZenvizaSetup.exe", executable, payload => payload["download_url"] += "?slow"));
                // Three seconds with no staged file confirms that the stopped download did not
                // finish in the background.
                Assert.False(TestSupport.WaitUntil(() => File.Exists(staged), 3000));
            }
        }

        [Fact]
        public void Handoff_runs_the_setup_silently_deletes_it_and_passes_its_exit_code_through()
        {
            string installer = Path.Combine(TestSupport.NewFolder("handoff"), "BraroTecZenvizaSetup.exe");
            // A copy of the built runtime is run as the installer, and the environment variable
            // sets the exit code it returns, 3 here.
            File.Copy(TestSupport.Built("BraroTecRuntime.exe"), installer);
            Environment.SetEnvironmentVariable("BRAROTEC_STUB_EXIT_CODE", "3");
            try
            {
                List<string> seen = new List<string>();
                int exit = TestSupport.WithWindows(form => { seen.Add(form.Text); form.Close(); },
                    () => (int)typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "--handoff", "--installer", installer, "--ui-language", "en" } }));

                // The handoff passes the installer's exit code through unchanged and deletes the
                // installer file, and a window titled with the product's display name appears in
                // the meantime.
                Assert.Equal(3, exit);
                Assert.False(File.Exists(installer));
                Assert.Contains(Program.ProductDisplayName, seen);
            }
            finally
            {
                // Clearing the variable keeps later runs of the runtime from exiting with 3.
                Environment.SetEnvironmentVariable("BRAROTEC_STUB_EXIT_CODE", null);
            }
        }
    }
}
