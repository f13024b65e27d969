/*
 * Reports whether WinINet's InternetGetConnectedState considers the machine online; the connection
 * flags it fills in are thrown away.
 */
using System.Net.NetworkInformation;

namespace FenleVik.SignatureAgent.SignatureDeploymentTool
{
    public static class InternetConnection
    {
        public static bool IsConnected
        {
            get
            {
                var state = default(INTERNET_CONNECTION_STATE);
                return NativeMethods.InternetGetConnectedState(ref state, 0);
            }
        }
    }
}
