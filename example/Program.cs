using System;
using System.IO;
using System.Windows.Forms;
using DBCreator.DAL;
using zkemkeeper;
using ZKFinger.DBL;

namespace Example
{
    /// <summary>
    /// The libraries joined as a program joins them: the database settings (asked for on the first
    /// run), the database built from the schema, a terminal on this machine registered, its clock
    /// and punches read, and the punches saved.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            DBCreator.DBL.Tools settings = new DBCreator.DBL.Tools { AppPath = Application.StartupPath, AppNo = 1 };
            settings.DataBaseSettings();
            if (settings.db == null)
            {
                Console.WriteLine("No database settings were saved.");
                return;
            }
            Operations op = new Operations { db = settings.db };
            if (!op.Connect())
            {
                Console.WriteLine("The server {0} does not answer.", settings.db.serverName);
                return;
            }
            if (!op.ListDB().Contains(settings.db.databaseName))
                Console.WriteLine("Database {0} built: {1}", settings.db.databaseName, op.BuildDB(File.ReadAllText(Path.Combine(Application.StartupPath, "sql", "ZKFinger.sql"))));
            op.disconnect();
            Singletone.db = settings.db;

            new ZKFinger.DAL.Device().FSave(new ZKFinger.Entity.Device { ID = 1, FP_IP = "127.0.0.1", FP_Port = "4370", FP_No = 1, Com_PSWD = 0, FP_Note = "Example terminal" });
            ZKFinger.DBL.Tools.LoadDevices();
            foreach (ZKFinger.Entity.Device dev in Singletone.DevLst)
                Console.WriteLine("Terminal {0}: {1}:{2} {3}, ping {4}", dev.ID, dev.FP_IP, dev.FP_Port, dev.FP_Note, dev.Status ? "answered" : "failed");

            ZKFinger.Entity.Device first = Singletone.DevLst[0];
            Device terminal = new Device();
            if (!terminal.Connect(first))
            {
                Console.WriteLine("The terminal refused the connection.");
                return;
            }
            Console.WriteLine("Terminal clock: {0}", terminal.getDateTime());
            // With the terminal stand-in, this is someone putting finger 1001 on the terminal.
            CZKEMClass.Punch(first.FP_IP, int.Parse(first.FP_Port), "1001", 1, 0);
            Console.WriteLine("Punches on the terminal: {0}", terminal.getRowCount());
            foreach (ZKFinger.Entity.Attendance att in terminal.Load_Data())
            {
                att.MC_ID = first.ID.ToString();
                new Attendance().Save(att);
                Console.WriteLine("Saved punch of {0} at {1}", att.EMP_NO, att.ATT_Time);
            }
            terminal.Disconnect();
        }
    }
}
