// Stand-in for the lab launcher, another program that is not part of this project: it only says
// that it started and which version it finds in Version.txt in its folder, the folder that the
// Updater starts it in.
using System;
using System.IO;

class LabLauncher
{
	static void Main()
	{
		string version = File.ReadAllText(Path.Combine(Environment.CurrentDirectory, "Version.txt"));
		Console.WriteLine("LabLauncher started, version " + version.Trim());
	}
}
