/*
 * Static slots holding the terminal list and the database the DAL classes use.
 */
using IDataBase;
using System.Collections.Generic;
using ZKFinger.Entity;

namespace ZKFinger.DBL
{
    public static class Singletone
    {
        public static List<ZKFinger.Entity.Device> DevLst;
        public static IDataBase.IDataBase db;
    }
}
