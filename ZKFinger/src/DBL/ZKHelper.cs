/*
 * Wraps one network terminal through the zkemkeeper COM object zkObj. The user and fingerprint
 * methods first check ConnectionStatus and return null or false when it is not set, so callers
 * check it after Connect, as UsersManagment does. Reads go through the SDK's buffered calls,
 * writes and deletes map onto single SDK calls with dwMachineNumber, and the clock methods read or
 * set the terminal's time. Punches are saved through DAL.Attendance with this terminal's MC_ID
 * when AllowAuto is set.
 */
using System;
using System.Collections.Generic;
using ZKFinger.Entity;
using ZKFinger.DAL;
using zkemkeeper;
using ZKFinger.GUI;

namespace ZKFinger.DBL
{
    public partial class ZKHelper
    {
        public string IP_Address { get; set; }
        public int PORT { get; set; }
        public int PASSWORD { get; set; }
        public string MC_ID { get; set; }
        /// <summary>
        /// Terminal identifier copied into each saved punch.
        /// </summary>
        public bool AllowAuto { get; set; }

        zkemkeeper.CZKEMClass zkObj = new CZKEMClass();

        ZKFinger.DAL.Attendance dal = new ZKFinger.DAL.Attendance();

        /// <summary>
        /// Passed to SDK calls as the machine number.
        /// </summary>
        int dwMachineNumber = 1;

        /// <summary>
        /// A public field, not a property; Disconnect sets it false.
        /// </summary>
        public bool ConnectionStatus = false;
        #region Events
        #region SDKEvents
        void ZkObj_OnDisConnected()
        {
        }

        
        private void AxCZKEM1_OnAttTransactionEx(string EnrollNumber, int IsInValid, int AttState, int VerifyMethod, int Year, int Month, int Day, int Hour, int Minute, int Second, int WorkCode)
        {
            // With AllowAuto off the punch is dropped and nothing is saved.
            if (AllowAuto)
            {
                // The DateTime constructor throws if the terminal sends an invalid date.
                DateTime AttTime = new DateTime(Year, Month, Day, Hour, Minute, Second);
                dal.Save(new Entity.Attendance { ATT_Time = AttTime, EMP_NO = EnrollNumber, VerifyMode = VerifyMethod, Att_Type = AttState, MC_ID = MC_ID });
            }
        }

        #endregion
        #endregion
        #region Functions
        public void Disconnect()
        {
            if (ConnectionStatus)
            {
                // The SDK call is skipped when not connected, so a second Disconnect does nothing.
                zkObj.Disconnect();
                ConnectionStatus = false;
            }
        }

        public List<Users> ListAllUsers()
        {
            // Returns null when not connected and an empty list when ReadAllUserID fails, so
            // callers can tell the two apart.
            List<Users> lst = null;
            if (ConnectionStatus)
            {
                lst = new List<Users>();
                // ReadAllUserID loads the user list into the SDK's buffer, and each
                // SSR_GetAllUserInfo call then returns the next entry until it returns false.
                if (zkObj.ReadAllUserID(dwMachineNumber))
                {
                    zkObj.ReadAllTemplate(dwMachineNumber);
                    string EName, EPassword;
                    int EPrivilege;
                    bool Eenabled;
                    string EUserID;
                    while (zkObj.SSR_GetAllUserInfo(dwMachineNumber, out EUserID, out EName, out EPassword, out EPrivilege, out Eenabled))
                    {
                        lst.Add(new Users
                        {
                            UserID = EUserID,
                            Name = EName,
                            Password = EPassword,
                            Privilege = EPrivilege,
                            Enable = Eenabled
                        });
                    }
                }
            }
            return lst;
        }

        public List<UserFP> getUserFP(string UserID)
        {
            List<UserFP> lst = null;
            if (ConnectionStatus)
            {
                lst = new List<UserFP>();
                string tmpdata;
                int pcLen;
                int Flag;
                // Finger indexes 0 to 9 are each tried and those without a template are skipped,
                // so a user with two enrolled fingers yields a list of two.
                for (int i = 0; i < 10; i++)
                {
                    if (zkObj.GetUserTmpExStr(dwMachineNumber, UserID, i, out Flag, out tmpdata, out pcLen))
                    {
                        lst.Add(new UserFP
                        {
                            UserID=UserID,
                            FP_INX = i,
                            TmpData = tmpdata,
                            TmpLength = pcLen,
                            Flag = Flag
                        });
                    }
                }
            }
            return lst;
        }

        /// <summary>
        /// The card number is set before SSR_SetUserInfo so it is stored with this user.
        /// </summary>
        public bool CreateUser(Users usr)
        {
            bool Results = false;
            if (ConnectionStatus)
            {
                // A blank or null card number skips SetStrCardNumber.
                if (usr.Card_NO != null && usr.Card_NO.Trim() != "")
                    zkObj.SetStrCardNumber(usr.Card_NO);

                // UserID, Name and Password are trimmed, so any of them being null throws
                // NullReferenceException.
                if (zkObj.SSR_SetUserInfo(dwMachineNumber, usr.UserID.Trim(), usr.Name.Trim(), usr.Password.Trim(), usr.Privilege, usr.Enable))
                    Results = true;
                 
            }
            return Results;
        }


        public bool CreateUserFP(UserFP pf)
        {
            bool Result = false;

            if (ConnectionStatus)
            {
                // On failure the SDK error code is fetched into error but not passed on; the
                // method only returns false.
                if (zkObj.SetUserTmpExStr(dwMachineNumber, pf.UserID.Trim(), pf.FP_INX, pf.Flag, pf.TmpData))
                    Result = true;
                else
                {
                    int error = 0;
                    zkObj.GetLastError(ref error);
                }
            }

            return Result;
        }

        public bool DeleteFP(string UserID,int INX)
        {
            if (ConnectionStatus)
            {
                
                {
                    // Removes only the template at finger index INX.
                    if (zkObj.SSR_DelUserTmpExt(dwMachineNumber, UserID.Trim(), INX))
                        return true;
                    else
                        return false;
                }
            }
            else
                return false;
        }


        public bool DeleteUserAllData(string UserID)
        {
            if (ConnectionStatus)
            {

                {
                    // UserID is not trimmed here, unlike DeleteFP.
                    if (zkObj.SSR_DeleteEnrollDataExt(dwMachineNumber, UserID, 12))
                        return true;
                    else
                        return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Returns a boxed DateTime, or null when GetDeviceTime fails, so callers must test for
        /// null before casting. Unlike the user methods it does not check ConnectionStatus.
        /// </summary>
        public object getDateTime()
        {
            int idwErrorCode = 0;
            int idwYear=0;
            int idwMonth=0;
            int idwDay=0;
            int idwHour=0;
            int idwMinute=0;
            int idwSecond=0;
            

            object ret;
            if (zkObj.GetDeviceTime(dwMachineNumber, ref idwYear,ref idwMonth, ref idwDay, ref idwHour, ref idwMinute, ref idwSecond))
            {
                ret = new DateTime(idwYear, idwMonth, idwDay, idwHour, idwMinute, idwSecond);
            }
            else
            {
                zkObj.GetLastError(ref idwErrorCode);
                ret = null;
            }
            return ret;
        }

        /// <summary>
        /// Sets the terminal to this computer's local time and returns false when the SDK refuses;
        /// on success RefreshData is then called on the terminal.
        /// </summary>
        public bool setDateTime()
        {
            int idwErrorCode = 0;
            // The clock is read once, so every part is of the same moment.
            DateTime now = DateTime.Now;
            int idwYear = now.Year;
            int idwMonth = now.Month;
            int idwDay = now.Day;
            int idwHour = now.Hour;
            int idwMinute = now.Minute;
            int idwSecond = now.Second;
            bool ret=false;
            if (zkObj.SetDeviceTime2(dwMachineNumber, idwYear, idwMonth, idwDay, idwHour, idwMinute, idwSecond))
            {
                zkObj.RefreshData(dwMachineNumber);
                ret = true;
            }
            else
            {
                zkObj.GetLastError(ref idwErrorCode);
                ret = false;
            }
            return ret;
        }

        public Users getUserEnto(string USRNO)
        {
            // Null when not connected; when connected a Users is returned even if SSR_GetUserInfo
            // finds no such number, with default fields. UserID is not filled from USRNO.
            Users usr=null;
            if (ConnectionStatus)
            {
                usr = new Users();
                string name, password;
                int privilege;
                bool enabled;
                if (zkObj.SSR_GetUserInfo(dwMachineNumber, USRNO, out name, out password, out privilege, out enabled))
                {
                    usr.Name = name;
                    usr.Password = password;
                    usr.Privilege = privilege;
                    usr.Enable = enabled;
                }
            }
            return usr;
        }
        #endregion
    }
}
