/*
 * Stops every running LabLauncher process, downloads and unpacks the update into the Temp folder,
 * copies it over the working directory, then waits for Enter before starting the launcher again.
 */
using System;
using System.Diagnostics;

namespace Updater
{
    class Program
    {
        static void Main(string[] args)
        {
            UpdateManager upd = new UpdateManager();

            Console.WriteLine("Try to kill pocess");
            try
            {
                // Closing the launcher first lets the copy overwrite its files; a failure here is
                // only printed, and the update goes on.
                var pro = Process.GetProcessesByName("LabLauncher");
                foreach (var p in pro)
                {
                    p.Kill();
                }
            }
            catch(Exception e) { Console.WriteLine("Error: " + e.Message); }

            Console.WriteLine("DownloadFile");
            upd.DownloadFiles();
            Console.WriteLine("CopyFiles");
            try
            {
                upd.CopyDirectory(upd.LocalTempPath, upd.LocalPath);
            }
            catch (Exception e) { Console.WriteLine("Error: " + e.Message); return; }

            Console.ReadLine();
            Process.Start(upd.LocalPath + "\\LabLauncher.exe");
            Console.WriteLine("StartLauncehr");
            Process.GetCurrentProcess().Close();
        }
    }
}
