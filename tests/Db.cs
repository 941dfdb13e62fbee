using System;
using System.Configuration;
using System.Linq;
using System.Windows.Forms;
using DBCreator.DAL;
using DBCreator.DBL;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Databases on the SQL Server stand-in that tests/run.sh starts, as the .config names it.
    /// </summary>
    static class Db
    {
        public static database Settings(string name)
        {
            return new database
            {
                ConType = 'S',
                serverName = ConfigurationManager.AppSettings["Server"],
                databaseName = name,
                username = ConfigurationManager.AppSettings["User"],
                password = ConfigurationManager.AppSettings["Password"]
            };
        }

        /// <summary>
        /// The database built with the script, as a program builds it, if the server lacks it.
        /// </summary>
        public static database Build(string name, string script)
        {
            Operations op = new Operations { db = Settings(name) };
            Assert.True(op.Connect());
            if (!op.ListDB().Contains(name)) Assert.True(op.BuildDB(script));
            op.disconnect();
            return (database)op.db;
        }

        /// <summary>
        /// Runs answer on the next dialog of type T that this thread shows, once it is up.
        /// </summary>
        public static void Answer<T>(Action<T> answer) where T : Form
        {
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                T frm = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (frm == null) return;
                timer.Stop();
                answer(frm);
            };
            timer.Start();
        }

        public static C Find<C>(Form frm, string name) where C : Control
        {
            return (C)frm.Controls.Find(name, true).Single();
        }
    }
}
