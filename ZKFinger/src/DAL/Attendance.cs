/*
 * Writes one attendance punch to the database through the PAttendace stored procedure. The helper
 * is built when the object is created, so Singletone.db must be set before any Attendance is
 * constructed.
 */
using System.Collections.Generic;
using DALHelper;
using System.Data.SqlClient;

namespace ZKFinger.DAL
{
    public class Attendance
    {
        cSQLHelper helper = new cSQLHelper( ZKFinger.DBL.Singletone.db);
        
        public int Save(Entity.Attendance att)
        {
            List<SqlParameter> lstpar = new List<SqlParameter>();
            // Parameter names here have no @ prefix, unlike the other DAL classes.
            lstpar.Add(new SqlParameter("ID", att.ID ));
            lstpar.Add(new SqlParameter("EMP_NO", att.EMP_NO ));
            lstpar.Add(new SqlParameter("ATT_Time", att.ATT_Time ));
            lstpar.Add(new SqlParameter("Att_Type", att.Att_Type ));
            lstpar.Add(new SqlParameter("MC_ID", att.MC_ID ));
            lstpar.Add(new SqlParameter("USID", att.USID));
            lstpar.Add(new SqlParameter("VerifyMode", att.VerifyMode));
            return helper.executeProcedure("PAttendace", lstpar);
        }
    }
}
