using System;
using System.Collections.Generic;
using zkemkeeper;
using ZKFinger.DAL;

namespace ZKFinger.DBL
{
    /// <summary>
    /// Disconnect closes every connection in zkList.
    /// </summary>
    public class zkListners
    {
        List<CZKEMClass> zkList = new List<CZKEMClass>();
        Attendance dal = new ZKFinger.DAL.Attendance();
        public int Count { get; set; }
        public string LastAtt = "";
        public int AttCount = 0;

        public void Disconnect()
        {
            foreach (CZKEMClass ele in zkList)
                ele.Disconnect();
        }

        /// <summary>
        /// Punches arrive here with MC_ID "0", so the terminal is not recorded. LastAtt and
        /// AttCount track the latest punch for display.
        /// </summary>
        private void AxCZKEM1_OnAttTransactionEx(string EnrollNumber, int IsInValid, int AttState, int VerifyMethod, int Year, int Month, int Day, int Hour, int Minute, int Second, int WorkCode)
        {
            DateTime AttTime = new DateTime(Year, Month, Day, Hour, Minute, Second);
            dal.Save(new Entity.Attendance { ATT_Time = AttTime, EMP_NO = EnrollNumber, VerifyMode = VerifyMethod, Att_Type = AttState, MC_ID = "0" });
            LastAtt = String.Format("Emp : {0} - {1}", EnrollNumber, AttTime);
            AttCount++;
        }
    }
}
