/*
 * Each test gets a fresh root folder. Its site folder is served over HTTP on a free loopback port
 * named in UPDATE_SERVER, and its launcher folder becomes the current directory. Dispose undoes
 * all three.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Updater;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The UpdateManager against an update server on 127.0.0.1 that serves a folder, with a
	/// temporary launcher folder as the current directory.
	/// </summary>
	public class UpdaterTests : IDisposable
	{
		/// <summary>
		/// Read before the constructor changes the current directory, so Dispose can restore it.
		/// </summary>
		readonly string oldDirectory = Environment.CurrentDirectory;
		readonly string root = Path.Combine(Path.GetTempPath(), "UpdaterTests-" + Guid.NewGuid().ToString("N"));
		readonly string site;
		readonly string launcher;
		readonly HttpListener listener = new HttpListener();

		public UpdaterTests()
		{
			site = Path.Combine(root, "site");
			launcher = Path.Combine(root, "launcher");
			string zipped = Path.Combine(root, "zipped");
			Directory.CreateDirectory(Path.Combine(zipped, "sub"));
			Directory.CreateDirectory(site);
			Directory.CreateDirectory(launcher);
			File.WriteAllText(Path.Combine(zipped, "LabLauncher.exe"), "launcher");
			File.WriteAllText(Path.Combine(zipped, "sub", "data.txt"), "data");
			File.WriteAllText(Path.Combine(zipped, "Updater.exe"), "new");
			File.WriteAllText(Path.Combine(zipped, "ICSharpCode.SharpZipLib.dll"), "new");
			// The zip includes sub/data.txt and also Updater.exe and the SharpZipLib dll with
			// "new" content, so the copy test can see that those two are left out.
			new FastZip().CreateZip(Path.Combine(site, "FileLauncher.zip"), zipped, true, null);
			File.WriteAllText(Path.Combine(site, "version.txt"), "1.2-RC");

			// Binding port 0 asks the system for a free port, and the port is released so
			// HttpListener can take it.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			listener.Prefixes.Add($"http://127.0.0.1:{port}/");
			listener.Start();
			Task.Run(() => Serve());
			Environment.SetEnvironmentVariable("UPDATE_SERVER", $"http://127.0.0.1:{port}/");
			Environment.CurrentDirectory = launcher;
		}

		void Serve()
		{
			try {
				while (true) {
					HttpListenerContext context = listener.GetContext();
					// The URL path maps onto the site folder; an unknown file gets 404.
					string path = Path.Combine(site, context.Request.Url.AbsolutePath.TrimStart('/'));
					if (File.Exists(path)) {
						byte[] body = File.ReadAllBytes(path);
						context.Response.OutputStream.Write(body, 0, body.Length);
					}
					else
						context.Response.StatusCode = 404;
					context.Response.Close();
				}
			}
			catch (Exception) {
				// The listener was closed.
			}
		}

		public void Dispose()
		{
			// The current directory leaves the launcher folder before the root is deleted.
			Environment.CurrentDirectory = oldDirectory;
			listener.Close();
			Directory.Delete(root, true);
		}

		string Read(params string[] path)
		{
			return File.ReadAllText(Path.Combine(launcher, Path.Combine(path)));
		}

		[Fact]
		public void DownloadAndCopyUpdateTheLauncherFolder()
		{
			// The old Updater.exe is expected to survive the copy, and the server's version.txt is
			// expected to arrive as Version.txt.
			File.WriteAllText("Updater.exe", "old");
			var upd = new UpdateManager();
			upd.DownloadFiles();
			upd.CopyDirectory(upd.LocalTempPath, upd.LocalPath);

			Assert.Equal("launcher", Read("LabLauncher.exe"));
			Assert.Equal("data", Read("sub", "data.txt"));
			Assert.Equal("1.2-RC", Read("Version.txt"));
			Assert.Equal("old", Read("Updater.exe"));
			Assert.False(File.Exists(Path.Combine(launcher, "ICSharpCode.SharpZipLib.dll")));
		}

		[Fact]
		public void UpdaterStartsNoLauncherWhenACopyFails()
		{
			var output = new StringWriter();
			Console.SetOut(output);
			// Empty input means any read from the console returns at once instead of waiting.
			Console.SetIn(new StringReader(""));
			File.WriteAllText("LabLauncher.exe", "old");
			// An exclusive handle on LabLauncher.exe makes its copy fail while Main runs, and the
			// output is expected to show "Error: " and no "StartLauncehr".
			using (new FileStream("LabLauncher.exe", FileMode.Open, FileAccess.Read, FileShare.None))
				typeof(UpdateManager).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
			Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
			Assert.Contains("Error: ", output.ToString());
			Assert.DoesNotContain("StartLauncehr", output.ToString());
		}

		[Fact]
		public void CheckUpdateComparesVersionsIgnoringCase()
		{
			// "1.1" differs from the server's "1.2-RC", so an update is expected; "1.2-rc" matches
			// when case is ignored.
			File.WriteAllText("Version.txt", "1.1");
			Assert.True(new UpdateManager().CheckUpdate());
			File.WriteAllText("Version.txt", "1.2-rc");
			Assert.False(new UpdateManager().CheckUpdate());
		}
	}
}
