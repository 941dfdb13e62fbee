/*
 * Holds one attendance punch; Load_Data fills EMP_NO, VerifyMode, Att_Type and ATT_Time from the
 * terminal log.
 */
using System;

namespace ZKFinger.Entity
{
    public class Attendance
    {
        public int ID { set; get; }
        public string EMP_NO { set; get; }
        public DateTime ATT_Time { set; get; }
        public int Att_Type { set; get; }
        public string MC_ID { set; get; }
        public int USID { set; get; }
        public int VerifyMode { set; get; }
    }
}
