/*
 * Holds connection settings for one attendance terminal; Connect uses FP_IP, FP_Port and Com_PSWD.
 */
namespace ZKFinger.Entity
{
    public class Device
    {
        public int ID { set; get; }
        public string FP_IP { set; get; }
        /// <summary>
        /// Kept as text and parsed to an integer in Connect.
        /// </summary>
        public string FP_Port { set; get; }
        public int FP_No { set; get; }
        public int Com_PSWD { set; get; }
        public string FP_Note { get; set; }
        public string FP_Model { set; get; }
        public bool Status { set; get; }
    }
}
