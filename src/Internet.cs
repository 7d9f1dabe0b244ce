/*
 * Reports whether WinINet currently sees a network connection; the connection description flags it
 * returns are discarded.
 */
using System.Runtime.InteropServices;

namespace Lan
{
    public class Internet
    {
        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);
        public static bool OK()
        {
            int Desc;
            return InternetGetConnectedState(out Desc, 0);
        }
    }
}
