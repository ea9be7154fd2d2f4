using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The programs share one registry entry, one desktop and the product process names, so the tests
// run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraroTec.Tests
{
    internal static class TestSupport
    {
        internal const string UninstallRegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\BraroTec.Zenviza";

        /// <summary>
        /// The built programs that the test project references are copied beside the tests.
        /// </summary>
        internal static string Built(string fileName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
        }

        internal static string NewFolder(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), "brarotec-tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// A folder laid out as the setup leaves an install: the programs, the gui_foundation
        /// placeholders and the marker. Each file named in programs is copied from the built one.
        /// </summary>
        internal static string LayOutInstall(params string[] programs)
        {
            string root = NewFolder("install");
            foreach (string program in programs) File.Copy(Built(program), Path.Combine(root, program));
            foreach (string part in new[] { "static/index.html", "webview2_host/BraroTecWebView2Host.exe", "native_shell/BraroTecNativeShell.exe" })
            {
                string path = Path.Combine(root, "gui_foundation", part);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "placeholder");
            }
            File.WriteAllText(Path.Combine(root, "installed_by_setup.json"), "{\"product\":\"BraroTec for Zenviza\",\"user_data\":\"preserve-outside-install-root\"}");
            return root;
        }

        internal static Process Start(string executable, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(executable, arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.WorkingDirectory = Path.GetDirectoryName(executable);
            return Process.Start(info);
        }

        /// <summary>
        /// Runs a program to its end and returns its exit code; a program still running at the
        /// time limit is killed and fails the test.
        /// </summary>
        internal static int Run(string executable, string arguments, int timeoutMilliseconds)
        {
            using (Process process = Start(executable, arguments))
            {
                process.OutputDataReceived += delegate { };
                process.ErrorDataReceived += delegate { };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                if (!process.WaitForExit(timeoutMilliseconds))
                {
                    process.Kill();
                    Assert.Fail(Path.GetFileName(executable) + " " + arguments + " did not end in time.");
                }
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        internal static bool WaitUntil(Func<bool> condition, int timeoutMilliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMilliseconds) return false;
                Thread.Sleep(100);
            }
            return true;
        }

        internal static string ReadShared(string path)
        {
            if (!File.Exists(path)) return "";
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        internal static string LocalData(params string[] parts)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            foreach (string part in parts) path = Path.Combine(path, part);
            return path;
        }

        /// <summary>
        /// Runs a program's code on this thread while its modal windows are open: every 200 ms each
        /// open window is handed to handle, which may click or close it.
        /// </summary>
        internal static T WithWindows<T>(Action<Form> handle, Func<T> run)
        {
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                timer.Interval = 200;
                timer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        if (form.Visible) handle(form);
                    }
                };
                timer.Start();
                return run();
            }
        }

        internal static void Click(Control parent, string text)
        {
            foreach (Control control in parent.Controls)
            {
                Button button = control as Button;
                if (button != null && button.Text == text) { button.PerformClick(); return; }
                Click(control, text);
            }
        }

        /// <summary>
        /// The machine's python3 serves a folder over HTTPS on 127.0.0.1 with a certificate made
        /// for the test, which only this process trusts. A URL ending in "?slow" is sent 4 KiB
        /// each 0.2 s.
        /// </summary>
        internal sealed class HttpsFolderServer : IDisposable
        {
            private readonly Process server;
            internal readonly string BaseUrl;

            internal HttpsFolderServer(string folder)
            {
                string keys = NewFolder("tls");
                string key = Path.Combine(keys, "key.pem");
                string certificate = Path.Combine(keys, "cert.pem");
                Assert.Equal(0, Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=localhost -keyout \"" + key + "\" -out \"" + certificate + "\"", 60000));
                byte[] trusted = new X509Certificate2(certificate).GetRawCertData();
                ServicePointManager.ServerCertificateValidationCallback = (sender, presented, chain, errors) => presented != null && presented.GetRawCertData().SequenceEqual(trusted);
                const string script = "import http.server,ssl,sys,os,time\n" +
                    "os.chdir(sys.argv[1])\n" +
                    "class H(http.server.SimpleHTTPRequestHandler):\n" +
                    "    def copyfile(self,i,o):\n" +
                    "        for b in iter(lambda:i.read(4096),b''): o.write(b); time.sleep(0.2 if self.path.endswith('?slow') else 0)\n" +
                    "s=http.server.ThreadingHTTPServer(('127.0.0.1',0),H)\n" +
                    "c=ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER);c.load_cert_chain(sys.argv[2],sys.argv[3])\n" +
                    "s.socket=c.wrap_socket(s.socket,server_side=True)\n" +
                    "print(s.server_address[1],flush=True)\n" +
                    "s.serve_forever()\n";
                File.WriteAllText(Path.Combine(keys, "serve.py"), script);
                server = Start("python3", "\"" + Path.Combine(keys, "serve.py") + "\" \"" + folder + "\" \"" + certificate + "\" \"" + key + "\"");
                BaseUrl = "https://localhost:" + server.StandardOutput.ReadLine().Trim() + "/";
                server.BeginErrorReadLine();
            }

            public void Dispose()
            {
                ServicePointManager.ServerCertificateValidationCallback = null;
                if (!server.HasExited) server.Kill();
                server.Dispose();
            }
        }
    }
}
