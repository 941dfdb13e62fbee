namespace ZKFinger.DBL
{
    public partial class ZKHelper
    {
        /// <summary>
        /// Connects to the terminal at IP_Address and PORT with PASSWORD, as Device.Connect does,
        /// and hands the terminal's punches and disconnection to this helper's handlers, once however
        /// often it connects.
        /// </summary>
        public void Connect()
        {
            zkObj.SetCommPassword(PASSWORD);
            ConnectionStatus = zkObj.Connect_Net(IP_Address, PORT);
            if (ConnectionStatus)
            {
                zkObj.RegEvent(dwMachineNumber, 65535);
                zkObj.OnAttTransactionEx -= AxCZKEM1_OnAttTransactionEx;
                zkObj.OnAttTransactionEx += AxCZKEM1_OnAttTransactionEx;
                zkObj.OnDisConnected -= ZkObj_OnDisConnected;
                zkObj.OnDisConnected += ZkObj_OnDisConnected;
            }
        }
    }
}
