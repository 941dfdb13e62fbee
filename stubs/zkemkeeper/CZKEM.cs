// Terminal stand-in (not the ZK SDK or a terminal): CZKEM and CZKEMClass with the members that
// ZKFinger calls. Only the terminals that the setting ZKEM_TERMINALS names answer: entries
// separated by spaces or commas, each IP:port or IP:port:commkey (the key is 0 when left out).
// Connect_Net refuses another address and port, and a comm password other than the terminal's.
// Terminals live in memory, one per IP address and port, shared by every CZKEMClass of the
// process: users, finger templates, the punch log and a clock. Punch stands for a finger on a
// terminal.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace zkemkeeper
{
    public delegate void AttTransactionExHandler(string EnrollNumber, int IsInValid, int AttState, int VerifyMethod, int Year, int Month, int Day, int Hour, int Minute, int Second, int WorkCode);
    public delegate void DisConnectedHandler();

    public interface CZKEM
    {
        event AttTransactionExHandler OnAttTransactionEx;
        event DisConnectedHandler OnDisConnected;
        bool SetCommPassword(int CommKey);
        bool Connect_Net(string IPAdd, int Port);
        void Disconnect();
        bool RegEvent(int dwMachineNumber, int EventMask);
        void GetLastError(ref int dwErrorCode);
        bool GetDeviceTime(int dwMachineNumber, ref int dwYear, ref int dwMonth, ref int dwDay, ref int dwHour, ref int dwMinute, ref int dwSecond);
        bool SetDeviceTime2(int dwMachineNumber, int dwYear, int dwMonth, int dwDay, int dwHour, int dwMinute, int dwSecond);
        bool RefreshData(int dwMachineNumber);
        bool EnableDevice(int dwMachineNumber, bool bFlag);
        bool GetDeviceStatus(int dwMachineNumber, int dwStatus, ref int dwValue);
        bool ClearGLog(int dwMachineNumber);
        bool ReadGeneralLogData(int dwMachineNumber);
        bool SSR_GetGeneralLogData(int dwMachineNumber, out string dwEnrollNumber, out int dwVerifyMode, out int dwInOutMode, out int dwYear, out int dwMonth, out int dwDay, out int dwHour, out int dwMinute, out int dwSecond, ref int dwWorkCode);
    }

    public class CZKEMClass : CZKEM
    {
        /// <summary>Error codes given by GetLastError.</summary>
        public const int ERR_NONE = 0, ERR_NO_DATA = 0, ERR_NOT_CONNECTED = -1, ERR_REFUSED = -7, ERR_COMM_KEY = -8;

        class User { public string Name, Password, Card; public int Privilege; public bool Enabled; }
        class Record { public string EnrollNumber; public int VerifyMode, InOutMode; public DateTime Time; }
        class Terminal
        {
            public TimeSpan ClockOffset;
            public Dictionary<string, User> Users = new Dictionary<string, User>();
            public Dictionary<string, string> Fingers = new Dictionary<string, string>();
            public List<Record> Log = new List<Record>();
            public List<CZKEMClass> Listeners = new List<CZKEMClass>();
            public DateTime Now { get { return DateTime.Now + ClockOffset; } }
        }

        static readonly Dictionary<string, Terminal> Terminals = new Dictionary<string, Terminal>();
        Terminal term;
        int lastError, commKey;
        string cardNumber = "";
        Queue<Record> logBuffer = new Queue<Record>();
        Queue<KeyValuePair<string, User>> userBuffer = new Queue<KeyValuePair<string, User>>();

        public event AttTransactionExHandler OnAttTransactionEx;
        public event DisConnectedHandler OnDisConnected;

        static string Key(IPAddress ip, int port) { return ip + ":" + port; }

        /// <summary>The terminal at ip and port, made on first use.</summary>
        static Terminal At(IPAddress ip, int port)
        {
            Terminal t;
            lock (Terminals)
                if (!Terminals.TryGetValue(Key(ip, port), out t)) Terminals[Key(ip, port)] = t = new Terminal();
            return t;
        }

        static string FingerKey(string user, int index) { return user + "#" + index; }

        // Every call but Connect_Net and SetCommPassword needs a connection.
        bool Ok(bool result = true, int error = ERR_NO_DATA)
        {
            lastError = term == null ? ERR_NOT_CONNECTED : result ? ERR_NONE : error;
            return term != null && result;
        }

        public bool SetCommPassword(int CommKey) { commKey = CommKey; return true; }

        /// <summary>The comm key of each terminal that ZKEM_TERMINALS names, by IP:port.</summary>
        static Dictionary<string, int> Named()
        {
            Dictionary<string, int> named = new Dictionary<string, int>();
            foreach (string entry in (Environment.GetEnvironmentVariable("ZKEM_TERMINALS") ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split(':');
                IPAddress ip;
                int port, key = 0;
                if (parts.Length >= 2 && IPAddress.TryParse(parts[0], out ip) && int.TryParse(parts[1], out port) && (parts.Length == 2 || int.TryParse(parts[2], out key)))
                    named[Key(ip, port)] = key;
            }
            return named;
        }

        public bool Connect_Net(string IPAdd, int Port)
        {
            IPAddress ip;
            int key;
            if (!IPAddress.TryParse(IPAdd ?? "", out ip) || !Named().TryGetValue(Key(ip, Port), out key))
                lastError = ERR_REFUSED;
            else if (key != commKey)
                lastError = ERR_COMM_KEY;
            else
            {
                term = At(ip, Port);
                return Ok();
            }
            return false;
        }

        public void Disconnect()
        {
            if (term == null) return;
            lock (term) term.Listeners.Remove(this);
            term = null;
            OnDisConnected?.Invoke();
        }

        public bool RegEvent(int dwMachineNumber, int EventMask)
        {
            if (term != null) lock (term) if (!term.Listeners.Contains(this)) term.Listeners.Add(this);
            return Ok();
        }

        public void GetLastError(ref int dwErrorCode) { dwErrorCode = lastError; }

        public bool GetDeviceTime(int dwMachineNumber, ref int dwYear, ref int dwMonth, ref int dwDay, ref int dwHour, ref int dwMinute, ref int dwSecond)
        {
            if (!Ok()) return false;
            DateTime t = term.Now;
            dwYear = t.Year; dwMonth = t.Month; dwDay = t.Day; dwHour = t.Hour; dwMinute = t.Minute; dwSecond = t.Second;
            return true;
        }

        public bool SetDeviceTime2(int dwMachineNumber, int dwYear, int dwMonth, int dwDay, int dwHour, int dwMinute, int dwSecond)
        {
            if (!Ok()) return false;
            term.ClockOffset = new DateTime(dwYear, dwMonth, dwDay, dwHour, dwMinute, dwSecond) - DateTime.Now;
            return true;
        }

        public bool RefreshData(int dwMachineNumber) { return Ok(); }
        /// <summary>
        /// EnableDevice ignores bFlag in this stub. On a real terminal, EnableDevice(false) stops
        /// the terminal taking fingers until it is enabled again. Here Punch still logs and raises
        /// events while the device is disabled.
        /// </summary>
        public bool EnableDevice(int dwMachineNumber, bool bFlag) { return Ok(); }

        /// <summary>Status 2 counts users, 3 fingers, 6 punches.</summary>
        public bool GetDeviceStatus(int dwMachineNumber, int dwStatus, ref int dwValue)
        {
            if (!Ok()) return false;
            // Any status code other than 2, 3 and 6 gives 0 in this stub. The real SDK reports
            // other counts for several further codes.
            lock (term) dwValue = dwStatus == 2 ? term.Users.Count : dwStatus == 3 ? term.Fingers.Count : dwStatus == 6 ? term.Log.Count : 0;
            return true;
        }

        public bool ClearGLog(int dwMachineNumber)
        {
            if (!Ok()) return false;
            lock (term) term.Log.Clear();
            return true;
        }

        public bool ReadGeneralLogData(int dwMachineNumber)
        {
            if (!Ok()) return false;
            lock (term) logBuffer = new Queue<Record>(term.Log);
            return Ok(logBuffer.Count > 0);
        }

        public bool SSR_GetGeneralLogData(int dwMachineNumber, out string dwEnrollNumber, out int dwVerifyMode, out int dwInOutMode, out int dwYear, out int dwMonth, out int dwDay, out int dwHour, out int dwMinute, out int dwSecond, ref int dwWorkCode)
        {
            Record p = Ok(logBuffer.Count > 0) ? logBuffer.Dequeue() : new Record { EnrollNumber = "", Time = new DateTime(1, 1, 1) };
            dwEnrollNumber = p.EnrollNumber; dwVerifyMode = p.VerifyMode; dwInOutMode = p.InOutMode;
            dwYear = p.Time.Year; dwMonth = p.Time.Month; dwDay = p.Time.Day; dwHour = p.Time.Hour; dwMinute = p.Time.Minute; dwSecond = p.Time.Second;
            return p.EnrollNumber != "";
        }

        public bool ReadAllUserID(int dwMachineNumber)
        {
            if (!Ok()) return false;
            lock (term) userBuffer = new Queue<KeyValuePair<string, User>>(term.Users);
            return true;
        }

        public bool ReadAllTemplate(int dwMachineNumber) { return Ok(); }

        public bool SSR_GetAllUserInfo(int dwMachineNumber, out string dwEnrollNumber, out string Name, out string Password, out int Privilege, out bool Enabled)
        {
            KeyValuePair<string, User> u = Ok(userBuffer.Count > 0) ? userBuffer.Dequeue() : new KeyValuePair<string, User>(null, new User());
            dwEnrollNumber = u.Key; Name = u.Value.Name; Password = u.Value.Password; Privilege = u.Value.Privilege; Enabled = u.Value.Enabled;
            return u.Key != null;
        }

        public bool SSR_GetUserInfo(int dwMachineNumber, string dwEnrollNumber, out string Name, out string Password, out int Privilege, out bool Enabled)
        {
            User u = null;
            if (term != null) lock (term) term.Users.TryGetValue(dwEnrollNumber, out u);
            Ok(u != null);
            u = u ?? new User();
            Name = u.Name; Password = u.Password; Privilege = u.Privilege; Enabled = u.Enabled;
            return lastError == ERR_NONE;
        }

        /// <summary>The card number given to the next SSR_SetUserInfo.</summary>
        public bool SetStrCardNumber(string ACardNumber) { cardNumber = ACardNumber ?? ""; return true; }

        public bool SSR_SetUserInfo(int dwMachineNumber, string dwEnrollNumber, string Name, string Password, int Privilege, bool Enabled)
        {
            if (!Ok(!string.IsNullOrEmpty(dwEnrollNumber))) return false;
            lock (term) term.Users[dwEnrollNumber] = new User { Name = Name, Password = Password, Privilege = Privilege, Enabled = Enabled, Card = cardNumber };
            cardNumber = "";
            return true;
        }

        public bool SetUserTmpExStr(int dwMachineNumber, string dwEnrollNumber, int dwFingerIndex, int Flag, string TmpData)
        {
            bool known;
            if (term != null) lock (term) known = term.Users.ContainsKey(dwEnrollNumber);
            else known = false;
            if (!Ok(known && dwFingerIndex >= 0 && dwFingerIndex < 10 && !string.IsNullOrEmpty(TmpData))) return false;
            lock (term) term.Fingers[FingerKey(dwEnrollNumber, dwFingerIndex)] = Flag + "|" + TmpData;
            return true;
        }

        public bool GetUserTmpExStr(int dwMachineNumber, string dwEnrollNumber, int dwFingerIndex, out int Flag, out string TmpData, out int TmpLength)
        {
            string v = null;
            if (term != null) lock (term) term.Fingers.TryGetValue(FingerKey(dwEnrollNumber, dwFingerIndex), out v);
            Ok(v != null);
            string[] parts = (v ?? "0|").Split(new[] { '|' }, 2);
            Flag = int.Parse(parts[0]); TmpData = parts[1]; TmpLength = TmpData.Length;
            return v != null;
        }

        public bool SSR_DelUserTmpExt(int dwMachineNumber, string dwEnrollNumber, int dwFingerIndex)
        {
            bool removed = false;
            if (term != null) lock (term) removed = term.Fingers.Remove(FingerKey(dwEnrollNumber, dwFingerIndex));
            return Ok(removed);
        }

        /// <summary>Backup number 0 to 9 deletes that finger, 11 all fingers, 12 the user and all fingers.</summary>
        public bool SSR_DeleteEnrollDataExt(int dwMachineNumber, string dwEnrollNumber, int dwBackupNumber)
        {
            bool found = false;
            if (term != null) lock (term)
            {
                found = term.Users.ContainsKey(dwEnrollNumber);
                foreach (string key in term.Fingers.Keys.ToList())
                    if (dwBackupNumber >= 11 ? key.StartsWith(dwEnrollNumber + "#") : key == FingerKey(dwEnrollNumber, dwBackupNumber))
                        term.Fingers.Remove(key);
                if (dwBackupNumber == 12) term.Users.Remove(dwEnrollNumber);
            }
            return Ok(found);
        }

        /// <summary>
        /// A finger on the terminal at IPAdd and Port: the punch is logged at the terminal's time
        /// and raised as OnAttTransactionEx on the connections that registered for events.
        /// </summary>
        public static void Punch(string IPAdd, int Port, string EnrollNumber, int VerifyMode, int InOutMode)
        {
            Terminal t = At(IPAddress.Parse(IPAdd), Port);
            Record p = new Record { EnrollNumber = EnrollNumber, VerifyMode = VerifyMode, InOutMode = InOutMode, Time = t.Now };
            List<CZKEMClass> listeners;
            lock (t) { t.Log.Add(p); listeners = t.Listeners.ToList(); }
            foreach (CZKEMClass zk in listeners)
                zk.OnAttTransactionEx?.Invoke(EnrollNumber, 0, InOutMode, VerifyMode, p.Time.Year, p.Time.Month, p.Time.Day, p.Time.Hour, p.Time.Minute, p.Time.Second, 0);
        }
    }
}
