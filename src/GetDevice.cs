using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;

namespace DayNightMode
{
    /// <summary>
    /// A hidden form whose only job is to own a window handle that receives device, power and
    /// inter-instance messages.
    /// </summary>
    public class GetDevice : Form
    {
        private NotifyIconWrapper _notifyIconWrapper;
        //constants for our win32 api calls
        //https://msdn.microsoft.com/en-us/library/windows/desktop/aa363432(v=vs.85).aspx
        #region constants definition
        private const int WM_DEVICECHANGE = 0x0219;
        private const int WM_POWERBROADCAST = 0x0218;
        private const int PARAMETER_DOCK = 0x8000; //https://msdn.microsoft.com/en-us/library/windows/desktop/aa363211(v=vs.85).aspx
        private const int PARAMETER_UNDOCK = 0x8004; //https://msdn.microsoft.com/en-us/library/windows/desktop/aa363211(v=vs.85).aspx
        private const int PARAMETER_POWERSETTINGCHANGE = 0x00008013;
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        //internal member variables
        private IntPtr _notificationHandle;
        private IntPtr _displayHandle;
        private const int WS_EX_TOOLWINDOW = 0x80;
        private System.ComponentModel.IContainer components;  // 必要なデザイナー変数です。
        #endregion
        //win32 interop commands --- refer to https://msdn.microsoft.com/en-us/library/windows/desktop/aa363431(v=vs.85).aspx
        [DllImport(@"user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, Int32 flags);
        [DllImport(@"user32.dll")]
        static extern bool UnregisterDeviceNotification(IntPtr handle);
        [DllImport("User32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr RegisterPowerSettingNotification(
                                    IntPtr hRecipient,
                                    ref Guid PowerSettingGuid,
                                    UInt32 Flags);
        [DllImport("User32.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern bool UnregisterPowerSettingNotification(IntPtr RegistrationHandle);

        /// <summary>
        /// The system-defined keyboard device interface class.
        /// </summary>
        Guid GUID_DEVINTERFACE_KEYBOARD = new Guid("884B96C3-56EF-11D1-BC8C-00A0C91405DD");
        /// <summary>
        /// The power setting that reports the console display turning on or off.
        /// </summary>
        Guid GUID_CONSOLE_DISPLAY_STATE = new Guid(@"6FE69556-704A-47A0-8F24-C28D936FDA47");

        public GetDevice(NotifyIconWrapper notifyIconWrapper)
        {
            // Minimised, hidden and marked as a tool window so the form never shows on screen or
            // in the taskbar.
            this.WindowState = FormWindowState.Minimized;
            this.Visible = false;                                   // 画面表示しない
            this.ShowInTaskbar = false;                             // タスクバーに表示しない
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow; // 最小化ボタンのみ

            _notifyIconWrapper = notifyIconWrapper;

            InitializeComponent();

            //setup our device listening for HID devices (which keyboards are)
            //setup our structure
            var devBroadcastDeviceInterface = new DevBroadcastDeviceinterface
            {
                DeviceType = DBT_DEVTYP_DEVICEINTERFACE,
                Reserved = 0,
                ClassGuid = GUID_DEVINTERFACE_KEYBOARD,
                Name = ""
            };
            // The size must be set before marshalling because Windows reads it from the buffer.
            devBroadcastDeviceInterface.Size =
                Marshal.SizeOf(devBroadcastDeviceInterface);
            //we need to put that into pointer, hence we need to allocate memory for it
            IntPtr devBroadcastDeviceInterfaceBuffer =
                Marshal.AllocHGlobal(devBroadcastDeviceInterface.Size);
            //stick our structure onto the buffer...
            Marshal.StructureToPtr(devBroadcastDeviceInterface,
                devBroadcastDeviceInterfaceBuffer, true);
            //now we've got what we need to register our notification for recpetion
            _notificationHandle = RegisterDeviceNotification(Handle,
                devBroadcastDeviceInterfaceBuffer, 0);
            //the filter is only read during registration
            Marshal.FreeHGlobal(devBroadcastDeviceInterfaceBuffer);

            // ディスプレイのオン・オフ監視の設定
            _displayHandle = RegisterPowerSettingNotification(Handle, ref GUID_CONSOLE_DISPLAY_STATE, 0);
        }
        //dispose for our device interop monitor
        ~GetDevice()
        {
            //cleanup monitor for hardware changes
            UnregisterDeviceNotification(_notificationHandle);

            // ディスプレイのオン・オフ監視解除
            UnregisterPowerSettingNotification(_displayHandle);
        }
        //https://msdn.microsoft.com/en-us/library/windows/desktop/ms633642(v=vs.85).aspx
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref Message message)
        {
            // All messages still go to base.WndProc after this switch.
            switch (message.Msg)
            {
                case WM_POWERBROADCAST:
                    {
                        object device;
                        POWERBROADCAST_SETTING ps;
                        switch (message.WParam.ToInt32())
                        {
                            case PARAMETER_POWERSETTINGCHANGE:
                                device = Marshal.PtrToStructure(message.LParam, typeof(POWERBROADCAST_SETTING));
                                ps = (POWERBROADCAST_SETTING)device;

                                // Data is nonzero for display-on, so only power-on triggers the
                                // refresh.
                                if (ps.PowerSetting == GUID_CONSOLE_DISPLAY_STATE && ps.Data != 0)
                                {
                                    _notifyIconWrapper.OnDisplayOn();
                                    // The main window may not exist yet; the call is marshalled to
                                    // its UI thread.
                                    StaticDefine.Win?.Dispatcher.Invoke(() => { StaticDefine.Win.DoEvents(); });
                                }
                                break;
                        }
                        break;
                    }
                // Arrival and removal events for the registered keyboard interface re-check the
                // backlight hardware.
                case WM_DEVICECHANGE:
                    //if we have a device change message for a device interface (the header's second field is its type)....
                    if ((message.WParam.ToInt32() == PARAMETER_DOCK || message.WParam.ToInt32() == PARAMETER_UNDOCK)
                        && Marshal.ReadInt32(message.LParam, 4) == DBT_DEVTYP_DEVICEINTERFACE)
                    {
                        Guid deviceGuid;
                        object device;
                        DevBroadcastDeviceinterface deviceInterface;

                        //get the device interface data structure
                        device = Marshal.PtrToStructure(message.LParam, typeof(DevBroadcastDeviceinterface));
                        deviceInterface = (DevBroadcastDeviceinterface)device;
                        //get the guid
                        deviceGuid = deviceInterface.ClassGuid;

                        //if this is a GUID for our HID keyboard and the main window exists yet
                        //(NotifyIconWrapper checks the backlight right after creating it)....
                        if (deviceGuid == GUID_DEVINTERFACE_KEYBOARD && StaticDefine.Win != null)
                        {
                            // バックライト
                            StaticDefine.Win._bindList.KeybaordBacklight.Value = MiscFunc.CheckKeyboardBacklight();
                        }
                    }
                    break;

                // WM_COPYDATA, sent to this window to pass a command from another instance.
                case 0x4a:
                    //シングルトンの場合、2回目起動があった場合のイベント
                    _notifyIconWrapper?.ReceiptCommand();
                    break;
            }
            base.WndProc(ref message); // 基本クラスのメソッド呼出
        }
        //this is the device broadcast interface, we use this structure when
        //we register/de-register for usb device notifications
        //broadcasts appear in the wndproc above
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DevBroadcastDeviceinterface
        {
            internal int Size;
            internal int DeviceType;
            internal int Reserved;
            internal Guid ClassGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string Name;
        }

        /// <summary>
        /// Only the first byte of the power-setting data is read.
        /// </summary>
        struct POWERBROADCAST_SETTING
        {
            public Guid PowerSetting;
            public int DataLength;
            public byte Data;
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var Params = base.CreateParams;
                Params.ExStyle |= WS_EX_TOOLWINDOW;     // タスクバーに表示しない
                return Params;
            }
        }

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GetDevice));
            this.SuspendLayout();
            // 
            // GetDevice
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "GetDevice";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
