/*
 * Holds a user account; Privilege and Enable carry Browsable(false), so property grids show only
 * UserID, Name, Password and Card_NO.
 */
using System;
using System.ComponentModel;

namespace ZKFinger.Entity
{
    public class Users
    {
        public string UserID { set; get; }
        public string Name { set; get; }
        public string Password { set; get; }
        [Browsable(false)]
        public int Privilege { set; get; }
        [Browsable(false)]
        public Boolean Enable { set; get; }
        public string Card_NO { set; get; }

    }
}
