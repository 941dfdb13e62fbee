/*
 * Tests ZKFinger against the in-memory terminals and a database that every test rebuilds.
 * Terminals are kept per process by IP and port, so each test uses ports of its own to avoid
 * seeing another test's users or punches. The tests cover saving terminals and fingers through the
 * DAL classes, whole sessions through Device and ZKHelper, punches saved as they arrive, and users
 * pushed to terminals picked in frmSelectDevice.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DALHelper;
using zkemkeeper;
using ZKFinger.DBL;
using ZKFinger.Entity;
using Device = ZKFinger.Entity.Device;
using Attendance = ZKFinger.Entity.Attendance;
using ZKFinger.GUI;
using Xunit;

namespace Tests
{
    public class ZKFingerTests
    {
        cSQLHelper helper;

        public ZKFingerTests()
        {
            // Port 4373 is named with comm key 1234, and 4374 to 4378 with key 0, matching Dev's
            // Com_PSWD. Ports 0, 4371, 4372 and 4379 are not named, so connecting to them is
            // refused.
            Environment.SetEnvironmentVariable("ZKEM_TERMINALS", "127.0.0.1:4373:1234 127.0.0.1:4374 127.0.0.1:4375 127.0.0.1:4376 127.0.0.1:4377 127.0.0.1:4378");
            Singletone.db = Db.Build("ZKFinger", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", "ZKFinger.sql")));
            helper = new cSQLHelper(Singletone.db);
            // Clears the four tables, so row counts and single-row asserts count only what this
            // test adds.
            helper.executeCommand("delete from FingerPrintMC; delete from Fingers; delete from CustomerT; delete from Attendance");
        }

        static Device Dev(int id, int port, string note)
        {
            return new Device { ID = id, FP_IP = "127.0.0.1", FP_Port = port.ToString(), FP_No = id, Com_PSWD = 0, FP_Note = note };
        }

        static Users User(string id)
        {
            return new Users { UserID = id, Name = "Sara", Password = "", Privilege = 0, Enable = true, Card_NO = "55" };
        }

        List<string> Rows(string sql)
        {
            // Turns each row into its columns joined by "|", for example "22|5" for EMP_NO 22 and
            // MC_ID 5.
            return helper.executeQuery(sql).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToList();
        }

        [Fact]
        public void terminals_are_saved_replaced_listed_with_their_ping_and_deleted()
        {
            ZKFinger.DAL.Device dal = new ZKFinger.DAL.Device();
            Assert.Equal(1, dal.FSave(Dev(1, 4371, "gate")));
            Assert.Equal(1, dal.FSave(Dev(2, 4372, "door")));
            // FSave gives 1 for a new ID and 2 when it replaces the row of an ID already saved,
            // here ID 1's note.
            Assert.Equal(2, dal.FSave(Dev(1, 4371, "main gate")));
            ZKFinger.DBL.Tools.LoadDevices();
            Assert.Equal(new[] { "main gate", "door" }, Singletone.DevLst.OrderBy(d => d.ID).Select(d => d.FP_Note));
            // Status is expected true for both terminals, although neither port is named in
            // ZKEM_TERMINALS.
            Assert.All(Singletone.DevLst, d => Assert.True(d.Status));
            Assert.Equal(2, new ZKFinger.DBL.Device().listDevices().Count);
            Assert.Equal(1, dal.FDelete(Dev(2, 4372, "")));
            Assert.Equal(1, Assert.Single(dal.lst()).ID);
        }

        [Fact]
        public void a_terminal_session_through_Device()
        {
            ZKFinger.DBL.Device term = new ZKFinger.DBL.Device();
            Assert.False(term.Connect(Dev(3, 0, "no port")));
            Assert.False(term.Connect(Dev(3, 4379, "not named")));
            Device keyed = Dev(3, 4373, "t");
            // Port 4373 needs key 1234 while Com_PSWD is 0, so the connection is refused.
            // getDateTime then gives null.
            Assert.False(term.Connect(keyed));
            Assert.Null(term.getDateTime());
            keyed.Com_PSWD = 1234;
            Assert.True(term.Connect(keyed));
            // Moves the terminal clock to 2000; setDateTime must bring it back to within five
            // seconds of the PC's clock.
            term.axCZKEM1.SetDeviceTime2(1, 2000, 1, 1, 0, 0, 0);
            Assert.Equal(2000, ((DateTime)term.getDateTime()).Year);
            Assert.True(term.setDateTime());
            Assert.InRange((DateTime)term.getDateTime(), DateTime.Now.AddSeconds(-5), DateTime.Now.AddSeconds(5));
            CZKEMClass.Punch("127.0.0.1", 4373, "11", 1, 0);
            CZKEMClass.Punch("127.0.0.1", 4373, "12", 15, 1);
            // getRowCount reads the terminal's punch count, here the two punches just made.
            Assert.Equal(2, term.getRowCount());
            List<Attendance> atts = term.Load_Data();
            Assert.Equal(new[] { "11", "12" }, atts.Select(a => a.EMP_NO));
            // The punch's InOutMode comes back as Att_Type, and VerifyMode as VerifyMode.
            Assert.Equal(1, atts[1].Att_Type);
            Assert.Equal(15, atts[1].VerifyMode);
            term.Clear_Rows();
            Assert.Equal(0, term.getRowCount());
            Assert.Empty(term.Load_Data());
            term.Disconnect();
            // Without a connection, getRowCount is expected to give -1.
            Assert.Equal(-1, term.getRowCount());
        }

        [Fact]
        public void users_and_fingers_on_a_terminal_through_ZKHelper()
        {
            ZKHelper zk = new ZKHelper { IP_Address = "127.0.0.1", PORT = 4374 };
            Assert.Null(zk.ListAllUsers());
            Assert.False(zk.CreateUser(User("7")));
            zk.Connect();
            Assert.True(zk.ConnectionStatus);
            Assert.True(zk.CreateUser(User("7")));
            Assert.True(zk.CreateUserFP(new UserFP { UserID = "7", FP_INX = 6, Flag = 1, TmpData = "AAEC" }));
            // User 8 was never created, and a finger for an unknown user is refused.
            Assert.False(zk.CreateUserFP(new UserFP { UserID = "8", FP_INX = 6, Flag = 1, TmpData = "AAEC" }));
            Assert.Equal("Sara", zk.getUserEnto("7").Name);
            Assert.Equal("7", Assert.Single(zk.ListAllUsers()).UserID);
            UserFP fp = Assert.Single(zk.getUserFP("7"));
            Assert.Equal(new object[] { 6, 1, "AAEC" }, new object[] { fp.FP_INX, fp.Flag, fp.TmpData });
            Assert.True(zk.DeleteFP("7", 6));
            // The finger is already gone, so the second delete finds nothing and gives false.
            Assert.False(zk.DeleteFP("7", 6));
            Assert.Empty(zk.getUserFP("7"));
            Assert.True(zk.DeleteUserAllData("7"));
            Assert.Empty(zk.ListAllUsers());
            Assert.True(zk.setDateTime());
            Assert.NotNull(zk.getDateTime());
            zk.Disconnect();
            Assert.False(zk.ConnectionStatus);
        }

        [Fact]
        public void punches_are_saved_as_they_happen()
        {
            ZKHelper zk = new ZKHelper { IP_Address = "127.0.0.1", PORT = 4375, MC_ID = "5" };
            zk.Connect();
            // Punch 21 comes before AllowAuto and must not be saved. Punch 22 comes after and is
            // saved with MC_ID 5.
            CZKEMClass.Punch("127.0.0.1", 4375, "21", 1, 0);
            zk.AllowAuto = true;
            CZKEMClass.Punch("127.0.0.1", 4375, "22", 1, 0);
            zk.Disconnect();
            // AllowAuto must hold across a reconnect. The expected rows hold a single "25|5", so
            // reconnecting must not save a punch twice.
            zk.Connect();
            CZKEMClass.Punch("127.0.0.1", 4375, "25", 1, 0);
            zk.Disconnect();
            new ZKFinger.DAL.Device().FSave(Dev(6, 4376, "listened"));
            ZKFinger.DBL.Tools.LoadDevices();
            // The constructor emptied FingerPrintMC, so LoadDevices finds only device 6 on port
            // 4376 and zkListners opens one connection.
            zkListners listeners = new zkListners();
            listeners.Connect();
            Assert.Equal(1, listeners.Count);
            CZKEMClass.Punch("127.0.0.1", 4376, "23", 1, 0);
            Assert.Equal(1, listeners.AttCount);
            Assert.StartsWith("Emp : 23", listeners.LastAtt);
            listeners.Disconnect();
            // Punch 24 comes while disconnected and is never saved. After reconnecting, Count
            // stays 1 and punch 26 is saved once, with MC_ID 0 like 23.
            CZKEMClass.Punch("127.0.0.1", 4376, "24", 1, 0);
            listeners.Connect();
            Assert.Equal(1, listeners.Count);
            CZKEMClass.Punch("127.0.0.1", 4376, "26", 1, 0);
            listeners.Disconnect();
            Assert.Equal(new[] { "22|5", "23|0", "25|5", "26|0" }, Rows("select EMP_NO, MC_ID from Attendance order by EMP_NO"));
        }

        [Fact]
        public void CreateUser_pushes_the_user_and_fingers_to_the_picked_terminals()
        {
            ZKFinger.DAL.Device dal = new ZKFinger.DAL.Device();
            dal.FSave(Dev(7, 4377, "picked"));
            dal.FSave(Dev(8, 4378, "left"));
            ZKFinger.DBL.Tools.LoadDevices();
            // The answer ticks only device 7 in lstDevices and clicks btnOK. The user must then
            // reach port 4377 and not 4378.
            Db.Answer<frmSelectDevice>(frm =>
            {
                foreach (ListViewItem item in Db.Find<ListView>(frm, "lstDevices").Items)
                    item.Checked = ((Device)item.Tag).ID == 7;
                Db.Find<Button>(frm, "btnOK").PerformClick();
            });
            UserFP fp = new UserFP { UserID = "9", FP_INX = 2, Flag = 1, TmpData = "AQID" };
            Users noCard = User("9");
            // A null card number must not stop the user being created.
            noCard.Card_NO = null;
            Assert.True(new UsersManagment().CreateUser(noCard, new List<UserFP> { fp }));
            ZKHelper picked = new ZKHelper { IP_Address = "127.0.0.1", PORT = 4377 };
            picked.Connect();
            Assert.Equal("AQID", Assert.Single(picked.getUserFP("9")).TmpData);
            ZKHelper left = new ZKHelper { IP_Address = "127.0.0.1", PORT = 4378 };
            left.Connect();
            Assert.Empty(left.ListAllUsers());
            Db.Answer<frmSelectDevice>(frm => Db.Find<Button>(frm, "btnCancel").PerformClick());
            // Cancelling the device choice makes CreateUser return false.
            Assert.False(new UsersManagment().CreateUser(User("10"), new List<UserFP>()));
        }

        [Fact]
        public void Attendance_Save_adds_a_row()
        {
            new ZKFinger.DBL.Attendance().Save(new Attendance { EMP_NO = "31", ATT_Time = new DateTime(2026, 3, 4, 8, 30, 0), Att_Type = 1, MC_ID = "2", VerifyMode = 1 });
            DataRow row = helper.executeQuery("select * from Attendance").Rows.Cast<DataRow>().Single();
            Assert.Equal(new DateTime(2026, 3, 4, 8, 30, 0), row["ATT_Time"]);
            Assert.Equal("31", row["EMP_NO"]);
        }

        [Fact]
        public void fingers_are_saved_replaced_and_read()
        {
            ZKFinger.DAL.Fingers dal = new ZKFinger.DAL.Fingers();
            Assert.Equal(1, dal.FSave(new UserFP { UserID = "4", FP_INX = 1, Flag = 1, TmpData = "old", TmpLength = 3 }));
            // A second FSave for the same UserID and FP_INX replaces the template, so user 4 ends
            // with "new" and "two".
            dal.FSave(new UserFP { UserID = "4", FP_INX = 1, Flag = 1, TmpData = "new", TmpLength = 3 });
            dal.FSave(new UserFP { UserID = "4", FP_INX = 2, Flag = 0, TmpData = "two", TmpLength = 3 });
            // The quote in "5'x" checks that such an ID is stored and read back unchanged.
            dal.FSave(new UserFP { UserID = "5'x", FP_INX = 1, Flag = 1, TmpData = "five", TmpLength = 4 });
            Assert.Equal(new[] { "new", "two" }, dal.getFinger("4").OrderBy(f => f.FP_INX).Select(f => f.TmpData));
            Assert.Equal("five", Assert.Single(dal.getFinger("5'x")).TmpData);
            Assert.Equal(3, dal.ListFinger().Count);
            helper.executeCommand("insert into CustomerT values (1, 'tmpl'), (2, ''), (3, null)");
            // Of the three CustomerT rows, only the one with a non-empty template is returned. Its
            // number becomes UserID, with FP_INX 6.
            UserFP member = Assert.Single(dal.ListMembersFinger());
            Assert.Equal(new object[] { "1", 6, "tmpl" }, new object[] { member.UserID, member.FP_INX, member.TmpData });
        }
    }
}
