/*
 * Checks that MyDebug.Log writes nothing before StartDebug, and afterwards appends each line to
 * log.txt in a temp folder named by the StartDebug argument.
 */
using System.IO;
using Debugging;
using Xunit;

// The tests share static state (MyDebug's writer, the current directory, the environment).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public class MyDebugTests
	{
		[Fact]
		public void LogWritesEachLineAfterStartDebug()
		{
			MyDebug.Log("before start");
			MyDebug.StartDebug("MyDebugTests");
			MyDebug.Log("first");
			MyDebug.Log("second");

			string path = Path.Combine(Path.GetTempPath(), "MyDebugTests", "log.txt");
			// ReadWrite sharing lets the test open the log while MyDebug's writer may still hold
			// it.
			using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
				Assert.Equal("first\nsecond\n", reader.ReadToEnd().Replace("\r", ""));
			Assert.Equal("message", MyDebug.SomeNewMethod("message"));
		}
	}
}
