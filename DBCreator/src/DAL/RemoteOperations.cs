/*
 * Reads stored SQL rows from the Sqls table on a remote server, whose address comes from
 * cSingltone.Server_Address. getData turns the comma-separated Type of a Sql object into one query
 * parameter per entry, filters on App_NO, and always closes its connection before returning. Any
 * failure to open or query leaves the returned table empty.
 */
using DBCreator.DBL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace DBCreator.DAL
{
    class RemoteOperations
    {
        private SqlConnection getConnection()
        {
            SqlConnection mycon = new SqlConnection();
            mycon.ConnectionString = string.Format("Persist Security Info=False;User ID={0};Initial Catalog=calranix_Stock_App;Data Source={1};Password ={2}", "calranix_sa"
                                                  , cSingltone.Server_Address, "YOUR_PASSWORD");
            try
            {
                // An open failure is caught here, and the connection is returned anyway.
                mycon.Open();
            }
            catch (SqlException ex)
            {
                string str = ex.ToString();
            }
            return mycon;
        }
        private void CloseConnection(SqlConnection tcon)
        {
            // Accepts null and closes only an open connection.
            if (tcon != null && tcon.State == ConnectionState.Open) tcon.Close();
        }
        public DataTable getData(Sql Sql)
        {
            SqlConnection mycon = getConnection();
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = mycon;
            // Empty entries are dropped, so "A,,B" yields two types.
            string[] types = (Sql.Type ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> typeParams = new List<string>();
            for (int i = 0; i < types.Length; i++)
            {
                string t = types[i].Trim();
                // Strips a leading N from an N'…' literal so it is unquoted as a plain one. For
                // example, "N'A'" becomes "'A'".
                if (t.Length >= 3 && (t[0] == 'N' || t[0] == 'n') && t[1] == '\'' && t[t.Length - 1] == '\'')
                    t = t.Substring(1);
                // Removes the surrounding quotes and turns doubled quotes back into one. For
                // example, "'B''C'" becomes B'C and is sent as parameter @type1.
                if (t.Length >= 2 && t[0] == '\'' && t[t.Length - 1] == '\'')
                    t = t.Substring(1, t.Length - 2).Replace("''", "'");
                string name = "@type" + i;
                typeParams.Add(name);
                cmd.Parameters.AddWithValue(name, t);
            }
            // With two types, the filter reads "SQL_Type in (@type0,@type1)", so the values stay
            // parameters and are never pasted into the text.
            string query = string.Format("select * from Sqls where SQL_Type in ({0}) and App_NO = @appNo", string.Join(",", typeParams));
            cmd.Parameters.AddWithValue("@appNo", Sql.App_NO);
            cmd.CommandText = query;
            DataTable dt = new DataTable();
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            try
            {
                da.Fill(dt);
                
            }
            catch (SqlException ex)
            {
                string str = ex.ToString();
            }
            finally
            {
                // Runs whether or not Fill succeeded, so the connection never stays open after
                // this call.
                CloseConnection(mycon);
            }
            
            return dt;
        }
    }
}
