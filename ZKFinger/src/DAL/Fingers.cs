/*
 * Loads and saves fingerprint templates as UserFP records. Templates from the Fingers table keep
 * their stored index, flag and length, while customer templates from CustomerT get fixed values.
 * Each template stays a Base64 string here; ReaderDevice.InitDB takes UserFP lists and decodes
 * that string before adding it to the matcher.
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
    public class Fingers
    {
        cSQLHelper helper = new cSQLHelper(ZKFinger.DBL.Singletone.db);
        public int FSave(UserFP fp)
        {
            List<SqlParameter> lstpar = new List<SqlParameter>();
            lstpar.Add(new SqlParameter("@UserID", fp.UserID));
            lstpar.Add(new SqlParameter("@FP_INX", fp.FP_INX));
            lstpar.Add(new SqlParameter("@Flag", fp.Flag));
            lstpar.Add(new SqlParameter("@TmpData", fp.TmpData));
            lstpar.Add(new SqlParameter("@TmpLength", fp.TmpLength));
            // All five fields go to the PFingers procedure; TmpData is passed as text, not bytes.
            return helper.executeProcedure("PFingers", lstpar);
        }

        public List<UserFP> getFinger(string UserID)
        { 
            // UserID is spliced into the SQL text: null becomes empty and each single quote is
            // doubled, so ab'c is sent as 'ab''c'.
            DataTable dt = helper.executeQuery("select * from Fingers where UserID = '" + (UserID ?? "").Replace("'", "''") + "'");
            List<UserFP> Fngr = new List<UserFP>();
            foreach (DataRow row in dt.Rows)
            {
                UserFP fp = new UserFP();
                fp.UserID = row["UserID"].ToString();
                // A NULL in FP_INX, Flag or TmpLength gives an empty string here, and int.Parse
                // then throws.
                fp.FP_INX = int.Parse(row["FP_INX"].ToString());
                fp.Flag = int.Parse(row["Flag"].ToString());
                fp.TmpData = row["TmpData"].ToString();
                fp.TmpLength = int.Parse(row["TmpLength"].ToString());
                Fngr.Add(fp);
            }
            return Fngr;
        }

        public List<UserFP> ListFinger()
        {
            DataTable dt = helper.executeQuery("select * from Fingers");
            List<UserFP> Fngr = new List<UserFP>();
            foreach (DataRow row in dt.Rows)
            {
                UserFP fp = new UserFP();
                fp.UserID = row["UserID"].ToString();
                fp.FP_INX = int.Parse(row["FP_INX"].ToString());
                fp.Flag = int.Parse(row["Flag"].ToString());
                fp.TmpData = row["TmpData"].ToString();
                fp.TmpLength = int.Parse(row["TmpLength"].ToString());
                Fngr.Add(fp);
            }
            return Fngr;
        }

        public List<UserFP> ListMembersFinger()
        {
            // Only customers whose FingerPrint column is not empty are returned; a NULL
            // FingerPrint also fails the != test in SQL.
            DataTable dt = helper.executeQuery("select Customer_ID as ID,FingerPrint as TemData  from CustomerT where FingerPrint != ''");

            List<UserFP> Fngr = new List<UserFP>();
            foreach (DataRow row in dt.Rows)
            {
                UserFP fp = new UserFP();
                fp.UserID = row["ID"].ToString();
                // CustomerT has a single template column, so every customer record gets index 6,
                // flag 1 and length 0 instead of stored values.
                fp.FP_INX = 6;
                fp.Flag = 1;
                fp.TmpData = row["TemData"].ToString();
                fp.TmpLength = 0;
                Fngr.Add(fp);
            }
            return Fngr;
        }
    }
}
