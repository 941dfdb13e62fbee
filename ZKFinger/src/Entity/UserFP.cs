/*
 * Holds one fingerprint entry per user; Browsable(false) hides UserID, Flag and TmpLength from
 * property grids.
 */
using System.ComponentModel;

namespace ZKFinger.Entity
{
    public class UserFP
    {
        [Browsable(false)]
        public string UserID { set; get; }
        public int FP_INX { set; get; }
        [Browsable(false)]
        public int Flag { set; get; }
        public string TmpData { set; get; }
        [Browsable(false)]
        public int TmpLength { set; get; }
    }
}
