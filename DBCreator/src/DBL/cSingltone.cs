namespace DBCreator.DBL
{
    /// <summary>
    /// Process-wide settings: the application number whose settings entry is read, and the
    /// address of the remote server that the program using the library sets.
    /// </summary>
    public static class cSingltone
    {
        public static int AppNO { get; set; }
        public static string Server_Address { get; set; }
    }
}
