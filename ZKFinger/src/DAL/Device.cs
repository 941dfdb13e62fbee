/*
 * Reads, saves and deletes rows of the FingerPrintMC table, which lists the network terminals. lst
 * turns every row into a Device, FSave passes all fields to the PFingerPrintMC procedure, and
 * FDelete removes one row by ID. Tools.LoadDevices stores the result of lst in Singletone.DevLst.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALHelper;
using System.Data;
using System.Data.SqlClient;
using ZKFinger.Entity;

namespace ZKFinger.DAL
{
    public class Device
    {
        cSQLHelper helper = new cSQLHelper(ZKFinger.DBL.Singletone.db);
        public List<ZKFinger.Entity.Device> lst()
        {
            
            List<ZKFinger.Entity.Device> lst = new List<ZKFinger.Entity.Device>();
            DataTable dt = helper.executeQuery("select * from FingerPrintMC");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ZKFinger.Entity.Device dev = new ZKFinger.Entity.Device();
                // A NULL in ID, FP_No or Com_PSWD makes int.Parse throw, which stops the whole
                // load.
                dev.ID = int.Parse(dt.Rows[i]["ID"].ToString());
                dev.FP_IP = dt.Rows[i]["FP_IP"].ToString().Trim();
                // The port stays a string; UsersManagment and zkListners parse it with int.Parse
                // when connecting.
                dev.FP_Port = dt.Rows[i]["FP_Port"].ToString();
                dev.FP_No = int.Parse(dt.Rows[i]["FP_No"].ToString());
                dev.Com_PSWD = int.Parse(dt.Rows[i]["Com_PSWD"].ToString());
                dev.FP_Note = dt.Rows[i]["FP_Note"].ToString().Trim();
                lst.Add(dev);
            }
            return lst;
        }

        public int FSave( ZKFinger.Entity.Device dev)
        {
            List<SqlParameter> lstpar = new List<SqlParameter>();
            lstpar.Add(new SqlParameter("@ID", dev.ID));
            lstpar.Add(new SqlParameter("@FP_IP", dev.FP_IP));
            lstpar.Add(new SqlParameter("@FP_Port", dev.FP_Port));
            lstpar.Add(new SqlParameter("@FP_No", dev.FP_No));
            lstpar.Add(new SqlParameter("@Com_PSWD", dev.Com_PSWD));
            lstpar.Add(new SqlParameter("@FP_Note", dev.FP_Note));
            return helper.executeProcedure("PFingerPrintMC", lstpar);
        }

        public int FDelete(ZKFinger.Entity.Device dev)
        {
            // ID is an int, so the formatted statement holds only its digits.
            return helper.executeCommand(string.Format("delete from FingerPrintMC where ID = {0}", dev.ID));
        }
    }
}
