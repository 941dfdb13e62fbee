using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using IDataBase;

namespace DALHelper
{
    /// <summary>
    /// ðåàéì ëìàñ ìôòååú ûáéåú òí ñàì ñéøåó
    /// </summary>
    public class cSQLHelper
    {
        /// <summary>
        /// Created by getConnection and disposed by closeConnection after each call, so one
        /// instance runs one command at a time and is not meant to be shared across threads.
        /// </summary>
        private SqlConnection con;
        IDataBase.IDataBase dbObj;
        public string LastError { get; set; }

        /// <summary>
        /// áðééú îáôä
        /// </summary>
        public cSQLHelper()
        {

        }

        /// <summary>
        /// äòáøú ôøè÷éí(ùí ùøú ûàâø äðúåðéí+ùí îëùéø äðúåðéí+ãð ãåìò)
        /// </summary>
        /// <param name="db">îùúðä óåâ IDataBase</param>
        public cSQLHelper(IDataBase.IDataBase db)
        {
            dbObj = db;
        }

        /// <summary>
        /// ôåðé÷óéä ùî÷áìú çéáåø ìñàì ñéøåó åáãå÷ä àí òåãðú øééîöä
        /// </summary>
        /// <returns>îçæéøä çéáåø</returns>
        public SqlConnection getConnection()
        {
            // A connection is reused only while it is not Closed; a Broken connection is not
            // Closed, so it is returned as is and never reopened here.
            if (con == null || con.State == ConnectionState.Closed)
            {
                // A disposed connection reports Closed, so after closeConnection the next call
                // always builds a fresh one.
                con = new SqlConnection();
                // Settings from the injected IDataBase take priority; the configuration keys are
                // read only when no IDataBase was given.
                if (dbObj != null)
                    con.ConnectionString = dbObj.getConnectionString();
                else
                {
                    // A missing "User" key throws here, because ToString is called on null; the
                    // other three keys become empty text in the string when missing.
                    string user = ConfigurationManager.AppSettings["User"].ToString();
                    string Password = ConfigurationManager.AppSettings["Password"];
                    string DBName = ConfigurationManager.AppSettings["DB"];
                    string Server = ConfigurationManager.AppSettings["Server"];
                    // Values are joined without escaping, so a ';' inside the password or any
                    // other value splits it into extra connection-string keys.
                    con.ConnectionString = "Persist Security Info=False;User ID=" + user + ";Password =" + Password + ";Initial Catalog=" + DBName + ";Data Source=" + Server + ";";
                }
                try
                {
                    // With an empty connection string Open is skipped and the connection is
                    // returned Closed, so the command that uses it fails.
                    if (con.ConnectionString != "")
                    {
                        con.Open();
                    }
                }
                catch (SqlException sensql)
                {
                    // A failed open is only recorded; the caller still gets a Closed connection,
                    // and the command then throws InvalidOperationException, which the
                    // SqlException handlers do not catch.
                    LastError = sensql.ToString();
                }
            }
            return con;
        }
        /// <summary>
        /// ñâéøú çéáåø ìàçø øééùàú áéöåò ôòåìä àå ùàéìúä
        /// </summary>
        public void closeConnection()
        {
            // Throws NullReferenceException if called before any getConnection.
            con.Close();
            // After Dispose, State reports Closed, which is what makes getConnection build a new
            // connection on the next call.
            con.Dispose();

        }

        /// <summary>
        /// ôåðé÷öéä ùîáöò ùàéìúä lINQ áñåó äòáøú äôøîèøéí åîçæéøä àú îùúðä îñåâ DATATABLE
        /// </summary>
        /// <param name="Sql">ùàéìúä</param>
        /// <param name="prs">òøëéí</param>
        /// <returns>îùúðä îñåâ îùì ëúåöàä</returns>
        public DataTable executeQuery(string Sql, SqlParameter[] prs)
        {
            DataTable dt = new DataTable();
            SqlCommand cmd = new SqlCommand(Sql, getConnection());
            // A null array throws here, before anything runs; an empty array runs the text with no
            // parameters.
            for (int i = 0; i < prs.Length; i++)
            {
                // A SqlParameter can belong to only one command at a time, and nothing here
                // removes it afterwards, so reusing the same parameter objects in a second call
                // throws ArgumentException.
                cmd.Parameters.Add(prs[i]);
            }

            SqlDataAdapter sda = new SqlDataAdapter(cmd);
            try
            {
                // On a SqlException the table comes back empty or partly filled, and the only
                // trace is LastError, so callers cannot tell a failure from an empty result
                // without checking it.
                sda.Fill(dt);
            }
            catch (SqlException sensql)
            {
                LastError = sensql.ToString();
            }
            finally
            {
                closeConnection();
            }
            return dt;
        }

        /// <summary>
        /// ôåðé÷öéä ùîáöò ùàéìúä lINQ áñåó äòáøú äôøîèøéí åîçæéøä àú îùúðä îñåâ DATATABLE
        /// </summary>
        /// <param name="Sql">ùàéìúä</param>
        /// <param name="lst">îåñàí òøëéí DataBase áñåâ</param>
        public DataTable executeQuery(string Sql, List<SqlParameter>lst)
        {
            DataTable dt = new DataTable();
            SqlCommand cmd = new SqlCommand(Sql, getConnection());
            
            foreach(SqlParameter pr in lst)
            {
                cmd.Parameters.Add(pr);  
            }

            SqlDataAdapter sda = new SqlDataAdapter(cmd);
            try
            {
                sda.Fill(dt);
            }
            catch (SqlException sensql)
            {
                LastError = sensql.ToString();
            }
            finally
            {
                closeConnection();
            }
            return dt;
        }



        /// <summary>
        /// ôåðé÷öéä ùîáöò ùàéìúä lINQ áñåó äòáøú ùàéìúä DataBase 
        /// </summary>
        /// <param name="Sql">ùàéìúä</param>
        /// <returns>îùúðä îñåâ îùì ëúåöàä ùæå÷òä ëïàåáééçú</returns>
        public DataTable executeQuery(string Sql)
        {
            DataTable dt = new DataTable();
            SqlCommand cmd = new SqlCommand(Sql, getConnection());
            // 1500 seconds, that is 25 minutes; the overloads that take parameters keep the
            // default of 30 seconds.
            cmd.CommandTimeout = 1500;
            SqlDataAdapter sda = new SqlDataAdapter(cmd);
            try
            {
                sda.Fill(dt);
            }
            catch (SqlException sensql)
            {
                LastError = sensql.ToString();
            }
            finally
            {
                closeConnection();
            }
            return dt;
        }

        /// <summary>
        /// ôåðé÷öéä ùîáöò ùàéìúä lINQ øàùåðä ùàéìúä DataBase 
        /// </summary>
        /// <param name="Sql">ùàéìúä</param>
        /// <returns>îùúðä îñåâ îùì ëúåöàä ùæå÷òä ëïàåáééçú</returns>
        public object executeScalar(string Sql)
        {
            SqlCommand cmd = new SqlCommand(Sql, getConnection());
            object val= null;
            try
            {
                // Returns the first column of the first row, null when there are no rows, and
                // DBNull.Value when that cell is NULL.
                val = cmd.ExecuteScalar();
            }
            catch (SqlException sensql)
            {
                LastError = sensql.ToString();
            }
            finally
            {
                closeConnection();
            }
            return val;
        }

        /// <summary>
        /// ôåðé÷öéä ùîáöò ùàéìúä lINQ áñåó äòáøú äôøîèøéí åîçæéøä àú îàåø äùåøåú 
        /// </summary>
        /// <param name="Sql">ùàéìúä</param>
        /// <param name="prs">îåñàí òøëéí DataBase áñåâ</param>
        /// <returns>îùúðä îñåâ îùì ëúåöàä</returns>
        public int executeCommand(string Sql, SqlParameter[] prs)
        {
            // Stays 0 on failure, which callers cannot tell apart from a command that touched no
            // rows.
            int res = 0;
            SqlCommand cmd = new SqlCommand(Sql, getConnection());
            for (int i = 0; i < prs.Length; i++)
            {
                cmd.Parameters.Add(prs[i]);
            }
            try
            {
                // Returns -1 for statements that affect no rows, and counts rows from triggers as
                // well.
                res = cmd.ExecuteNonQuery();
            }
            catch (SqlException sensql)
            {
                LastError = sensql.ToString();
            }
            finally
            {
                closeConnection();
            }
            return res;
        }

        /// <summary>
        /// ôåðé÷öéä ùîáöò ùàéìúä lINQ áñåó äòáøú äôøîèøéí åîçæéøä àú îàåø äùåøåú 
        /// </summary>
        /// <param name="Sql">ùàéìúä</param>
        /// <param name="prs">îåñàí òøëéí DataBase áñåâ</param>
        /// <returns>îùúðä îñåâ îùì ëúåöàä</returns>
        public int executeCommand(string Sql, List<SqlParameter> prs)
        {
            int res = 0;
            SqlCommand cmd = new SqlCommand(Sql, getConnection());
            foreach (SqlParameter pr in prs)
                cmd.Parameters.Add(pr);

            try
            {
                res = cmd.ExecuteNonQuery();
            }
            catch (SqlException sensql)
            {
                LastError = sensql.ToString();
            }
            finally
            {
                closeConnection();
            }
            return res;
        }

        /// <summary>
        /// ôåðé÷öéä ùîáöò ùàéìúä lINQ áñåó äòáøú ùàéìúä àçú DataBase 
        /// </summary>
        /// <param name="Sql">ùàéìúä</param>
        /// <returns>îùúðä îñåâ îùì ëúåöàä</returns>
        public int executeCommand(string Sql)
        {
            int res = 0;
            SqlCommand cmd = new SqlCommand(Sql, getConnection());
            try
            {
                res = cmd.ExecuteNonQuery();
            }
            catch (SqlException sensql)
            {
                LastError = sensql.ToString();
            }
            finally
            {
                closeConnection();
            }
            return res;
        }

        /// <summary>
        /// ôåðé÷öéä ùîáöò ùàéìúä lINQ áñåó äòáøú äôøîèøéí åîçæéøä àú îàåø äùåøåú
        /// </summary>
        /// <param name="ProcedureName">öåøú ùàéìúä</param>
        /// <param name="prs">îåñàí òøëéí DataBase áñåâ</param>
        /// <returns>îùúðä îñåâ îùì ëúåöàä</returns>
        public int executeProcedure(string ProcedureName, SqlParameter[] prs)
        {
            int res=0;
            SqlCommand cmd = new SqlCommand(ProcedureName, getConnection());
            cmd.CommandType = CommandType.StoredProcedure;
            for (int i = 0; i < prs.Length; i++)
            {
                cmd.Parameters.Add(prs[i]);
            }
            try
            {
                res = cmd.ExecuteNonQuery();
            }
            catch (SqlException sensql)
            {
                LastError = sensql.ToString();
                // Returns 0 on failure, the same value as a successful procedure that changed no
                // rows.
                res = 0;
            }
            finally
            {
                closeConnection();
            }
            return res;
        }

        /// <summary>
        /// ôåðé÷öéä ùîáöò ùàéìúä lINQ áñåó äòáøú äôøîèøéí åîçæéøä àú îàåø äùåøåú
        /// </summary>
        /// <param name="ProcedureName">öåøú ùàéìúä</param>
        /// <param name="prs">îåñàí òøëéí DataBase áñåâ</param>
        /// <returns>îùúðä îñåâ îùì ëúåöàä</returns>
        public int executeProcedure(string ProcedureName, List<SqlParameter> prs)
        {
            int res = 0;
            SqlCommand cmd = new SqlCommand(ProcedureName, getConnection());
            cmd.CommandType = CommandType.StoredProcedure;
            foreach(SqlParameter pr in prs)
                cmd.Parameters.Add(pr);
            
            try
            {
                res = cmd.ExecuteNonQuery();
                // The return code is read only when the last parameter in the list has Direction
                // ReturnValue; a ReturnValue parameter in any other position is ignored and the
                // row count is returned.
                if (prs.Count > 0 && prs[prs.Count - 1].Direction == ParameterDirection.ReturnValue)
                    res = int.Parse(prs[prs.Count - 1].Value.ToString());
            }
            catch (SqlException sensql)
            {
                LastError = sensql.ToString();
                res = 0;
            }
            finally
            {
                closeConnection();
            }
            return res;
        }

        public bool executeProcedure(string ProcedureName, List<SqlParameter> prs,string OutPutField,out object OutPutValue)
        {
            bool res = false;
            // The out value is a boxed int 0 when no row is read or Result is not 1.
            OutPutValue = 0;
            SqlCommand cmd = new SqlCommand(ProcedureName, getConnection());
            cmd.CommandType = CommandType.StoredProcedure;
            foreach (SqlParameter pr in prs)
                cmd.Parameters.Add(pr);

            // There is no catch here: a SqlException, or a missing "Result", "ErrorMessage" or
            // OutPutField column, reaches the caller after finally has closed the connection.
            try
            {
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // The procedure must return a first row with a "Result" column; 1 means
                        // success and anything else means failure.
                        int Result = Convert.ToInt32(reader["Result"]);
                        if (Result == 1)
                        {
                            // The output field is converted to Int32, so a value that is not
                            // numeric, or that is NULL, throws.
                            OutPutValue = Convert.ToInt32(reader[OutPutField]);
                            res = true;
                        }
                        else
                        {
                            LastError = reader["ErrorMessage"].ToString();
                            res = false;
                        }
                    }
                }
            }
            finally
            {
                closeConnection();
            }
            return res;
        }



        /// <summary>
        /// ôåðé÷öéä ùîáöò ùàéìúä lINQ áñåó äòáøú äôøîèøéí åîçæéøä àú îùúðä îñåâ DATATABLE
        /// </summary>
        /// <param name="ProcedureName">öåøú ùàéìúä</param>
        /// <param name="prs">îåñàí òøëéí áñâí DataBase</param>
        /// <returns>îùúðä îñåâ îùì ëúåöàä</returns>
        public DataTable executeTableProcedure(string ProcedureName, List<SqlParameter> prs)
        {
            DataTable dt = new DataTable();

            SqlCommand cmd = new SqlCommand(ProcedureName, getConnection());
            cmd.CommandType = CommandType.StoredProcedure;
            foreach (SqlParameter pr in prs)
                cmd.Parameters.Add(pr);

            try
            {
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                sda.Fill(dt);

            }
            catch (SqlException sensql)
            {
                LastError = sensql.ToString();
            }
            finally
            {
                closeConnection();
            }
            return dt;
        }


        /// <summary>
        /// ôåðé÷öéä ùîáöò ùàéìúä lINQ áñåó äòáøú äôøîèøéí åîçæéøä àú îàåø äùåøåú
        /// </summary>
        /// <param name="ProcedureName">öåøú ùàéìúä</param>
        /// <returns>îåñàí òøëéí äîçæéø îñåâ ãåáì</returns>
        public decimal getValueProcedure(string ProcedureName, List<SqlParameter> prs)
        {
            decimal res = 0;

            SqlCommand cmd = new SqlCommand(ProcedureName, getConnection());
            cmd.CommandType = CommandType.StoredProcedure;
            foreach (SqlParameter pr in prs)
                cmd.Parameters.Add(pr);

            try
            {
                // Starts as the row count and is replaced by the return code only when the last
                // parameter is ReturnValue, as in the int overload.
                res = cmd.ExecuteNonQuery();
                if (prs.Count > 0 && prs[prs.Count-1].Direction == ParameterDirection.ReturnValue)
                    res = decimal.Parse(prs[prs.Count-1].Value.ToString());
            }
            catch (SqlException sensql)
            {
                LastError = sensql.ToString();
                res = 0;
            }
            finally
            {
                closeConnection();
            }
            return res;
        }


        /// <summary>
        /// ôåðé÷öéä ùîáöò ùàéìúä lINQ àñéðëøåðé
        /// </summary>
        /// <param name="ProcedureName">öåøú ùàéìúä</param>
        /// <param name="prs">îåñàí òøëéí DataBase áñåâ</param>
        public void executeProcedureAsync(string ProcedureName, List<SqlParameter> prs)
        {
            SqlCommand cmd = new SqlCommand(ProcedureName, getConnection());
            cmd.CommandType = CommandType.StoredProcedure;
            // 0 removes the timeout, so the command can run with no time limit.
            cmd.CommandTimeout = 0;
            foreach (SqlParameter pr in prs)
                cmd.Parameters.Add(pr);

            try
            {
                // The call returns without waiting. The command keeps the connection, which is
                // closed when the procedure ends, and a failure then is kept in LastError; the
                // helper lets go of it, so its next call opens a connection of its own.
                cmd.BeginExecuteNonQuery(ar =>
                {
                    try
                    {
                        cmd.EndExecuteNonQuery(ar);
                    }
                    catch (SqlException sensql)
                    {
                        LastError = sensql.ToString();
                    }
                    finally
                    {
                        cmd.Connection.Dispose();
                    }
                }, null);
                con = null;
            }
            catch (SqlException sensql)
            {
                LastError = sensql.ToString();
                closeConnection();
            }

        }
        /// <summary>
        /// ôåðé÷öéä ùîáöò ùàéìúä àéðãñ lINQ 
        /// </summary>
        /// <param name="ProcedureName">öåøú ùàéìúä</param>
        /// <param name="prs">îåñàí òøëéí DataBase áñåâ</param>
        /// <returns>îùúðä îñåâ îùì ëúåöàä</returns>
        public int executeQauryProcedure(string ProcedureName, List<SqlParameter> prs)
        {
            int res = 0;
       
            SqlCommand cmd = new SqlCommand(ProcedureName, getConnection());
            cmd.CommandType = CommandType.StoredProcedure;
            foreach (SqlParameter pr in prs)
                cmd.Parameters.Add(pr);

            try
            {
                // Every row must have an "itemcode" column or IndexOutOfRangeException is thrown,
                // which is not caught. The value read is discarded and res is always 0.
                SqlDataReader reader= cmd.ExecuteReader();
                while (reader.Read())
                { 
                    string itemcode=reader["itemcode"].ToString();
                }
            }
            catch (SqlException sensql)
            {
                LastError = sensql.ToString();
                res = 0;
            }
            finally
            {
                closeConnection();
            }
            return res;

        }

        /// <summary>
        /// ôåðé÷öéä ùîáöò ùàéìúä lINQ àñéðëøåðé
        /// </summary>
        /// <param name="ProcedureName">öåøú ùàéìúä</param>
        /// <param name="prs">îåñàí òøëéí DataBase áñåâ</param>
        public DataTable executeReportProcedure(string ProcedureName, List<SqlParameter> prs)
        {
            DataTable dt = new DataTable();
            SqlCommand cmd = new SqlCommand(ProcedureName, getConnection());
            cmd.CommandType = CommandType.StoredProcedure;
            foreach (SqlParameter pr in prs)
                cmd.Parameters.Add(pr);

            try
            {
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                sda.Fill(dt);
               
            }
            catch (SqlException sensql)
            {
                LastError = sensql.ToString();
            }
            finally
            {
                closeConnection();
            }
            return dt;
        }


        /// <summary>
        /// ôåðé÷öéä ùîáöò ùàéìúä lINQ àñéðëøåðé
        /// </summary>
        /// <param name="ProcedureName">öåøú ùàéìúä</param>
        /// <param name="prs">îåñàí òøëéí DataBase áñåâ</param>
        public void executeProcedureLong(string ProcedureName, List<SqlParameter> prs)
        {
            SqlCommand cmd = new SqlCommand(ProcedureName, getConnection());
            cmd.CommandType = CommandType.StoredProcedure;
            // 0 removes the timeout, so the call blocks until the procedure finishes, however long
            // that takes.
            cmd.CommandTimeout = 0;
            foreach (SqlParameter pr in prs)
                cmd.Parameters.Add(pr);

            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (SqlException sensql)
            {
                LastError = sensql.ToString();
            }
            finally
            {
                closeConnection();
            }

        }

        /// <summary>
        /// ôåðé÷öéä ùîáöò ùàéìúä lINQ áñåó äòáøú äôøîèøéí åîçæéøä àú îàåø äùåøåú
        /// </summary>
        /// <param name="ProcedureName">öåøú ùàéìúä</param>
        /// <param name="prs">îåñàí òøëéí DataBase áñåâ</param>
        /// <param name="PRVAL">ùã äçæøä </param>
        /// <returns>îùúðä îñåâ îùì ëúåöàä</returns>
        public object executeProcedure(string ProcedureName, List<SqlParameter> prs, SqlParameter PRVAL)
        {
            object res = null;

            SqlCommand cmd = new SqlCommand(ProcedureName, getConnection());
            cmd.CommandType = CommandType.StoredProcedure;
            foreach (SqlParameter pr in prs)
                cmd.Parameters.Add(pr);

            // PRVAL is never added to the command, so it must already appear in prs to receive a
            // value. Unless the last entry of prs is ReturnValue nothing runs at all: the
            // connection is closed and null is returned.
            if (prs.Count > 0 && prs[prs.Count - 1].Direction == ParameterDirection.ReturnValue)
            {
                try
                {
                    cmd.ExecuteNonQuery();
                    res = PRVAL.Value;
                }
                catch (SqlException sensql)
                {
                    LastError = sensql.ToString();
                    res = null;
                }
                finally
                {
                    closeConnection();
                }
            }
            else
                closeConnection();
            return res;
        }

        /// <summary>
        /// ôåðé÷öéä ùîáöò ùàéìúä lINQ áñåó äòáøú äôøîèøéí åîçæéøä àú îàåø äùåøåú
        /// </summary>
        /// <param name="ProcedureName">öåøú ùàéìúä</param>
        /// <param name="prs">îåñàí òøëéí DataBase áñåâ</param>
        /// <param name="PRVAL">ùã äçæøä</param>
        /// <returns>îùúðä îñåâ îùì ëúåöàä</returns>
        public object executeProcedure(string ProcedureName, SqlParameter[] prs, SqlParameter PRVAL)
        {
            object res = null;

            SqlCommand cmd = new SqlCommand(ProcedureName, getConnection());
            cmd.CommandType = CommandType.StoredProcedure;

            for (int i = 0; i < prs.Length; i++)
            {
                cmd.Parameters.Add(prs[i]);
            }
            // PRVAL is added after prs, so it must not also be inside prs, or Add throws because
            // the parameter already belongs to this command.
            cmd.Parameters.Add(PRVAL);

            try
            {
                cmd.ExecuteNonQuery();
                res = PRVAL.Value;
            }
            catch (SqlException sensql)
            {
                LastError = sensql.ToString();
                // Failure returns a boxed 0, not null, unlike the List overload.
                res = 0;
            }
            finally
            {
                closeConnection();
            }
            return res;
        }


        /// <summary>
        /// ôåðé÷öéä ùîçæéøä àåú äùâéàä àçøåðä êôé ùäîùúîù ñéôø ìôðé å÷ìèúå ÷ééîú äëä ìàí ìà 
        /// </summary>
        /// <returns>øùåîú ùâéàä</returns>
        public string getLastErr()
        {
            // Never cleared, so a value here may come from any earlier failed call on this
            // instance.
            return LastError;
        }


        /// <summary>
        /// ôåðé÷öéä ùîçæéøä àú äúøú äçéáåø åáãå÷ä àí àðçðå îçåáøéí àå ùìà
        /// </summary>
        /// <returns>èøåå â àí äçéáåø øàåé åùì÷ø àí ìà</returns>
        public bool Test()
        {
            // This local shadows the field with the same name; getConnection still sets the field,
            // and closeConnection then closes that field.
            SqlConnection con = getConnection();

            if (con != null)
            {
                // False also covers a failed open; the reason, if it was a SqlException, is in
                // LastError, and in that case the connection is left undisposed.
                if (con.State == System.Data.ConnectionState.Open)
                {
                    closeConnection();
                    return true;
                }
                else return false;
            }
            else return false;

        }

    }
}
