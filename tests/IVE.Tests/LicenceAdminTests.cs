/*
 * Runs the start program under mono in licence-admin mode as a child process, feeds it a script of
 * frame, dump, set and click commands on standard input, and checks the text it prints. An
 * LMP_DATA JSON file in a per-test temporary folder fills the user and product dropdowns. The
 * output is split at the single logged error, so the assertions can tell the screen before the
 * licence request from the screen after it.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace IVE.Tests
{
    /// <summary>
    /// The LMP licence admin screen through the start's licence-admin mode, as the README runs it: the
    /// user and product lists from an LMP_DATA file, a product and a user chosen, the random-licence request
    /// refused by the licence server (the default LMP_SERVER_URL on 127.0.0.1), so no licence comes and the
    /// save button is never offered.
    /// </summary>
    public sealed class LicenceAdminTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder and never
        /// sees another test's lmp.json.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "ive-licence-" + Guid.NewGuid().ToString("N"));

        public LicenceAdminTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void ListsFillAndTheRandomLicenceRequestIsRefused()
        {
            var data = Path.Combine(folder, "lmp.json");
            File.WriteAllText(data, "{\"products\":[{\"id\":3,\"product\":\"IVE Studio\"},{\"id\":7,\"product\":\"IVE Light\"}],"
                + "\"users\":[{\"id\":11,\"username\":\"anna\"},{\"id\":12,\"username\":\"bruno\"}]}");
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Start.exe") + "\" licence-admin")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                WorkingDirectory = folder,
            };
            psi.EnvironmentVariables["LMP_DATA"] = data;
            // The child inherits the test runner's environment, so removing the variable makes the
            // program fall back to its default server address.
            psi.EnvironmentVariables.Remove("LMP_SERVER_URL");
            string output;
            using (var p = Process.Start(psi))
            {
                // The script dumps once before choosing, then picks bruno and IVE Light, asks for
                // a random licence, dumps again, and finally tries the save button, which this
                // test expects to be absent.
                p.StandardInput.Write("frames 2\ndump\nset userDropdown bruno\nset productDropdown \"IVE Light\"\nframes 1\n"
                    + "click randomeLicenseBTN\nframes 2\ndump\nclick saveLicenseBTN\n");
                // Closing standard input marks the end of the script for the child.
                p.StandardInput.Close();
                // Reading everything before WaitForExit keeps the child from blocking on a full
                // output pipe; the CRLF replacement lets the "\n" assertions hold on any platform.
                output = p.StandardOutput.ReadToEnd().Replace("\r\n", "\n");
                p.WaitForExit();
            }

            // Exactly one error line gives exactly two parts; a second error, or none, fails the
            // count check below.
            var parts = output.Split(new[] { "[Error]  Error: " }, StringSplitOptions.None);
            Assert.Equal(2, parts.Length);
            var before = parts[0];
            var after = parts[1];
            Assert.Contains("Dropdown #userDropdown = Select User [Select User|anna|bruno]\n", before);
            Assert.Contains("Dropdown #productDropdown = Select product [Select product|IVE Studio|IVE Light]\n", before);
            // The random-licence button is absent from the first dump and present in the second,
            // so it only shows once a user and a product are chosen.
            Assert.DoesNotContain("randomeLicenseBTN", before);
            Assert.StartsWith("Cannot connect to destination host\n[Log] Cannot connect to destination host\n", after);
            Assert.Contains("Dropdown #userDropdown = bruno [Select User|anna|bruno]\n", after);
            Assert.Contains("Dropdown #productDropdown = IVE Light [Select product|IVE Studio|IVE Light]\n", after);
            Assert.Contains("Button #randomeLicenseBTN \"Random licence\"\n", after);
            Assert.Contains("Text #ServerMessage \"Cannot connect to destination host\"\n", after);
            Assert.Contains("InputField #LicensCode = \n", after);
            Assert.DoesNotContain("Button #saveLicenseBTN", after);
            Assert.EndsWith("error: no shown, enabled element 'saveLicenseBTN' to click\n", after);
        }
    }
}
