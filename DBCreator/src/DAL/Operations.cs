/*
 * Manages a SQL Server connection through SMO, using the server, login and database settings held
 * in db, so a database can be created and SQL scripts run against it. Connect must be called
 * first, because it creates myServer, which every other method reads. Failures from Connect,
 * Create_DB, executeSql and executeCommand answer false and keep the exception text in LastError.
 * executeSql and executeCommand catch only SqlServerManagementException, so other exceptions reach
 * the caller. BuildDB chains database creation and script execution.
 */
using IDataBase;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;

namespace DBCreator.DAL
{
    public class Operations
    {
        /// <summary>
        /// Created fresh by each Connect call and shared by all other methods.
        /// </summary>
        private Server myServer;
        public IDataBase.IDataBase db { get; set; }
        /// <summary>
        /// The text of the last exception that Connect, executeSql, executeCommand or Create_DB
        /// answered with false.
        /// </summary>
        public string LastError { get; set; }
        public bool Connect()
        {
            myServer = new Server(db.serverName);
            bool ret = false;
            // 'L' uses Windows integrated login, and 'S' uses a SQL login with username and
            // password; any other ConType leaves the SMO login defaults untouched.
            if (db.ConType == 'L') myServer.ConnectionContext.LoginSecure = true;
            else if (db.ConType == 'S')
            {
                myServer.ConnectionContext.LoginSecure = false;
                myServer.ConnectionContext.Login = db.username;
                myServer.ConnectionContext.Password = db.password;
            }
            try
            {
                // Any connection failure gives false, and its text is kept in LastError.
                myServer.ConnectionContext.Connect();
                ret = true;
            }
            catch (Exception ex)
            {
                LastError = ex.ToString();
                ret = false;
            }
            return ret;
        }
        public void disconnect()
        {
            if (myServer.ConnectionContext.IsOpen)
            {
                myServer.ConnectionContext.Disconnect();
            }
        }
        public bool executeSql(string Sql)
        {
            bool ret = false;
            try
            {
                // Runs on the server connection rather than inside db.databaseName, so the SQL can
                // work on server-level objects.
                myServer.ConnectionContext.ExecuteNonQuery(Sql);
                ret = true;
            }
            catch (SqlServerManagementException ex)
            {
                LastError = ex.ToString();
            }
            return ret;
        }
        public bool executeCommand(string Sql)
        {

            bool ret = false;
            try 
            {
               
                // Wraps the database named in db so the SQL runs in that database rather than at
                // server level.
                Database DB = new Database(myServer, db.databaseName);
                DB.ExecuteNonQuery(Sql);
                ret = true;
            }
            catch (SqlServerManagementException ex)
            {
                ret = false;
                LastError = ex.ToString();
            }
            return ret;
        }
        public bool Test()
        {
             // The result of Connect is ignored; success is judged from whether the connection is
             // open afterwards.
             Connect();
            if (myServer.ConnectionContext.IsOpen) return true;
            return false;
        }
        public List<string> ListDB()
        {
            List<string> myDbnames = new List<string>();
            // Reads the database names through the server from the last Connect call.
            for (int i = 0; i < myServer.Databases.Count; i++)
            {
                myDbnames.Add(myServer.Databases[i].Name);
            }
            return myDbnames;
        }
        public bool Create_DB()
        {
            bool ret = false;
            try
            {
               
                Database DB = new Database(myServer, db.databaseName);
                // Collation must be set before Create, since it is fixed when the database is
                // made.
                DB.Collation = "Arabic_CI_AS";            
                // false means a normal create rather than attaching existing files.
                DB.Create(false);
                ret = true;
            }
            catch (Exception ex)
            {
                LastError = ex.ToString();
            }
            return ret;
        }
        public bool BuildDB(string Sql)
        {
            // The && short-circuits, so the script is not run when creation fails.
            return Create_DB() && executeCommand(Sql);
        }
    }
}
