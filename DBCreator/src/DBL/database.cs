using IDataBase;

namespace DBCreator.DBL
{
    /// <summary>
    /// Holds one set of database connection settings through the IDataBase interface. ConType
    /// selects the login kind: 'L' means Windows integrated security, and 'S' means a SQL login
    /// with username and password. getConnectionString builds an ADO.NET connection string from
    /// these fields.
    /// </summary>
    public class database:IDataBase.IDataBase
    {
        #region properities
        public char ConType { get; set; }
        public string serverName { get; set; }
        public string databaseName { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string desc { get; set; }
        #endregion

        public string getConnectionString()
        {
            string constr="";
            // Any ConType other than 'L' or 'S' returns an empty string.
            switch (ConType)
            {
                case 'L':
                    // For serverName "." and databaseName "X" this gives "Integrated
                    // Security=SSPI;data source=.;Initial Catalog=X;".
                    constr = string.Format("Integrated Security=SSPI;data source={0};Initial Catalog={1};",serverName,databaseName);
                    break;
                case 'S':
                    constr = string.Format("Persist Security Info=False;User ID={0};Initial Catalog={1};Data Source={2};Password ={3}", username, databaseName, serverName, password);
                    break;

            }
            return constr;
        }
    }
}
