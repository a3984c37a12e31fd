/*
 * Appends each message plus a newline to one fixed log file.
 */
using System.IO;

namespace GCalenderSync
{
    public class LOG
    {
        public static void Write(string message)
        {
            System.IO.File.AppendAllText(@"C:\log.txt", message + "\n");
        }
    }
}
