/*
 * Appends debug lines to a log file in a per-application folder under the temp directory.
 * StartDebug must run first to open the shared static writer; until then, Log silently drops its
 * lines.
 */
using System.IO;


namespace Debugging
{
    public class MyDebug
    {
        private static StreamWriter sw;



        public static void StartDebug(string appName)
        {
            string dir = Path.GetTempPath() + "\\" + appName + "\\";
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            sw = new StreamWriter(dir + "\\log.txt");
            // Flushing after every write keeps the file's contents current, since no code here
            // ever closes the writer.
            sw.AutoFlush = true;
        }



        public static void Log(string line)
        {
            if (sw != null)
            {
                sw.WriteLine(line);
            }
        }

        public static string SomeNewMethod(string msg)
        {
            return msg;
        }

    }
}
