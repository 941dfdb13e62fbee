// SMO stand-in (not SMO): the members of Server, ServerConnection, DatabaseCollection, Database
// and SqlServerManagementException that DBCreator calls, in SMO's namespaces, done over
// System.Data.SqlClient so that they reach whatever server is named (here the SQL Server stand-in).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.Management.Common;

namespace Microsoft.SqlServer.Management.Common
{
    public class SqlServerManagementException : Exception
    {
        public SqlServerManagementException(string message, Exception inner) : base(message, inner) { }
    }

    public class ServerConnection
    {
        SqlConnection con;
        public string ServerInstance { get; private set; }
        public bool LoginSecure { get; set; } = true;
        public string Login { get; set; }
        public string Password { get; set; }
        public bool IsOpen { get { return con != null && con.State == ConnectionState.Open; } }

        public ServerConnection(string serverInstance)
        {
            ServerInstance = serverInstance;
        }

        internal SqlConnection Open(string database)
        {
            SqlConnectionStringBuilder b = new SqlConnectionStringBuilder { DataSource = ServerInstance, InitialCatalog = database, IntegratedSecurity = LoginSecure };
            if (!LoginSecure) { b.UserID = Login ?? ""; b.Password = Password ?? ""; }
            SqlConnection c = new SqlConnection(b.ConnectionString);
            Run(() => c.Open());
            return c;
        }

        public void Connect()
        {
            con = Open("master");
        }

        public void Disconnect()
        {
            con.Close();
        }

        /// <summary>
        /// Runs a script on this connection, outside any database, batch by batch.
        /// </summary>
        public int ExecuteNonQuery(string sqlCommand)
        {
            if (!IsOpen) Connect();
            return Execute(con, sqlCommand);
        }

        /// <summary>
        /// Splits a script at the lines that hold only GO and runs each batch; failures throw
        /// SqlServerManagementException.
        /// </summary>
        internal static int Execute(SqlConnection c, string script)
        {
            int rows = 0;
            foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                if (batch.Trim() != "")
                    Run(() => rows += new SqlCommand(batch, c).ExecuteNonQuery());
            return rows;
        }

        internal static void Run(Action action)
        {
            try { action(); }
            catch (Exception ex) when (ex is SqlException || ex is InvalidOperationException || ex is PlatformNotSupportedException)
            {
                throw new SqlServerManagementException(ex.Message, ex);
            }
        }
    }
}

namespace Microsoft.SqlServer.Management.Smo
{
    public class Server
    {
        public ServerConnection ConnectionContext { get; private set; }

        public Server(string name)
        {
            ConnectionContext = new ServerConnection(name);
        }

        /// <summary>
        /// The server's databases as they are now, read from sys.databases at each call.
        /// </summary>
        public DatabaseCollection Databases
        {
            get
            {
                List<Database> lst = new List<Database>();
                // Each Database built here carries only its name, and Collation stays null; SMO
                // reads a database's collation from the server.
                using (SqlConnection c = ConnectionContext.Open("master"))
                using (SqlDataReader r = new SqlCommand("select name from sys.databases", c).ExecuteReader())
                    while (r.Read()) lst.Add(new Database(this, r.GetString(0)));
                return new DatabaseCollection(lst);
            }
        }
    }

    public class DatabaseCollection
    {
        readonly List<Database> items;
        internal DatabaseCollection(List<Database> items) { this.items = items; }
        public int Count { get { return items.Count; } }
        /// <summary>
        /// Databases can be indexed only by position here; SMO's DatabaseCollection also accepts a
        /// database name.
        /// </summary>
        public Database this[int index] { get { return items[index]; } }
    }

    public class Database
    {
        readonly Server server;
        public string Name { get; private set; }
        public string Collation { get; set; }

        public Database(Server server, string name)
        {
            this.server = server;
            Name = name;
        }

        /// <summary>
        /// forAttach is ignored here and the database is always created empty; SMO uses it to
        /// create the database for attaching.
        /// </summary>
        public void Create(bool forAttach)
        {
            string sql = "create database [" + Name.Replace("]", "]]") + "]" + (string.IsNullOrEmpty(Collation) ? "" : " collate " + Collation);
            server.ConnectionContext.ExecuteNonQuery(sql);
        }

        public void ExecuteNonQuery(string sqlCommand)
        {
            using (SqlConnection c = server.ConnectionContext.Open(Name))
                ServerConnection.Execute(c, sqlCommand);
        }
    }
}
