/*
 * Drives the example host end to end against a copied subassembly and proxy template. It checks
 * that the host's calls reach a proxy compiled from the template, in order, and that the proxy is
 * recompiled only when the template's write time is later than the proxy's. The constructor fills
 * each test's folder, Run launches the host there, and WriteTemplate edits the template and both
 * file times between runs; Dispose deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    // Each test runs the example host as its own process in a fresh folder, since the class
    // builds its proxy once per process from the template beside the running executable.
    public class ProxyTests : IDisposable
    {
        /// <summary>
        /// Text that follows each method name on its own line of the host's output.
        /// </summary>
        const string Values = ": RStO12_Tafel_1_Zeile_1_V2020_1, 2c55732cf4884d61a278d7a004c73aef.xaml, 13.0.1361.0";
        /// <summary>
        /// Read once from the test's build folder, so every test starts from the same text and can
        /// derive altered copies from it.
        /// </summary>
        static readonly string Template = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProxyDllTemplate.tpl"));
        readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        string TemplatePath => Path.Combine(folder, "ProxyDllTemplate.tpl");
        string ProxyPath => Path.Combine(folder, "2c55732cf4884d61a278d7a004c73aef_Proxy.dll");

        public ProxyTests()
        {
            Directory.CreateDirectory(folder);
            foreach (string file in new[] { "Example.exe", "RStO12_Tafel_1_Zeile_1_V2020_1.dll" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(folder, file));
            }
            File.WriteAllText(TemplatePath, Template);
        }

        public void Dispose() => Directory.Delete(folder, true);

        (int ExitCode, string Output) Run()
        {
            var info = new ProcessStartInfo("mono", "Example.exe") { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process process = Process.Start(info))
            {
                // Both streams are joined so failure messages written to either one can be
                // matched.
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        /// <summary>
        /// Pins the proxy to a fixed time and the template to that time plus the given seconds; 0
        /// leaves them equal, which does not count as newer, while 60 does.
        /// </summary>
        void WriteTemplate(string text, int secondsAfterProxy)
        {
            DateTime proxyTime = new DateTime(2020, 1, 1);
            File.WriteAllText(TemplatePath, text);
            File.SetLastWriteTime(ProxyPath, proxyTime);
            File.SetLastWriteTime(TemplatePath, proxyTime.AddSeconds(secondsAfterProxy));
        }

        [Fact]
        public void CallsReachTheCompiledProxyInOrder()
        {
            var run = Run();

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(new[] { "GetLogicalNames" + Values, "GetInputParameters" + Values, "GetOutputParameters" + Values, "Draw" + Values },
                run.Output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            Assert.True(File.Exists(ProxyPath));
        }

        [Fact]
        public void ProxyIsRebuiltOnlyWhenTheTemplateIsNewer()
        {
            Run();

            WriteTemplate(Template.Replace("Draw:", "Drawn:"), 0);
            Assert.Contains("Draw" + Values, Run().Output);

            WriteTemplate(Template.Replace("Draw:", "Drawn:"), 60);
            Assert.Contains("Drawn" + Values, Run().Output);
        }

        [Fact]
        public void WithoutTemplateTheExistingProxyIsLoaded()
        {
            Run();
            // With the template gone, only the proxy built by the first run is left to load.
            File.Delete(TemplatePath);

            var run = Run();

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Draw" + Values, run.Output);
        }

        [Fact]
        public void BrokenOrMismatchedTemplateFailsTheCalls()
        {
            Run();
            // A misspelled keyword makes the template fail to compile, and no proxy file is left
            // behind.
            WriteTemplate(Template.Replace("public class", "public clas"), 60);
            var broken = Run();
            Assert.NotEqual(0, broken.ExitCode);
            Assert.Contains("Failed to compile assembly from source!", broken.Output);
            Assert.False(File.Exists(ProxyPath));

            // Written without back-dating; since no proxy exists, this template is compiled, but
            // its types move to another namespace, so loading fails.
            File.WriteAllText(TemplatePath, Template.Replace("namespace ", "namespace Other."));
            var mismatched = Run();
            Assert.NotEqual(0, mismatched.ExitCode);
            Assert.Contains("Failed to load proxy assembly!", mismatched.Output);
        }
    }
}
