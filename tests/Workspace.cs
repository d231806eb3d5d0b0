/*
 * Gives each test its own folder under the system temp directory, with a copy of the controller's
 * store from the test output folder if one is there. Example writes an edited copy of the example
 * configuration there. Run starts DASHConfig.exe in that folder, directly on Windows and through
 * mono elsewhere, with the store variable aimed at the copy, and keeps its standard output.
 * Dispose deletes the folder with everything the runs wrote.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;

namespace DASHConfig.Tests
{
    /// <summary>
    /// A temporary folder that DASHConfig.exe runs in, as an administrator runs it from a shell.
    /// </summary>
    internal sealed class Workspace : IDisposable
    {
        private static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;

        public string Dir { get; } = Path.Combine(Path.GetTempPath(), "DASHConfigTests", Guid.NewGuid().ToString("N"));

        public string Output { get; private set; }

        public Workspace()
        {
            Directory.CreateDirectory(Dir);
            string controller = Path.Combine(BaseDir, "TruManageController.xml");
            // Without a store beside the tests nothing is copied, so a run's store variable names
            // a file that does not exist.
            if (File.Exists(controller))
            {
                File.Copy(controller, PathOf("TruManageController.xml"));
            }
        }

        /// <summary>The stand-in controller's store that this workspace's runs use.</summary>
        public XElement Controller
        {
            get { return XElement.Load(PathOf("TruManageController.xml")); }
        }

        public string PathOf(string name)
        {
            return Path.Combine(Dir, name);
        }

        /// <summary>Writes the example configuration, changed by edit, and returns its file name.</summary>
        public string Example(Action<XElement> edit = null, string name = "config.xml")
        {
            XDocument doc = XDocument.Load(Path.Combine(BaseDir, "DASHConfigExample.xml"));
            edit?.Invoke(doc.Root.Element("MANAGEMENTTARGET"));
            doc.Save(PathOf(name));
            return name;
        }

        /// <summary>Runs DASHConfig.exe with the arguments and returns its exit code.</summary>
        public int Run(params string[] args)
        {
            string exe = Path.Combine(BaseDir, "DASHConfig.exe");
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            ProcessStartInfo psi = new ProcessStartInfo(windows ? exe : "mono",
                (windows ? "" : "\"" + exe + "\" ") + string.Join(" ", args))
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // Any path the program builds from windir then lands inside this workspace.
            psi.EnvironmentVariables["windir"] = Dir;
            psi.EnvironmentVariables["DASHCONFIG_WMI_STORE"] = PathOf("TruManageController.xml");
            using (Process p = Process.Start(psi))
            {
                // Standard output is read to the end before WaitForExit, so a full pipe buffer
                // cannot block the child while the parent waits.
                Output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // Outside Windows an exit status arrives as 0 to 255, so codes from 128 up are
                // taken as negative: -7 arrives as 249, and 249 - 256 gives -7 again.
                return windows || p.ExitCode < 128 ? p.ExitCode : p.ExitCode - 256;
            }
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }
}
