using System;
using ZKFinger.DAL;

namespace ZKFinger.DBL
{
    public class Tools
    {
        /// <summary>
        /// Replaces the shared list with every row of FingerPrintMC, each with its ping status.
        /// </summary>
        public static void LoadDevices()
        {
           
            Singletone.DevLst = new DAL.Device().lst();
            Check_Connectivity();
        }

        /// <summary>
        /// Sets each device's Status from a ping of its trimmed IP.
        /// </summary>
        private static void Check_Connectivity()
        {
            foreach (var item in Singletone.DevLst)
            {
                item.Status = new Nets().PingDevice(item.FP_IP.Trim());
            }
        }
    }
}
