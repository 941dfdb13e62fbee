using System.Data;
using System.Data.SqlClient;

namespace DBCreator.DBL
{
   /// <summary>
   /// Holds a Sql row filter: Type is a comma list, App_NO the application.
   /// </summary>
   internal class Sql
    {
        public string Desc { get; set; }
        public string Type { get; set; }
        public int  App_NO{ get; set; }
        public DataTable File { get; set; }
    }
}
