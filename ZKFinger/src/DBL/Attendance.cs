/*
 * Hands each attendance record to a new data-layer Attendance object's Save method.
 */
using ZKFinger.DAL;
using ZKFinger.Entity;

namespace ZKFinger.DBL
{
    public class Attendance 
    {
        public void Save(ZKFinger.Entity.Attendance att)
        {
            new DAL.Attendance().Save(att);
        }
    }
}
