/*
 * Appends each message as one line to a fixed text file, opening and closing it per call.
 */
using System.IO;

namespace ZKFinger.DBL
{
    class Logs
    {

        public static void CreateLog(string Msg)
        {

            TextWriter writer = new StreamWriter(@"d:\log.text", true);
            writer.WriteLine(Msg);
            writer.Flush();
            writer.Close();
        }

    }
}
