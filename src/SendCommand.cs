using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace DayNightMode
{
    /// <summary>
    /// Tells the instance already running that a command has been saved to the settings, by
    /// sending WM_COPYDATA to its hidden GetDevice window.
    /// </summary>
    class SendCommand
    {
        private const int WM_COPYDATA = 0x4a;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        public void SendCommandForOtherProcess()
        {
            // GetDevice's title comes from its own resources, as InitializeComponent applies it.
            string title = new ComponentResourceManager(typeof(GetDevice)).GetString("$this.Text");
            IntPtr hWnd = FindWindow(null, title);
            if (hWnd == IntPtr.Zero)
            {
                return;
            }

            // The settings carry the command; the message only asks the running instance to read
            // them, and SendMessage returns once it has.
            var data = new COPYDATASTRUCT();
            SendMessage(hWnd, WM_COPYDATA, IntPtr.Zero, ref data);
        }
    }
}
