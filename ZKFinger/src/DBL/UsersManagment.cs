/*
 * Adds one user with their fingerprints to each terminal the operator picks in frmSelectDevice,
 * connecting, writing and disconnecting per terminal.
 */
using System.Collections.Generic;
using ZKFinger.Entity;
using ZKFinger.GUI;

namespace ZKFinger.DBL
{
    public class UsersManagment
    {
        public ZKHelper helperObj { get; set; }

        public bool CreateUser(Users user, List<UserFP> fp)
        {
            bool Results = false;
            frmSelectDevice frm = new frmSelectDevice();
            frm.ShowDialog();
            if (frm.SelectedDevice != null && frm.SelectedDevice.Count > 0)
            {
                foreach (Entity.Device item in frm.SelectedDevice)
                {
                    ZKHelper zk = new ZKHelper();
                    zk.IP_Address = item.FP_IP;
                    // FP_Port is parsed here; a non-numeric port throws and aborts the remaining
                    // terminals.
                    zk.PORT = int.Parse(item.FP_Port);
                    zk.PASSWORD = item.Com_PSWD;
                    zk.Connect();

                    if (zk.ConnectionStatus)
                    {
                        // Fingerprints are written only where the user was created, and their
                        // outcomes do not affect Results; Results turns true if any terminal
                        // accepted the user.
                        if (zk.CreateUser(user))
                        {
                            foreach (UserFP UFP in fp)
                                zk.CreateUserFP(UFP);

                            Results = true;
                        }
                        zk.Disconnect();
                    }
                }
            }
            frm.Dispose();

            return Results;
        }
    }
}
