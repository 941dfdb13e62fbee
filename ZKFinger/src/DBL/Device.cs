/*
 * Wraps the zkemkeeper CZKEM COM object to work with one attendance terminal. Its methods connect
 * over TCP, read the terminal clock or set it from the PC, count, download and clear the
 * attendance log, and list stored terminals through the data layer. Every device method uses the
 * single axCZKEM1 instance and machine number 1, so Connect must succeed on an instance before its
 * other calls mean anything, and Disconnect ends that session. The log-count and log-download
 * methods disable the terminal first and re-enable it afterwards. SDK failures come back as false,
 * null, -1 or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using zkemkeeper;
using ZKFinger.Entity;

namespace ZKFinger.DBL
{
    public class Device
    {
      /// <summary>
      /// The session opened by Connect lives in this instance, so another Device object needs its
      /// own Connect.
      /// </summary>
      public CZKEM axCZKEM1 = new CZKEMClass();
        private int iMachineNumber =1;// 序列号
        //------------------------------数据代理开始----------
        /// <summary>
        /// 列表所有考勤机资料
        /// </summary>
        /// <returns></returns>
        public List<Entity.Device> listDevices()
        {
            return new ZKFinger.DAL.Device().lst();
        }
        //------------------------------数据代理结束----------
       
        
        
        //MiachineNumber 指纹机的序号，可用来区分不同的秘指纹机，仅用于脱机操作，出厂时已有内部序列号，产品说明书和机身上都有。您可将之设置为1-255的任何一个数字（但请记住您设置的数字，因为该号码与用户密码一样，是对设备进行脱机操作时的唯一身份验证条件）；如果您还没有设置过，默认为1。在此编写的SDK程序MiachineNumber为1（可将1-255的任意值转换为布尔型准许编程存取）

        //连接考机是否通
        public bool Connect(ZKFinger.Entity.Device dev)
        {
            bool blRet  = false;
            int idwErrorCode = 0;
            // The communication password is set before Connect_Net so the connection attempt uses
            // it.
            this.axCZKEM1.SetCommPassword(dev.Com_PSWD);
            // Int32.Parse throws FormatException for a non-numeric FP_Port: "4370" gives 4370,
            // while "abc" throws.
            bool blIP = this.axCZKEM1.Connect_Net(dev.FP_IP, Int32.Parse(dev.FP_Port));

            if (blIP == true )
            {
                blRet = true;
                // Event registration happens only after a successful connection, and the mask is
                // passed unchanged.
                this.axCZKEM1.RegEvent(iMachineNumber, 65535);
            }
            else
            {
                this.axCZKEM1.GetLastError(ref idwErrorCode);
                blRet  = false;
            }
            return blRet;
        }

        public void Disconnect()
        {
            this.axCZKEM1.Disconnect();
        }

        /// <summary>
        /// Returns the terminal clock as a boxed DateTime, or null when GetDeviceTime fails, so
        /// callers must check for null before unboxing.
        /// </summary>
        public object getDateTime()
        {
            int idwErrorCode = 0;
            int idwYear = 0;
            int idwMonth = 0;
            int idwDay = 0;
            int idwHour = 0;
            int idwMinute = 0;
            int idwSecond = 0;
            object dtReturn;

            if (this.axCZKEM1.GetDeviceTime(iMachineNumber, ref idwYear, ref idwMonth, ref idwDay, ref idwHour, ref idwMinute, ref idwSecond))
            {
                // The DateTime constructor throws ArgumentOutOfRangeException if the terminal
                // reports an impossible date, such as month 13.
                dtReturn = new DateTime(idwYear, idwMonth, idwDay, idwHour, idwMinute, idwSecond);
            }
            else
            {
                this.axCZKEM1.GetLastError(ref idwErrorCode);
                dtReturn = null;
            }
            return dtReturn;
        }//  终端时间设置成系统时间

        /// <summary>
        /// Copies this PC's local time to the terminal and returns true only when SetDeviceTime2
        /// succeeds, after which RefreshData is called.
        /// </summary>
        public Boolean setDateTime()
        {
            int idwErrorCode = 0;

            // The clock is read once, so every part is of the same moment.
            System.DateTime now = System.DateTime.Now;
            int year = now.Year;
            int month = now.Month;
            int day = now.Day;
            int hour = now.Hour;
            int minute = now.Minute;
            int second = now.Second;
            Boolean dtReturn = false;
            if (this.axCZKEM1.SetDeviceTime2(iMachineNumber, year, month, day, hour, minute, second))
            {
                this.axCZKEM1.RefreshData(iMachineNumber);
                dtReturn = true;
            }
            else
            {
                this.axCZKEM1.GetLastError(ref idwErrorCode);
                dtReturn = false;
            }
            
            return dtReturn;
        }

        //-获取考勤记录数
        public int getRowCount()
        {
            int idwErrorCode = 0;
            int idwValue = 0;
            int idRetDoorCount = 0;         //返回记录数

            // The terminal is disabled before the status query and re-enabled afterwards on both
            // the success and failure paths.
            this.axCZKEM1.EnableDevice(iMachineNumber, false);
           //获取考勤记录数
           if (this.axCZKEM1.GetDeviceStatus(iMachineNumber, 6, ref idwValue)){
                idRetDoorCount = idwValue;
          } else {
              this.axCZKEM1.GetLastError(ref idwErrorCode);
               // -1 marks a failed query, which keeps it apart from a valid count of zero.
               idRetDoorCount = -1;
           }
           this.axCZKEM1.EnableDevice(iMachineNumber, true);
              //处理结束开启设备
           return idRetDoorCount;
        }


        /// <summary>
        /// 清空考勤机上所有刷卡记录 ，切记：此操作将清空考勤机上所有刷卡记录
        /// </summary>
        public void Clear_Rows()
        {
            int idwErrorCode = 0;

            // Nothing is returned, so a caller can confirm the wipe only with a later getRowCount.
            if (this.axCZKEM1.ClearGLog(iMachineNumber))
            {
                this.axCZKEM1.RefreshData(iMachineNumber); //the data in the device should be refreshed
            }
            else
            {
                this.axCZKEM1.GetLastError(ref idwErrorCode);
            }
        }

        /// <summary>
        /// Downloads every log record as Attendance entities, and returns an empty list rather than
        /// null when ReadGeneralLogData fails.
        /// </summary>
        public List<Entity.Attendance> Load_Data()
        {
            string dwEnrollNumber1 = "";      //用户编号
            int dwVerifyMode = 0;
            int dwInOutMode = 0;          //状态
            int dwYear = 0;
            int dwMonth = 0;
            int dwDay = 0;
            int dwHour = 0;
            int dwMinute = 0;
            int dwSecond = 0;
            int dwWorkCode = 0;     //工作代码
            int idwErrorCode = 0;

            List<Entity.Attendance> atts = new List<Entity.Attendance>();
            //临时存放记录
            this.axCZKEM1.EnableDevice(iMachineNumber, false);//disable the device
            if (this.axCZKEM1.ReadGeneralLogData(iMachineNumber))           //读取所有刷卡记录到缓存中
            {
                 // Each call returns the next record from the buffer filled by ReadGeneralLogData,
                 // and it returns false once none remain, which ends the loop.
                 while (this.axCZKEM1.SSR_GetGeneralLogData(iMachineNumber, out dwEnrollNumber1, out dwVerifyMode,
                                out dwInOutMode, out dwYear, out dwMonth, out dwDay, out dwHour, out dwMinute,
                                out dwSecond, ref dwWorkCode))
                {
                    // ID, MC_ID and USID keep their default values on records built here.
                    Entity.Attendance att = new Entity.Attendance();

                    att.EMP_NO = dwEnrollNumber1;
                    att.VerifyMode = dwVerifyMode;
                    att.Att_Type = dwInOutMode;
                    // A record with an impossible date makes this constructor throw, and the
                    // exception leaves the method.
                    att.ATT_Time = new DateTime(dwYear, dwMonth, dwDay, dwHour, dwMinute, dwSecond);

                    atts.Add(att);
                }
            }
            else
            {
                //要取得错误代码的话，需要用到GetLastError
                this.axCZKEM1.GetLastError(ref idwErrorCode);
            }
            // Re-enabling runs whether or not the read succeeded.
            this.axCZKEM1.EnableDevice(iMachineNumber, true);
            return atts;
        }    //获取指纹机刷卡记录



    }
}
