/*
 * Installs a driver package bundled in the program's resources. StartInstallDriver first writes
 * the archive and the 7z tool into a WxDriver folder under the roaming application data folder. It
 * then extracts the archive there with 7z and runs pnputil on the extracted INF files. Each line
 * pnputil prints is read as it arrives, and a line reporting a successful import makes the class
 * ask Configuration Manager to rescan devices.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.VisualBasic;

namespace WxDriver
{
    public class DriverHelper
    {
        [DllImport("CfgMgr32.dll", SetLastError = true)]
        public static extern int CM_Locate_DevNodeA(ref int pdnDevInst, string pDeviceID, int ulFlags);

        [DllImport("CfgMgr32.dll", SetLastError = true)]
        public static extern int CM_Reenumerate_DevNode(int dnDevInst, int ulFlags);

        /// <summary>
        /// Working folder shared by every step; the archive, the 7z files and the extracted Driver
        /// folder all sit directly under it.
        /// </summary>
        private string ApplicationData = Path.Combine(
            Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData), "WxDriver");

        public bool StartInstallDriver()
        {
            GetResource();
            return InstallDriver();
        }

        public void GetResource()
        {
            if (!Directory.Exists(ApplicationData))
            {
                Directory.CreateDirectory(ApplicationData);
            }

            // Unpacks all three files when any of them is missing. FileMode.Create replaces any file that
            // already exists.
            if ((!File.Exists(ApplicationData + "\\Driver.zip")
                 | (!File.Exists(ApplicationData + "\\7z.exe")))
                | (!File.Exists(ApplicationData + "\\7z.dll")))
            {
                var bytes = Properties.Resources.Driver;
                var fs = new FileStream(ApplicationData + "\\Driver.zip", FileMode.Create);
                fs.Write(bytes, 0, bytes.Length);
                fs.Close();

                var bytes1 = Properties.Resources._7z;
                var fs1 = new FileStream(ApplicationData + "\\7z.dll", FileMode.Create);
                fs1.Write(bytes1, 0, bytes1.Length);
                fs1.Close();

                var bytes2 = Properties.Resources._7z1;
                var fs2 = new FileStream(ApplicationData + "\\7z.exe", FileMode.Create);
                fs2.Write(bytes2, 0, bytes2.Length);
                fs2.Close();
            }
            // Runs even when nothing was unpacked, so an archive left from an earlier run is still
            // extracted if the Driver folder is absent.
            DriverZip();

        }
        internal void DriverZip()
        {
            // Once a Driver folder exists, extraction is skipped, so the existing folder is used
            // even if the archive was just rewritten.
            if (File.Exists(ApplicationData + "\\Driver.zip")
               & (!Directory.Exists(ApplicationData + "\\Driver")))
            {
                // The call blocks until 7z exits, so the INF files exist before pnputil runs.
                Interaction.Shell(
                    "cmd /c \"\"" + ApplicationData +
                    "\\7z\" x \"" + ApplicationData + "\\Driver.zip\" -o\"" + ApplicationData + "\"\"", AppWinStyle.Hide, true);
            }
        }

        public bool InstallDriver()
        {
            try
            {
                var process = new Process();
                process.StartInfo.FileName = "pnputil";
                // -a adds each matching INF to the driver store, and -i also installs it on
                // devices it matches.
                process.StartInfo.Arguments = " -i -a \"" + ApplicationData + "\\Driver\\*.inf\"";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.OutputDataReceived += process_OutputDataReceived;
                process.Start();
                process.BeginOutputReadLine();
                // Parameterless WaitForExit also waits for redirected output to finish, so any
                // Search call has already run.
                process.WaitForExit();
                process.Close();
                // True only means pnputil started and exited, whatever its exit code.
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                return false;
            }
        }

        void process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // A null Data marks the end of the output stream.
            if (string.IsNullOrEmpty(e.Data)) return;
            if (e.Data.Contains("已成功导入"))
            {
                Search();
            }
        }

        private void Search()
        {
            var temp = 0;
            // A null device ID with flags 0 locates the root of the device tree, and
            // re-enumerating from it rescans every device; return codes are not checked.
            CM_Locate_DevNodeA(ref temp, null, 0);
            CM_Reenumerate_DevNode(temp, 0);
        }
    }
}
