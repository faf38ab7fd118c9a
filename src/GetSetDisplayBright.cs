/*
 * Reads the panel brightness and sets it on each monitor, both through WMI queries in the root\wmi
 * namespace; the two methods share no state.
 */
using System.Management;

namespace DayNightMode
{
    /// <summary>
    /// Reads and sets the panel brightness (0–100) through WMI in root\wmi.
    /// </summary>
    class GetSetDisplayBright
    {
        public static uint GetDisplayBright()
        {
            uint bright = 0;
            using (var searcher = new ManagementObjectSearcher(@"root\wmi", "SELECT CurrentBrightness FROM WmiMonitorBrightness"))
            {
                foreach (ManagementObject monitor in searcher.Get())
                {
                    // When several monitors answer, the last one's value is kept; with none, 0 is
                    // returned.
                    bright = (byte)monitor["CurrentBrightness"];
                }
            }
            return bright;
        }

        public static void SetDisplayBright(uint bright)
        {
            using (var searcher = new ManagementObjectSearcher(@"root\wmi", "SELECT * FROM WmiMonitorBrightnessMethods"))
            {
                // Each monitor the query returns gets the same level, with a one-second timeout.
                foreach (ManagementObject monitor in searcher.Get())
                {
                    // WmiSetBrightness(Timeout in seconds, Brightness in percent)
                    monitor.InvokeMethod("WmiSetBrightness", new object[] { (uint)1, (byte)bright });
                }
            }
        }
    }
}
