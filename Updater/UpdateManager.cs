/*
 * Fetches a zipped build and a version file from an update server, unpacks them into a Temp folder
 * under the current directory, and copies the result into the working directory. The server
 * address comes from the UPDATE_SERVER environment variable, with a built-in address as fallback.
 * DownloadFiles must run before CopyDirectory is given the Temp and working paths, because the
 * copy reads what the download left there.
 */
using System;
using System.IO;
using System.Net;
using ICSharpCode.SharpZipLib.Zip;

namespace Updater
{
    class UpdateManager
    {
        public string ServerUrl = Environment.GetEnvironmentVariable("UPDATE_SERVER") ?? "https://updates.example/vlab/";
        public DirectoryInfo LocalPath = new DirectoryInfo(Environment.CurrentDirectory);
        public DirectoryInfo LocalTempPath = new DirectoryInfo(Environment.CurrentDirectory + "\\Temp");

        public bool CheckUpdate()
        {
            var request = (HttpWebRequest)WebRequest.Create(ServerUrl + "version.txt");
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            string lastVersion;
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            using (var reader = new StreamReader(stream))
                lastVersion = reader.ReadToEnd();
            string currentVersion;
            using (var fs = new FileStream(Environment.CurrentDirectory + "\\Version.txt", FileMode.Open, FileAccess.Read))
            using (var sr = new StreamReader(fs))
                currentVersion = sr.ReadToEnd();
            // Any case-insensitive difference counts as an update, including an extra trailing
            // newline in either file, since both files are read whole without trimming.
            if(String.Compare(lastVersion, currentVersion, true) != 0) return true;
            return false;
        }

        public void DownloadFiles()
        {
            // Name is just Temp, so this creates the folder relative to the current directory, the
            // same place LocalTempPath points to.
            Directory.CreateDirectory(LocalTempPath.Name);
            using (var webClient = new WebClient())
            {
                webClient.DownloadFile(ServerUrl + "FileLauncher.zip", LocalTempPath + "\\FileLauncher.zip");
                webClient.DownloadFile(ServerUrl + "version.txt", LocalTempPath + "\\Version.txt");
            }

            var fastZip = new FastZip();
            // The empty file filter extracts every entry into Temp, and deleting the zip
            // afterwards keeps it from being copied into the working directory.
            fastZip.ExtractZip(LocalTempPath + "\\FileLauncher.zip", LocalTempPath.Name, "");
            File.Delete(LocalTempPath + "\\FileLauncher.zip");
        }

        public void CopyDirectory(DirectoryInfo source, DirectoryInfo destination)
        {
            if (!destination.Exists)
            {
                destination.Create();
            }

            foreach (FileInfo fi in source.GetFiles())
            {
                // Skips the updater's own executable and its zip library, which this process has
                // loaded.
                if (fi.Name != "Updater.exe" && fi.Name != "ICSharpCode.SharpZipLib.dll")
                {
                    fi.CopyTo(Path.Combine(destination.FullName, fi.Name), true);
                }
            }

            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                string nextTargetSubDir = Path.Combine(destination.FullName, diSourceSubDir.Name);
                CopyDirectory(diSourceSubDir, new DirectoryInfo(nextTargetSubDir));
            }
        }
    }
}
