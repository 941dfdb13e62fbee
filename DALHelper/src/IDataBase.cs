namespace IDataBase
{
    /// <summary>
    /// The settings of one database: how to log in (ConType 'S' SQL login, 'L' Windows login),
    /// where, and the connection string built from them.
    /// </summary>
    public interface IDataBase
    {
        char ConType { get; }
        string serverName { get; }
        string databaseName { get; }
        string username { get; }
        string password { get; }
        string getConnectionString();
    }
}
