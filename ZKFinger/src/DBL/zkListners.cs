/*
 * Listens for punches from the terminals in Singletone.DevLst at once and saves each one as it
 * arrives. Connect must run after the device list is loaded; LastAtt and AttCount give the latest
 * punch and a running total for display.
 */
using System;
using System.Collections.Generic;
using zkemkeeper;
using ZKFinger.DAL;

namespace ZKFinger.DBL
{
    /// <summary>
    /// Disconnect closes every connection in zkList and empties it.
    /// </summary>
    public class zkListners
    {
        List<CZKEMClass> zkList = new List<CZKEMClass>();
        ZKFinger.DAL.Attendance dal = new ZKFinger.DAL.Attendance();
        public int Count { get; set; }
        public string LastAtt = "";
        public int AttCount = 0;

        /// <summary>
        /// Connects to every terminal of Singletone.DevLst as Device.Connect does and hands its
        /// punches to the handler; Count is the number connected.
        /// </summary>
        public void Connect()
        {
            foreach (Entity.Device dev in Singletone.DevLst)
            {
                CZKEMClass zk = new CZKEMClass();
                zk.SetCommPassword(dev.Com_PSWD);
                // Terminals that fail Connect_Net are skipped without retry or message.
                if (zk.Connect_Net(dev.FP_IP, Int32.Parse(dev.FP_Port)))
                {
                    zk.RegEvent(1, 65535);
                    zk.OnAttTransactionEx += AxCZKEM1_OnAttTransactionEx;
                    zkList.Add(zk);
                }
            }
            // Count is not reset by Disconnect.
            Count = zkList.Count;
        }

        public void Disconnect()
        {
            foreach (CZKEMClass ele in zkList)
                ele.Disconnect();
            zkList.Clear();
        }

        private void AxCZKEM1_OnAttTransactionEx(string EnrollNumber, int IsInValid, int AttState, int VerifyMethod, int Year, int Month, int Day, int Hour, int Minute, int Second, int WorkCode)
        {
            DateTime AttTime = new DateTime(Year, Month, Day, Hour, Minute, Second);
            // MC_ID is always "0", so saved punches do not say which terminal they came from.
            dal.Save(new Entity.Attendance { ATT_Time = AttTime, EMP_NO = EnrollNumber, VerifyMode = VerifyMethod, Att_Type = AttState, MC_ID = "0" });
            // For example, employee 15 punching produces "Emp : 15 - " followed by the punch time.
            LastAtt = String.Format("Emp : {0} - {1}", EnrollNumber, AttTime);
            AttCount++;
        }
    }
}
