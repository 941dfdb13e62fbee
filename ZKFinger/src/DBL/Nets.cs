/*
 * Checks whether a device answers a single ICMP echo, returning true only on an IPStatus.Success
 * reply.
 */
using System;
using System.Net.NetworkInformation;

namespace ZKFinger.DBL
{
    public class Nets
    {
        public Boolean PingDevice(String Address)
        {
            using (Ping ping = new Ping())
            {
                // A null Address throws on Trim, and Ping.Send can throw PingException for an
                // unresolvable host.
                PingReply pr = ping.Send(Address.Trim());
                if (pr.Status == IPStatus.Success) return true;
            }
            return false;
        }
    }
}
