/*
 * Tests DBCreator in three areas: the settings entries that Tools reads from .xm files, the
 * frmOptions dialog shown when DataBase.xm is missing, and the Operations calls that connect to a
 * SQL Server, create databases and run scripts. The settings tests write or delete files and read
 * the result back through Tools.DataBaseSettings into tools.db. The Operations tests need a server
 * that answers. Each of them works in a database of its own name, so creating a name that already
 * exists is expected to return false.
 */
using System.IO;
using System.Windows.Forms;
using DALHelper;
using DBCreator.DAL;
using DBCreator.DBL;
using DBCreator.GUI;
using Xunit;

namespace Tests
{
    public class DBCreatorTests
    {
        static database Entry(string name)
        {
            return new database { ConType = 'S', serverName = "srv", databaseName = name, username = "u", password = "p", desc = "d" };
        }

        [Fact]
        public void DataBaseSettings_takes_the_entry_of_its_application_number()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            // cSingltone.AppNO is changed before each writeJointFile, so a.xm holds an entry
            // written under application 2 and b.xm one written under application 1. Tools with
            // AppNo 1 is expected to pick "first" out of the two files in dir.
            cSingltone.AppNO = 2;
            new cxml { FilePath = Path.Combine(dir, "a.xm") }.writeJointFile(Entry("second"));
            cSingltone.AppNO = 1;
            new cxml { FilePath = Path.Combine(dir, "b.xm") }.writeJointFile(Entry("first"));
            Tools tools = new Tools { AppPath = dir, AppNo = 1 };
            tools.DataBaseSettings();
            database db = (database)tools.db;
            Assert.Equal("Persist Security Info=False;User ID=u;Initial Catalog=first;Data Source=srv;Password =p", db.getConnectionString());
            // 'S' gives a SQL login string carrying User ID and Password. Switching the same entry
            // to 'L' gives Integrated Security=SSPI with no credentials.
            db.ConType = 'L';
            Assert.Equal("Integrated Security=SSPI;data source=srv;Initial Catalog=first;", db.getConnectionString());
            tools.AppNo = 2;
            // After AppNo changes to 2, DataBasesSettings is expected to return exactly one entry,
            // the one written under 2.
            Assert.Equal("second", Assert.Single(tools.DataBasesSettings()).databaseName);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void with_no_settings_file_the_dialog_asks_and_its_entry_is_read()
        {
            string file = Path.Combine(Application.StartupPath, "DataBase.xm");
            // With no DataBase.xm, DataBaseSettings shows frmOptions. The first answer clicks
            // btnCancel, and that must leave tools.db null.
            File.Delete(file);
            Tools tools = new Tools { AppPath = Application.StartupPath, AppNo = 3 };
            Db.Answer<frmOptions>(frm => Db.Find<Button>(frm, "btnCancel").PerformClick());
            tools.DataBaseSettings();
            Assert.Null(tools.db);
            // The second answer fills in the fields and clicks btnSave. DataBaseSettings must then
            // hold that entry as a SQL-login ('S') connection. The file is deleted ahead of the
            // asserts, so a failing assert still leaves no DataBase.xm behind.
            Db.Answer<frmOptions>(frm =>
            {
                Db.Find<TextBox>(frm, "txtServer").Text = "127.0.0.1,14330";
                Db.Find<TextBox>(frm, "txtDatabase").Text = "Asked";
                Db.Find<TextBox>(frm, "txtUser").Text = "sa";
                Db.Find<TextBox>(frm, "txtPassword").Text = "sa";
                Db.Find<Button>(frm, "btnSave").PerformClick();
            });
            tools.DataBaseSettings();
            File.Delete(file);
            Assert.Equal("Asked", tools.db.databaseName);
            Assert.Equal('S', tools.db.ConType);
            Assert.Equal("sa", tools.db.password);
        }

        [Fact]
        public void Connect_and_Test_need_a_server_that_answers()
        {
            Operations op = new Operations { db = Db.Settings("master") };
            Assert.True(op.Connect());
            Assert.True(op.Test());
            op.disconnect();
            database nowhere = Db.Settings("master");
            nowhere.serverName = "127.0.0.1,1";
            op.db = nowhere;
            Assert.False(op.Connect());
            Assert.False(op.Test());
        }

        [Fact]
        public void Create_DB_adds_a_database_once()
        {
            Operations op = new Operations { db = Db.Settings("Created") };
            op.Connect();
            Assert.True(op.Create_DB());
            Assert.Contains("Created", op.ListDB());
            // The database now exists, so a second Create_DB on the same name gives false.
            Assert.False(op.Create_DB());
        }

        [Fact]
        public void executeCommand_runs_a_script_of_GO_batches_in_the_database()
        {
            Operations op = new Operations { db = Db.Settings("Scripted") };
            op.Connect();
            op.Create_DB();
            // GO on a line of its own splits the script into batches, in upper or lower case, and
            // both batches run in Scripted. A failing statement gives false instead of an
            // exception.
            Assert.True(op.executeCommand("create table T (ID int)\nGO\ninsert into T values (1)\ngo\n"));
            Assert.Equal(1, new cSQLHelper(op.db).executeScalar("select count(*) from T"));
            Assert.False(op.executeCommand("insert into NoSuchTable values (1)"));
        }

        [Fact]
        public void executeSql_runs_on_the_server()
        {
            Operations op = new Operations { db = Db.Settings("master") };
            op.Connect();
            Assert.True(op.executeSql("create database ViaSql"));
            Assert.Contains("ViaSql", op.ListDB());
            // The second create fails on the server because ViaSql already exists.
            Assert.False(op.executeSql("create database ViaSql"));
        }

        [Fact]
        public void BuildDB_creates_the_database_and_runs_the_script_in_it()
        {
            Operations op = new Operations { db = Db.Settings("Built") };
            op.Connect();
            Assert.True(op.BuildDB("create table T (ID int)\nGO\ninsert into T values (5)"));
            Assert.Equal(5, new cSQLHelper(op.db).executeScalar("select ID from T"));
            // Built already exists at this point, so a second BuildDB is expected to return false.
            Assert.False(op.BuildDB("create table T (ID int)"));
        }
    }
}
