// Stand-in for the native flash library over the board's dual BIOS chips, a device these machines
// lack: it reports a dual BIOS board whose main BIOS wants the backup and simulates the rescue.
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace fblib
{
    public static class NativeFlashBios
    {
        private static int s_progressPercent = 0;

        public static void GetOtherInfo(IntPtr buffer, uint size)
        {
            var info = new global::DualBiosRescue.MainWindow.BIOS_OTHER_INFO
            {
                dwBiosSize = 16 * 1024 * 1024,
                bBiosIntegrity = 1,
                bBiosVersion = new byte[] { (byte)'F', (byte)'2', (byte)'0', 0 },
                bUpdateMethod = 0
            };
            if (Marshal.SizeOf(info) <= size)
            {
                Marshal.StructureToPtr(info, buffer, false);
            }
        }

        public static void Get_Bios_InfoEx(StringBuilder model, StringBuilder partNumber, ref long vendor)
        {
            model.Append("Z170X-Gaming 7");
            partNumber.Append("8A09AG0A");
            vendor = 3;
        }

        public static bool IsDualBiosSupported()
        {
            return true;
        }

        public static byte GetDualBiosStatus()
        {
            return 1;
        }

        /// <summary>
        /// Simulates copying the backup BIOS over the main one in about four seconds; 0 is success.
        /// </summary>
        public static byte DualBiosRescue()
        {
            for (int percent = 0; percent <= 100; percent++)
            {
                Interlocked.Exchange(ref s_progressPercent, percent);
                Thread.Sleep(40);
            }
            return 0;
        }

        public static void Get_Progress_Status(ref int display, ref int data, ref int status)
        {
            data = Interlocked.CompareExchange(ref s_progressPercent, 0, 0);
        }
    }
}
