/*
 * Runs a tray-resident day/night controller. A launch command either rewrites saved settings and
 * exits, or lets a full instance start, which launches a helper process, opens an outbound named
 * pipe to send it effect codes, and watches the light sensor, a quarter-hour timer, WMI brightness
 * events, clock changes and session events. Each of these mode sources ends in SwitchDayNight,
 * which applies keyboard backlight, display brightness and the pipe message in that order, judging
 * transitions against _currentMode before overwriting it. Init, called after construction,
 * performs the first mode load and only then subscribes to settings and clock changes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using Windows.Devices.Sensors;

namespace DayNightMode
{
    public partial class NotifyIconWrapper : System.ComponentModel.Component
    {
        //★Declare Class Variables===============================================================
        private StreamWriter _streamWriter;
        /// <summary>
        /// Outbound pipe to whichever client connects. Every message (an effect code, "0" or "End")
        /// is written through _streamWriter and followed by WaitForPipeDrain, so each write blocks
        /// until the client has read it.
        /// </summary>
        private NamedPipeServerStream _pipeServer;
        /// <summary>
        /// Night brightness most recently applied by SetBrightness. It is compared with the
        /// BrightnessNum setting so that a changed value is reapplied while staying in night mode.
        /// </summary>
        private int _nightModeBright;
        /// <summary>
        /// Mode last applied by SwitchDayNight. It starts as DayMode, the enum default, and serves
        /// as the previous mode when deciding which transitions to act on.
        /// </summary>
        private DayNight _currentMode;
        /// <summary>
        /// Default ambient light sensor, or null when there is none; StaticDefine.SensorEnable
        /// mirrors that result.
        /// </summary>
        private LightSensor _sensor;
        /// <summary>
        /// True while ReadingChangedEventHandler is subscribed. SetSensorOn and SetSensorOff check
        /// it so the handler is never added twice or removed when absent.
        /// </summary>
        private bool _isSensorCallbackRegistered;
        /// <summary>
        /// Hidden form that sensor callbacks are marshalled to through BeginInvoke; Init also makes
        /// it the timer's SynchronizingObject.
        /// </summary>
        private GetDevice _getDevice;     //To Create GetDevice Class Instance
        /// <summary>
        /// Re-entrancy flag for ChangeValueEventHandler.
        /// </summary>
        private bool _eventHandling;
        /// <summary>
        /// Set at the end of Init; until then OnDisplayOn does nothing.
        /// </summary>
        private bool _initFinish;
        /// <summary>
        /// WMI watcher for brightness changes. It is stopped and cleared before exit and at session
        /// end.
        /// </summary>
        private ManagementEventWatcher _brightWatcher;

        //★Declare API Functions===============================================================
        [DllImport("KERNEL32.DLL")] public static extern int GetPrivateProfileInt(string lpAppName, string lpKeyName, int nDefault, string lpFileName);
        /// <summary>
        /// Used by CheckProcessID to compare this process's session with the active console
        /// session.
        /// </summary>
        [DllImport("kernel32.dll")] private static extern UInt32 GetCurrentProcessId();
        [DllImport("kernel32.dll")] private static extern Boolean ProcessIdToSessionId(UInt32 dwProcessId, out UInt32 pSessionId);
        [DllImport("kernel32.dll")] private static extern UInt32 WTSGetActiveConsoleSessionId();

        //★Declare Enum List=====================================================================
        private enum DayNight { DayMode, NightMode };

        // Non Variable declaration
        private DateTime pre = DateTime.Now;
        /// <summary>
        /// Timer for timer mode (Mode 2). Its first interval comes from GetFirstInterval, and later
        /// ticks use 900000 ms, which is 15 minutes.
        /// </summary>
        private readonly System.Timers.Timer _timer = new System.Timers.Timer();
        /// <summary>
        /// Last effect code written to the pipe. SetDisplayColorMsg writes only when the new code
        /// differs, and this starts empty so the first code always goes through.
        /// </summary>
        private string _colorMsgNow = string.Empty;
        /// <summary>
        /// Snapshots of the enable settings as last acted on. SetKeyboardBacklit and SetBrightness
        /// compare them with the live settings to catch an enable toggle made while already in
        /// night mode.
        /// </summary>
        private bool _currentKeyboardBacklitEnable = Properties.Settings.Default.KeyboardBacklitEnable;
        private bool _currentBrightnessEnable = Properties.Settings.Default.BrightnessEnable;
        /// <summary>
        /// Helper process started in the constructor and killed on exit if it is still running.
        /// </summary>
        private readonly Process _process = new Process();

        //★Constructor===========================================================================
        public NotifyIconWrapper(UInt32 command)
        {
            // Launch commands are handled before anything else; most category handlers save
            // settings and request application shutdown.
            CorrespondCommand(command);   //Correspond Command

            // Only command 0 (a plain start) and 0x10000001 continue to a full start. Any other
            // value has already been applied to the settings, so the process ends here.
            if (command != 0 && command != 0x10000001)
            {
                Process.GetCurrentProcess().Kill();
            }

            InitializeComponent();

            //PCメーカーチェック
            const string regkey = @"HARDWARE\DESCRIPTION\System\BIOS";
            // The BIOS manufacturer string is read from the registry. A missing key yields null
            // through the ?. operator, and null matches neither accepted string.
            const string regval = "SystemManufacturer";
            string SystemManufacturer;
            try
            {
                string ImageLocation = null;
                using (Microsoft.Win32.RegistryKey hKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regkey))
                {
                    ImageLocation = (string)hKey?.GetValue(regval);
                }
                // FirstOrDefault returns null when no entry equals the value, so any other
                // manufacturer string, including null, leads to the message and shutdown.
                if (new string[]{"Lorvolin Corporation", "Lorvolin Connect Co., Ltd."}.FirstOrDefault(v => v == ImageLocation)is null)
                {
                    System.Windows.MessageBox.Show("This PC is not made by Lorvolin.");
                    System.Windows.Application.Current.Shutdown();
                }
            }
            catch
            {
                // A registry read error is treated the same as an unrecognised manufacturer.
                System.Windows.MessageBox.Show("This PC is not made by Lorvolin.");
                System.Windows.Application.Current.Shutdown();
            }

            // The variable is reused here to build the helper executable's path from the running
            // assembly's location.
            SystemManufacturer = Assembly.GetExecutingAssembly().Location;
            // This assumes the executable file name is exactly "BraveLia.exe". The helper is
            // looked for in the same folder by cutting that many characters off the path.
            SystemManufacturer = SystemManufacturer.Remove(SystemManufacturer.Length - "BraveLia.exe".Length);
            SystemManufacturer += "DispColorSet.exe";
            _process.StartInfo.FileName = SystemManufacturer;
            // Process.Start returns false when no new process was started; the app then reports
            // this and shuts down.
            if (!_process.Start())
            {
                System.Windows.MessageBox.Show("Process Stop!");
                System.Windows.Application.Current.Shutdown();
            }

            // The pipe name is per user and allows two server instances. WaitForConnection blocks
            // the constructor until a client opens the pipe, and any failure ends the application.
            try
            {
                //Named Pipes
                _pipeServer = new NamedPipeServerStream("DayNightModePipe" + Environment.UserName, PipeDirection.Out, 2);
                _pipeServer.WaitForConnection();
                _streamWriter = new StreamWriter(_pipeServer);
            }
            catch
            {
                System.Windows.MessageBox.Show("Named Pipe Fail!");
                System.Windows.Application.Current.Shutdown();
            }

            // For Exit Menu Click event
            toolStripMenuItem_Exit.Click += ClickToolStripMenuItemExit;

            // For System Event
            Microsoft.Win32.SystemEvents.SessionEnding += CallSystemEventsSessionEndingEventHandler;
            Microsoft.Win32.SystemEvents.SessionSwitch += CallSystemEventsSessionSwitchEventHandler;

            // Obtain the default LightSensor object for the device.
            _sensor = LightSensor.GetDefault();
            // With a sensor, the MiscFunc.CheckFM182 result and the ini-based sensitivity are
            // loaded. Without one, both flags are cleared, so GetSensorValue always reports no
            // reading.
            if (_sensor != null)
            {
                StaticDefine.SensorEnable = true;
                StaticDefine.FM182Sensor = MiscFunc.CheckFM182();
                SetSensorInit();

            }
            else
            {
                StaticDefine.SensorEnable = false;
                StaticDefine.FM182Sensor = false;
            }

            // Create Instance of GetDevice
            _getDevice = new GetDevice(this);
            // Showing the form creates its window handle, which BeginInvoke on it needs; it is
            // hidden straight away.
            _getDevice.Show();
            _getDevice.Visible = false;

            // A MainWindow is created but not shown, and its binding list receives the keyboard
            // backlight state read through MiscFunc.
            StaticDefine.Win = new MainWindow(this);
            StaticDefine.Win._bindList.KeybaordBacklight.Value = MiscFunc.CheckKeyboardBacklight();

            // Only in the active console session, and only when a day brightness is stored: the
            // display is set one step away from that value, held for a second, then set back. For
            // example 30 becomes 31 then 30, and 80 becomes 79 then 80. The keyboard backlight is
            // then set with the same true argument SwitchDayNight uses for day.
            if (CheckProcessID())
            {
                if (Properties.Settings.Default.LastDayBright > -1)
                {
                    int temp = Properties.Settings.Default.LastDayBright;
                    temp += temp < 50 ? 1 : -1;
                    SetDisplayBright(temp);
                    Thread.Sleep(1000);
                    SetDisplayBright(Properties.Settings.Default.LastDayBright);
                    MiscFunc.SetKeyboardBacklightDayNight(true);
                }
                    
            }

            // A stored value of -1 means no day brightness has been captured yet, so the current
            // display brightness becomes the starting day value.
            if(Properties.Settings.Default.LastDayBright == -1)
            {
                Properties.Settings.Default.LastDayBright = GetDisplayBright();
                Properties.Settings.Default.Save();
            }

            // For the show-window command, the settings just saved by CorrespondCommand_Window are
            // acted on now that the window and helpers exist.
            if (command == 0x10000001)
            {
                ReceiptCommand();
            }
        }

        //★Public method
        public void Init()
        {
            // This interval is replaced by GetFirstInterval whenever timer mode starts the timer.
            _timer.Interval = 1;
            // Ticks run on the UI thread, like every other caller of SwitchDayNight.
            _timer.SynchronizingObject = _getDevice;
            _timer.Elapsed += TimerCheckEventHandler;

            // ReloadSettingWindow is async void. In manual and timer modes it switches
            // synchronously before returning, so _currentMode below is already updated. In sensor
            // mode it returns at its first await, and the switch happens about 1.5 seconds later.
            ReloadSettingWindow();

            // Repeats the night settings after the initial load. SetDisplayColorMsg writes nothing
            // if the same code was already sent.
            if (_currentMode == DayNight.NightMode)
            {
                SetDisplayColorMsg(DayNight.NightMode);
                if (Properties.Settings.Default.BrightnessEnable)
                {
                    SetDisplayBright(Properties.Settings.Default.BrightnessNum);
                }

                if (Properties.Settings.Default.KeyboardBacklitEnable)
                {
                    MiscFunc.SetKeyboardBacklightRGB(Properties.Settings.Default.CustomRed, Properties.Settings.Default.CustomGreen, Properties.Settings.Default.CustomBlue);
                    MiscFunc.SetKeyboardBacklightBrightness(Properties.Settings.Default.KeyboardBrightness);
                    MiscFunc.SetKeyboardBacklightDayNight(false);
                }
            }

            // The settings subscription is made after the initial load, so the settings save in
            // the constructor does not trigger a reload.
            Properties.Settings.Default.PropertyChanged += ChangeValueEventHandler;

            Microsoft.Win32.SystemEvents.TimeChanged += TimeChangedEventHadler;

            WatchDisplayBright();

            _initFinish = true;
        }
        ~NotifyIconWrapper()
        {
            // Destructor
            // Explicitly call Dispose so the icon disappears right away
            notifyIcon1.Dispose();
        }

        private  void ClickToolStripMenuItemExit(object sender, EventArgs e)
        {
            // The watcher is stopped first so that BrightEventHandler no longer runs while the
            // display is restored and the app closes.
            _brightWatcher?.Stop();
            _brightWatcher = null;

            // The display returns to the saved day brightness whatever the current mode is.
            SetDisplayBright(Properties.Settings.Default.LastDayBright);
            // Named Pipe（Disable）
            try
            {
                // "End" tells the pipe client to finish. Errors from a closed pipe are swallowed
                // so exit continues, and the one-second pause gives the client time before the
                // helper process is killed if still running.
                _streamWriter.Write("End");
                _streamWriter.Flush();
                _pipeServer.WaitForPipeDrain();
            }
            catch { }
            Thread.Sleep(1000);
            

            try
            {
                if (!_process.HasExited)
                {
                    _process?.Kill();
                }
            }
            catch { }

            MiscFunc.InitializeKeyboardBacklight();
            // Close
            System.Windows.Application.Current.Shutdown();
        }

        private void CallSystemEventsSessionEndingEventHandler(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            // At sign-out or shutdown the watcher stops first, so switching to day mode does not
            // update LastDayBright through BrightEventHandler.
            _brightWatcher?.Stop();
            _brightWatcher = null;

            if (CheckProcessID())
            {
                // SwitchDayNight writes "0" only if a different code was sent last; the direct
                // write that follows sends "0" unconditionally.
                SwitchDayNight(DayNight.DayMode);
                _streamWriter.Write("0");
                _streamWriter.Flush();
                _pipeServer.WaitForPipeDrain();
            }
        }

        private void CallSystemEventsSessionSwitchEventHandler(object sender, Microsoft.Win32.SessionSwitchEventArgs e)
        {
            // On disconnect in day mode the current brightness is saved as day brightness. In
            // night mode it is not saved, so a dimmed night value never replaces it.
            if (Microsoft.Win32.SessionSwitchReason.ConsoleDisconnect == e.Reason)
            {
                if (_currentMode == DayNight.DayMode)
                {
                    Properties.Settings.Default.LastDayBright = GetDisplayBright();
                    Properties.Settings.Default.Save();
                }
            }
            else if (Microsoft.Win32.SessionSwitchReason.ConsoleConnect == e.Reason)
            {
                // ReloadCurrentMode is async void. In manual and timer modes it has switched
                // before the next line runs, while in sensor mode the check below still sees the
                // earlier mode.
                ReloadCurrentMode();
                if (_currentMode == DayNight.DayMode)
                {
                    // Day restores the saved day brightness. Night uses BrightnessNum when night
                    // dimming is enabled, and otherwise uses day brightness.
                    SetDisplayBright(Properties.Settings.Default.LastDayBright);
                }
                else if (Properties.Settings.Default.BrightnessEnable)
                {
                    SetDisplayBright(Properties.Settings.Default.BrightnessNum);
                }
                else
                {
                    SetDisplayBright(Properties.Settings.Default.LastDayBright);
                }
            }
        }

        private async void ReloadSettingWindow()
        {
            // Mode changes apply only when this process belongs to the active console session.
            if (!CheckProcessID()) return;

            switch (Properties.Settings.Default.Mode)
            {
                // Manual: the sensor callback and timer are stopped, and the saved Manual value (0
                // day, 1 night) is cast directly to a mode.
                case 0: // Manual
                    SetSensorOff(_sensor);
                    _timer.Stop();
                    DayNight nextMode = (DayNight)Properties.Settings.Default.Manual;
                    SwitchDayNight(nextMode);
                    break;
                case 1: // Sensor
                    _timer.Stop();
                    // Sensor: the mode switches at once only when two readings 1.5 seconds apart
                    // agree. The callback is registered afterwards either way, and SetSensorOn
                    // ignores repeat registrations.
                    DayNight? tempMode = await CheckSensorDayNight();
                    if (tempMode != null)
                    {
                        SwitchDayNight((DayNight)tempMode);
                    }
                    SetSensorOn(_sensor);
                    break;
                case 2: // Timer
                    // Timer: the mode is set from the configured range at once, then the timer
                    // starts aligned to the next quarter hour.
                    SetSensorOff(_sensor);
                    _timer.Stop();
                    DayNight nextMode1 = CheckTimerDayNight();
                    SwitchDayNight(nextMode1);
                    _timer.Interval = GetFirstInterval();
                    _timer.Start();
                    break;
                default:
                    // Nerver
                    break;
            }

        }

        /// <summary>
        /// Maps Effect (0-6) and Inverted to the code sent to the pipe client. For example Effect 2
        /// gives "4", or "5" when inverted. Effects 5 and 6 give "10" and "12" either way, and
        /// unknown values give "0".
        /// </summary>
        private void SetDisplayColorMsg(DayNight mode)
        {
            string temp = string.Empty;
            if (Properties.Settings.Default.Inverted)
            {
                switch (Properties.Settings.Default.Effect)
                {
                    case 0:
                        temp = "1"; break;
                    case 1:
                        temp = "3"; break;
                    case 2:
                        temp = "5"; break;
                    case 3:
                        temp = "7"; break;
                    case 4:
                        temp = "9"; break;
                    case 5:
                        temp = "10"; break;
                    case 6:
                        temp = "12"; break;
                    default:
                        temp = "0"; break;
                }
            }
            else
            {
                switch (Properties.Settings.Default.Effect)
                {
                    case 0:
                        temp = "0"; break;
                    case 1:
                        temp = "2"; break;
                    case 2:
                        temp = "4"; break;
                    case 3:
                        temp = "6"; break;
                    case 4:
                        temp = "8"; break;
                    case 5:
                        temp = "10"; break;
                    case 6:
                        temp = "12"; break;
                    default:
                        temp = "0"; break;
                }
            }
            // Day mode always sends "0", whatever effect is chosen.
            temp = mode == DayNight.DayMode ? "0" : temp;
            // Duplicate codes are suppressed, so repeated SwitchDayNight calls in the same mode do
            // not write to the pipe.
            if (temp != _colorMsgNow)
            {
                _colorMsgNow = temp;
                _streamWriter.Write(_colorMsgNow);
                _streamWriter.Flush();
                _pipeServer.WaitForPipeDrain();
            }
        }

        private async void ReadingChangedEventHandler(LightSensor sender, LightSensorReadingChangedEventArgs e)
        {
            // A null result leaves the mode unchanged. That happens when Mode has moved away from
            // sensor or when the two readings disagree.
            DayNight? mode = await CheckSensorDayNight();
            if (mode != null)
            {
                // The sensor reports on a pool thread; the switch runs on the UI thread.
                _getDevice.BeginInvoke(new Action(() => SwitchDayNight((DayNight)mode)));
            }
        }

        private void TimerCheckEventHandler(object source, ElapsedEventArgs e)
        {           
            // On a quarter-hour minute the timer settles to 15-minute ticks. On any other minute
            // it is re-aligned with GetFirstInterval; for example, a tick at 10:07 next fires near
            // 10:15.
            DateTime CurrentTime = DateTime.Now;
            if ((0 == CurrentTime.Minute) || (15 == CurrentTime.Minute) || (30 == CurrentTime.Minute) || (45 == CurrentTime.Minute))
            {
                if (900000 != _timer.Interval)
                {
                    _timer.Interval = 900000;
                }
            }
            else
            {
                _timer.Interval = GetFirstInterval();
            }

            // Every tick re-evaluates the range and calls SwitchDayNight, which writes to the pipe
            // only when the code changes.
            DayNight mode = CheckTimerDayNight();
            SwitchDayNight(mode);
        }

        /// <summary>
        /// Reloads saved settings to pick up ShowWindow and ResetWindow flags saved elsewhere, such
        /// as by CorrespondCommand. It then acts on one flag and clears the one it handled.
        /// </summary>
        public void ReceiptCommand()
        {
            Properties.Settings.Default.Reload();
            if (Properties.Settings.Default.ShowWindow && !StaticDefine.DispWindow)
            {
                // For show window
                StaticDefine.Win = new MainWindow(this);
                // Topmost is raised before Show and lowered afterwards, bringing the new window to
                // the front without keeping it above other windows.
                StaticDefine.Win.Topmost = true;
                StaticDefine.Win.Show();
                StaticDefine.Win.Height = StaticDefine.Win.MaxHeight;
                StaticDefine.Win.Width = StaticDefine.Win.MaxWidth;
                StaticDefine.Win.Top = 0;
                StaticDefine.Win.Topmost = false;
                StaticDefine.DispWindow = true;
                Properties.Settings.Default.ShowWindow = false;
            }
            else if (Properties.Settings.Default.ShowWindow && StaticDefine.DispWindow)
            {
                // For active window
                StaticDefine.Win.WindowState = WindowState.Normal;
                // Restores a minimized window and toggles Topmost to bring it forward.
                StaticDefine.Win.Topmost = true;
                StaticDefine.Win.Topmost = false;
                Properties.Settings.Default.ShowWindow = false;
            }
            else if (Properties.Settings.Default.ResetWindow && StaticDefine.DispWindow)
            {
                // update window
                StaticDefine.Win.ChangeWindowbyCommand();
                // ResetWindow asks an open window to refresh from settings; with no window open,
                // the flag is simply cleared.
                Properties.Settings.Default.ResetWindow = false;
            }
            else if (Properties.Settings.Default.ResetWindow && !StaticDefine.DispWindow)
            {
                Properties.Settings.Default.ResetWindow = false;
            }
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Compares minutes since midnight with the night range [start, end). With start 22:00
        /// (1320) and end 06:00 (360) the range wraps, so 23:30 (1410) and 05:59 (359) are night
        /// and 06:00 is day. Equal start and end always means day.
        /// </summary>
        private DayNight CheckTimerDayNight()
        {
            DateTime dt = default(DateTime);
            dt = DateTime.Now;

            int StartTime = Properties.Settings.Default.HourFrom * 60 + Properties.Settings.Default.MinuteFrom;
            int EndTime = Properties.Settings.Default.HourTo * 60 + Properties.Settings.Default.MinuteTo;
            int CurrentTime = dt.Hour * 60 + dt.Minute;

            DayNight nextMode = DayNight.DayMode;

            if (StartTime > EndTime)
            {
                if (CurrentTime >= StartTime || CurrentTime < EndTime)
                {
                    nextMode = DayNight.NightMode;
                }
                else
                {
                    nextMode = DayNight.DayMode;
                }
            }
            else if (StartTime < EndTime)
            {
                if (CurrentTime >= StartTime && CurrentTime < EndTime)
                {
                    nextMode = DayNight.NightMode;
                }
                else
                {
                    nextMode = DayNight.DayMode;
                }
            }
            else
            {
                nextMode = DayNight.DayMode;
            }

            return nextMode;
        }

        private bool IsSensorValueNightMode()
        {
            if (!GetSensorValue(out int value))
            {
                return false;
            }

            // Night when the lux value is below (int)(SensorStep * ThresholdNum) + SensorMin. For
            // example, step 3.3, threshold 15 and min 10 give 49 + 10 = 59 lux. No reading counts
            // as day.
            if (value < ((int)(Properties.Settings.Default.SensorStep * Properties.Settings.Default.ThresholdNum) + Properties.Settings.Default.SensorMin))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mode must be sensor (1) both before and after the 1.5-second wait, and the two readings
        /// must agree. Otherwise the result is null and callers keep the current mode.
        /// </summary>
        private async Task<DayNight?> CheckSensorDayNight()
        {
            if (Properties.Settings.Default.Mode != 1)
            {
                return null;
            }

            // NightMode is enum value 1, so a true comparison maps to night.
            DayNight nextMode1 = (DayNight)(IsSensorValueNightMode() ? 1 : 0);

            await Task.Delay(1500);
            if (1 == Properties.Settings.Default.Mode)
            {
                DayNight nextMode2 = (DayNight)(IsSensorValueNightMode() ? 1 : 0);
                if (nextMode1 == nextMode2)
                {
                    return nextMode1;
                }
            }


            return null;
        }

        /// <summary>
        /// Runs the brightness query on a new thread and joins it. The caller blocks until the
        /// value is ready, while the API call itself runs off the caller's thread.
        /// </summary>
        private int GetDisplayBright()
        {
            int ans = 0;

            // Thread for GetXXXXXDisplayBright API
            Thread thread = new Thread(new ThreadStart(() =>
            {
                ans = (int)GetSetDisplayBright.GetDisplayBright();
            }));
            thread.Start();
            thread.Join();

            return ans;
        }

        /// <summary>
        /// Blocks like GetDisplayBright until the set call on its own thread finishes.
        /// </summary>
        private void SetDisplayBright(int bright)
        {
            // Thread for SetXXXXXDisplayBright API
            Thread thread = new Thread(new ThreadStart(() =>
            {
                GetSetDisplayBright.SetDisplayBright((uint)bright);
            }));
            thread.Start();
            thread.Join();

        }

        private void WatchDisplayBright()
        {
            // Subscribes to WMI monitor brightness events in root\wmi. The options give a
            // one-second timeout and deliver events one at a time.
            ManagementScope scope = new ManagementScope(@"root\wmi");
            WqlEventQuery event_query = new WqlEventQuery("SELECT * FROM WmiMonitorBrightnessEvent");
            EventWatcherOptions ew_option = new EventWatcherOptions(null, new TimeSpan(0, 0, 1), 1);
            _brightWatcher = new ManagementEventWatcher(scope, event_query, ew_option);
            _brightWatcher.EventArrived += BrightEventHandler;
            _brightWatcher.Start();
        }

        /// <summary>
        /// Runs on a WMI thread. After a 500 ms pause, the current brightness is stored as day
        /// brightness unless night mode with its own brightness is active, so night dimming never
        /// overwrites LastDayBright.
        /// </summary>
        public async void BrightEventHandler(object sender, EventArrivedEventArgs e)
        {
            if (CheckProcessID())
            {
                await Task.Delay(500);
                if (_currentMode == DayNight.DayMode || !Properties.Settings.Default.BrightnessEnable)
                {
                    Properties.Settings.Default.LastDayBright = GetDisplayBright();
                    Properties.Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// Returns false with value 0 when no sensor was found or no reading is available; the lux
        /// value is truncated to int.
        /// </summary>
        private bool GetSensorValue(out int value)
        {
            value = 0;

            if (!StaticDefine.SensorEnable) return false;
            // Obtain light sensor readings.
            LightSensorReading reading = _sensor.GetCurrentReading();
            if (reading == null) return false;
            value = (int)reading.IlluminanceInLux;
            return true;
        }

        /// <summary>
        /// Transitions are judged against the previous _currentMode, which is updated only at the
        /// end, so the three Set calls must run before that assignment.
        /// </summary>
        private void SwitchDayNight(DayNight mode)
        {
            if (!CheckProcessID()) return;
            
            SetKeyboardBacklit(mode);
            SetBrightness(mode);
            SetDisplayColorMsg(mode);

            // Tray feedback is given only when some effect is configured and the mode is manual or
            // timer; sensor switches change only the tooltip.
            if (Properties.Settings.Default.Effect != 0 ||
                Properties.Settings.Default.Inverted ||
                Properties.Settings.Default.BrightnessEnable ||
                Properties.Settings.Default.KeyboardBacklitEnable)
            {
                if ((Properties.Settings.Default.Mode == 0) || (Properties.Settings.Default.Mode == 2))
                {
                    if (mode != _currentMode)
                    {
                        // For re-display Icon
                        notifyIcon1.Visible = false;
                        notifyIcon1.Visible = true;
                    }

                    //Show balloon tip
                    if (mode == DayNight.DayMode && _currentMode == DayNight.NightMode)
                    {
                        // Day-on text also reports night off; night-on text stands alone.
                        notifyIcon1.BalloonTipText = Properties.Resources.DayMode + " " + Properties.Resources.On + " (" + Properties.Resources.NightMode + " " + Properties.Resources.Off + ")";
                        notifyIcon1.ShowBalloonTip(1500);
                    }
                    else if(mode == DayNight.NightMode && _currentMode == DayNight.DayMode)
                    {
                        notifyIcon1.BalloonTipText = Properties.Resources.NightMode + " " + Properties.Resources.On;
                        notifyIcon1.ShowBalloonTip(1500);
                    }
                }
            }
            // The tooltip always reflects the new mode.
            notifyIcon1.Text = (mode == DayNight.DayMode) ? Properties.Resources.DayMode : Properties.Resources.NightMode;
            _currentMode = mode;
        }

        /// <summary>
        /// Acts only on a day-night change, or on an enable toggle made while staying in night
        /// mode. Switching to night applies the custom RGB and brightness before passing false;
        /// switching to day, or disabling while in night, passes true.
        /// </summary>
        private void SetKeyboardBacklit(DayNight mode)
        {
            if (mode == DayNight.DayMode && _currentMode == DayNight.NightMode && Properties.Settings.Default.KeyboardBacklitEnable)
            {
                MiscFunc.SetKeyboardBacklightDayNight(true);
            }
            else if (mode == DayNight.NightMode && _currentMode == DayNight.DayMode && Properties.Settings.Default.KeyboardBacklitEnable)
            {
                MiscFunc.SetKeyboardBacklightRGB(Properties.Settings.Default.CustomRed, Properties.Settings.Default.CustomGreen, Properties.Settings.Default.CustomBlue);
                MiscFunc.SetKeyboardBacklightBrightness(Properties.Settings.Default.KeyboardBrightness);
                MiscFunc.SetKeyboardBacklightDayNight(false);
            }
            else if (mode == DayNight.NightMode && !_currentKeyboardBacklitEnable && Properties.Settings.Default.KeyboardBacklitEnable)
            {
                // Enabling the backlight while already in night applies the night colours, and the
                // snapshot records the toggle so it is acted on once.
                _currentKeyboardBacklitEnable = true;
                if (mode == DayNight.NightMode)
                {
                    MiscFunc.SetKeyboardBacklightRGB(Properties.Settings.Default.CustomRed, Properties.Settings.Default.CustomGreen, Properties.Settings.Default.CustomBlue);
                    MiscFunc.SetKeyboardBacklightBrightness(Properties.Settings.Default.KeyboardBrightness);
                    MiscFunc.SetKeyboardBacklightDayNight(false);
                }
            }
            else if (mode == DayNight.NightMode && _currentKeyboardBacklitEnable && !Properties.Settings.Default.KeyboardBacklitEnable)
            {
                // Disabling while in night returns the keyboard to the day setting.
                _currentKeyboardBacklitEnable = false;
                if (mode == DayNight.NightMode)
                {
                    MiscFunc.SetKeyboardBacklightDayNight(true);
                }
            }
        }

        /// <summary>
        /// Decides whether to set brightness and to what. Night to day restores LastDayBright, and
        /// day to day sets nothing. In night with dimming enabled, BrightnessNum is applied when
        /// arriving from day, right after dimming was enabled, or when it differs from the last
        /// applied value (30 applied, setting now 40). When dimming has just been disabled in
        /// night, day brightness is restored.
        /// </summary>
        private void SetBrightness(DayNight mode)
        {
            bool enable = false;
            int temp = Properties.Settings.Default.BrightnessNum;

            if (mode == DayNight.DayMode)
            {
                if (_currentMode == DayNight.NightMode)
                {
                    temp = Properties.Settings.Default.LastDayBright;
                    enable = true;
                }
            }
            else
            {
                if (Properties.Settings.Default.BrightnessEnable)
                {
                    if (_currentMode == DayNight.DayMode || !_currentBrightnessEnable || _nightModeBright != Properties.Settings.Default.BrightnessNum)
                    {
                        temp = Properties.Settings.Default.BrightnessNum;
                        _nightModeBright = temp;
                        enable = true;
                    }

                    _currentBrightnessEnable = true;
                }
                else
                {
                    if (_currentBrightnessEnable)
                    {
                        temp = Properties.Settings.Default.LastDayBright;
                        enable = true;
                    }

                    _currentBrightnessEnable = false;
                }
            }

            if (enable)
            {
                SetDisplayBright(temp);
            }
        }

        /// <summary>
        /// Reads Sensitive.ini from the executable's folder to derive SensorMin and SensorStep,
        /// splitting the range into 30 steps.
        /// </summary>
        private void SetSensorInit()
        {
            // This assumes the executable file name is exactly "BraveLia.exe", so the ini file is
            // looked for in the same folder.
            string SensitivePath = Assembly.GetExecutingAssembly().Location;
            SensitivePath = SensitivePath.Remove(SensitivePath.Length - "BraveLia.exe".Length);
            SensitivePath += "Sensitive.ini";
            
            int Val_Min = GetPrivateProfileInt("Sensitive", "Min", 0, SensitivePath);

            // A Min outside 1-991 keeps the existing settings, and so does a missing key, which
            // yields 0. At 991, Min + 9 reaches the 1000 cap exactly.
            if (Val_Min <= 0 || Val_Min > 991)
            {
                return;
            }

            int Val_Max = GetPrivateProfileInt("Sensitive", "Max", 0, SensitivePath);

            // Max is raised to at least Min + 9 and capped at 1000. For example, Min 100 and Max
            // 105 give Max 109 and a step of 9/30 = 0.3; Min 100 and Max 2000 give Max 1000 and a
            // step of 30.
            if ((Val_Min + (10 - 1)) > Val_Max)//最小10幅
            {
                Val_Max = Val_Min + 9;
            }
            else if (Val_Max > 1000)
            {
                Val_Max = 1000;
            }

            Properties.Settings.Default.SensorMin = Val_Min;
            Properties.Settings.Default.SensorStep = (Val_Max - Val_Min) / 30.0;

            Properties.Settings.Default.Save();
        }

        private void SetSensorOn(LightSensor sensor)
        {
            if (sensor == null || _isSensorCallbackRegistered)
            {
                return;
            }

            // Select a report interval that is both suitable for the purposes of the app and supported by the sensor.
            // This value will be used later to activate the sensor.
            sensor.ReportInterval = Math.Max(sensor.MinimumReportInterval, 1000);

            // Subscribing starts delivery at the interval set above, and the flag blocks a second
            // subscription.
            sensor.ReadingChanged += ReadingChangedEventHandler;
            _isSensorCallbackRegistered = true;
        }

        private void SetSensorOff(LightSensor sensor)
        {
            if (sensor == null || !_isSensorCallbackRegistered)
            {
                return;
            }

            // A ReportInterval of 0 returns the sensor to its default interval before the handler
            // is removed.
            sensor.ReportInterval = 0;
            sensor.ReadingChanged -= ReadingChangedEventHandler;
            _isSensorCallbackRegistered = false;
        }

        /// <summary>
        /// In night mode with dimming enabled, restores and returns the saved day brightness.
        /// Otherwise it returns the current display brightness without changing it.
        /// </summary>
        public int PushDefault()
        {
            if (_currentMode == DayNight.NightMode && Properties.Settings.Default.BrightnessEnable)
            {
                SetDisplayBright(Properties.Settings.Default.LastDayBright);
                return Properties.Settings.Default.LastDayBright;
            }
            else
            {
                return GetDisplayBright();
            }
        }

        /// <summary>
        /// True only when this process's session is the active console session, so a process in any
        /// other session skips display changes.
        /// </summary>
        private bool CheckProcessID()
        {
            UInt32 sessionId;
            bool result = false;
            ProcessIdToSessionId(GetCurrentProcessId(), out sessionId);
            if (sessionId == WTSGetActiveConsoleSessionId())
            {
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// The top nibble of the command selects a category handler. An unknown category only
        /// requests shutdown, and SendCommandForOtherProcess is then called for every non-zero
        /// command.
        /// </summary>
        private void CorrespondCommand(UInt32 command)
        {
            if (command == 0)
            {
                return;
            }

            switch (command & 0xF0000000)
            {
                case 0x10000000:
                    CorrespondCommand_Window(command);
                    break;
                case 0x20000000:
                    CorrespondCommand_Manual(command);
                    break;
                case 0x30000000:
                    CorrespondCommand_Sensor(command);
                    break;
                case 0x40000000:
                    CorrespondCommand_Timer(command);
                    break;
                case 0x50000000:
                    CorrespondCommand_Effect(command);
                    break;
                case 0x60000000:
                    CorrespondCommand_Brightness(command);
                    break;
                case 0x70000000:
                    CorrespondCommand_Keyboard(command);
                    break;
                default:
                    System.Windows.Application.Current.Shutdown();
                    break;
            }

            SendCommand sendCommand = new SendCommand();
            sendCommand.SendCommandForOtherProcess();
        }

        private void CorrespondCommand_Window(UInt32 command)
        {
            // 0x10000000 and 0x10000001 set ShowWindow. Only 0x10000001 keeps running, so the
            // constructor can call ReceiptCommand; other window commands request shutdown.
            if (command == 0x10000000 || command == 0x10000001)     // ComNo0x1x0000000
            {
                Properties.Settings.Default.ShowWindow = true;
                Properties.Settings.Default.Save();
            }

            if (command == 0x10000001)              // ComNo0x10x00001
            {
                return;
            }

            System.Windows.Application.Current.Shutdown();
        }

        private void CorrespondCommand_Manual(UInt32 command)
        {
            // 0x20000000 toggles Manual between 0 and 1 and selects manual mode, and 0x20000001
            // only selects manual mode. 0x20000002 and 0x20000003 set day or night without
            // changing Mode. Any other value shuts down without saving.
            switch (command)
            {
                case 0x20000000:
                    Properties.Settings.Default.Manual = Properties.Settings.Default.Manual == 0 ? 1 : 0;
                    Properties.Settings.Default.Mode = 0;
                    break;
                case 0x20000001:
                    Properties.Settings.Default.Mode = 0;
                    break;
                case 0x20000002:
                    Properties.Settings.Default.Manual = 0;
                    break;
                case 0x20000003:
                    Properties.Settings.Default.Manual = 1;
                    break;
                default:
                    System.Windows.Application.Current.Shutdown();
                    return;
            }
            Properties.Settings.Default.ResetWindow = true;
            Properties.Settings.Default.Save();
            System.Windows.Application.Current.Shutdown();
        }

        private void CorrespondCommand_Sensor(UInt32 command)
        {
            // 0x30000000 selects sensor mode. With bit 4 set, the low nibble 0-5 picks a fixed
            // SensorStep and is stored as SensorIndex. With bit 8 set, ThresholdNum becomes the
            // low nibble times 3, so 0x30000105 gives 15. Bit 4 is tested first.
            if (command == 0x30000000)
            {
                Properties.Settings.Default.Mode = 1;
            }
            else if (0x30000010 == (0x30000010 & command))
            {
                // Change the value of Sensor
                switch (0x0000000F & command)
                {
                    case 0x00000000:
                        Properties.Settings.Default.SensorStep = 0.3;
                        break;
                    case 0x00000001:
                        Properties.Settings.Default.SensorStep = 1.6333333333333333;
                        break;
                    case 0x00000002:
                        Properties.Settings.Default.SensorStep = 3.3;
                        break;
                    case 0x00000003:
                        Properties.Settings.Default.SensorStep = 4.966666666666667;
                        break;
                    case 0x00000004:
                        Properties.Settings.Default.SensorStep = 6.633333333333334;
                        break;
                    case 0x00000005:
                        Properties.Settings.Default.SensorStep = 8.3;
                        break;
                    default:
                        System.Windows.Application.Current.Shutdown();
                        return;
                }
                Properties.Settings.Default.SensorIndex = 0x0000000F & (int)command;
            }
            else if (0x30000100 == (0x30000100 & command))
            {
                Properties.Settings.Default.ThresholdNum = (0x0000000F & (int)command) * 3;
            }

            Properties.Settings.Default.ResetWindow = true;
            Properties.Settings.Default.Save();
            System.Windows.Application.Current.Shutdown();
        }

        private void CorrespondCommand_Timer(UInt32 command)
        {
            if (command == 0x41000000)
            {
                Properties.Settings.Default.Mode = 2;
            }
            else
            {
                // The start uses bits 20-23 for the hour, bits 12-15 adding 12 hours each, and
                // bits 16-19 counting quarter hours. The end uses bits 8-11, 0-3 and 4-7 the same
                // way. For example 0x40A21600 gives 22:30 to 06:00. Only 0x41000000 selects timer
                // mode.
                Properties.Settings.Default.HourFrom = (((int)command & 0x00F00000) >> 20) + ((((int)command & 0x0000F000) >> 12) * 12);
                Properties.Settings.Default.MinuteFrom = (((int)command & 0x000F0000) >> 16) * 15;
                Properties.Settings.Default.HourTo = (((int)command & 0x00000F00) >> 8) + (((int)command & 0x0000000F) * 12);
                Properties.Settings.Default.MinuteTo = (((int)command & 0x000000F0) >> 4) * 15;
            }

            Properties.Settings.Default.ResetWindow = true;
            Properties.Settings.Default.Save();
            System.Windows.Application.Current.Shutdown();
        }

        private void CorrespondCommand_Effect(UInt32 command)
        {
            // With bit 4 set, 0x50000010 turns inversion on unless Effect is 5 or 6, and
            // 0x50000011 turns it off. Otherwise the low nibble becomes Effect, and 5 or 6 clear
            // Inverted, matching SetDisplayColorMsg, which sends the same code for them either
            // way.
            if (0x50000010 == (command & 0x50000010))
            {
                if (command == 0x50000010 && Properties.Settings.Default.Effect != 5 && Properties.Settings.Default.Effect != 6)
                {
                    Properties.Settings.Default.Inverted = true;
                }
                else if(command == 0x50000011)
                {
                    Properties.Settings.Default.Inverted = false;
                }
            }
            else
            {
                Properties.Settings.Default.Effect = (int)command & 0xF;

                if (Properties.Settings.Default.Effect == 5 || Properties.Settings.Default.Effect == 6)
                {
                    Properties.Settings.Default.Inverted = false;
                }
            }

            Properties.Settings.Default.ResetWindow = true;
            Properties.Settings.Default.Save();
            System.Windows.Application.Current.Shutdown();
        }

        private void CorrespondCommand_Brightness(UInt32 command)
        {
            // With bit 4 set, only 0x60000011 enables night dimming and any other such value
            // disables it. Otherwise BrightnessNum is the low nibble times 10, so 0x60000007 gives
            // 70.
            if(0x60000010 == (0x60000010 & command))
            {
                Properties.Settings.Default.BrightnessEnable = command == 0x60000011? true: false;
            }
            else
            {
                Properties.Settings.Default.BrightnessNum = ((int)command & 0xF) * 10;
            }

            Properties.Settings.Default.ResetWindow = true;
            Properties.Settings.Default.Save();
            System.Windows.Application.Current.Shutdown();
        }

        private void CorrespondCommand_Keyboard(UInt32 command)
        {
            // Bit 4 sets backlight enable, on only for 0x70000011, and bit 8 stores and applies
            // the brightness from the low nibble. Otherwise the low nibble 0-3 picks red, green,
            // blue or white, which is stored as KeyboardColor and applied at once.
            if (0x70000010 == (0x70000010 & command))
            {
                Properties.Settings.Default.KeyboardBacklitEnable = command == 0x70000011 ? true : false;
            }
            else if (0x70000100 == (0x70000100 & command))
            {
                Properties.Settings.Default.KeyboardBrightness = (0xF & (int)command);
                MiscFunc.SetKeyboardBacklightBrightness(Properties.Settings.Default.KeyboardBrightness);
            }
            else
            {
                switch ((int)command & 0xF)
                {
                    case 0:
                        Properties.Settings.Default.CustomRed   = 0xFF;
                        Properties.Settings.Default.CustomGreen = 0;
                        Properties.Settings.Default.CustomBlue  = 0;
                        break;
                    case 1:
                        Properties.Settings.Default.CustomRed   = 0;
                        Properties.Settings.Default.CustomGreen = 0xFF;
                        Properties.Settings.Default.CustomBlue  = 0;
                        break;
                    case 2:
                        Properties.Settings.Default.CustomRed   = 0;
                        Properties.Settings.Default.CustomGreen = 0;
                        Properties.Settings.Default.CustomBlue  = 0xFF;
                        break;
                    case 3:
                        Properties.Settings.Default.CustomRed   = 0xFF;
                        Properties.Settings.Default.CustomGreen = 0xFF;
                        Properties.Settings.Default.CustomBlue  = 0xFF;
                        break;
                    default:
                        System.Windows.Application.Current.Shutdown();
                        return;
                }
                Properties.Settings.Default.KeyboardColor = 0xF & (int)command;
                MiscFunc.SetKeyboardBacklightRGB(Properties.Settings.Default.CustomRed, Properties.Settings.Default.CustomGreen, Properties.Settings.Default.CustomBlue);
            }

            Properties.Settings.Default.ResetWindow = true;
            Properties.Settings.Default.Save();
            System.Windows.Application.Current.Shutdown();
        }
        /// <summary>
        /// Re-runs the mode load, and is ignored until Init has finished.
        /// </summary>
        public void OnDisplayOn()
        {
            if (_initFinish)
            {
                ReloadSettingWindow();
            }
        }
        private void ChangeValueEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Blocks re-entry. Because ReloadSettingWindow is async void, the flag covers only its
            // synchronous part and clears at the first await in sensor mode.
            if (!_eventHandling)
            {
                _eventHandling = true;
                ReloadSettingWindow();
                _eventHandling = false;
            }
        }

        private void TimeChangedEventHadler(object sender, EventArgs e)
        {
            // In timer mode the schedule is re-aligned to the new clock before the mode is
            // re-evaluated.
            if (Properties.Settings.Default.Mode == 2)
            {
                _timer.Stop();
                _timer.Interval = GetFirstInterval();
                _timer.Start();
            }

            ReloadCurrentMode();
        }

        /// <summary>
        /// Re-derives the mode without touching sensor registration or the timer. Unlike
        /// ReloadSettingWindow, a null sensor check or an unknown Mode falls back to DayMode.
        /// </summary>
        private async void ReloadCurrentMode()
        {
            if (!CheckProcessID()) return;

            DayNight nextMode = DayNight.DayMode;
            switch (Properties.Settings.Default.Mode)
            {
                case 0: // Manual
                    nextMode = (DayNight)Properties.Settings.Default.Manual;
                    break;
                case 1: // Sensor
                    DayNight? tempMode = await CheckSensorDayNight();
                    if (tempMode != null)
                    {
                        nextMode = (DayNight)tempMode;
                    }
                    break;
                case 2: // Timer
                    nextMode = CheckTimerDayNight();
                    break;
                default:
                    break;
            }
            SwitchDayNight(nextMode);
        }

        /// <summary>
        /// Milliseconds until the next quarter hour. At 10:07:30.250 the target is 10:15 and the
        /// difference is 7:29.750, giving (7*60+29)*1000+750 = 449750. Minutes 46-59 reach the next
        /// hour as 10:45 plus 15 minutes. On a quarter-hour minute it returns 1, so the tick fires
        /// almost at once.
        /// </summary>
        private double GetFirstInterval()
        {
            DateTime CurrentTime = DateTime.Now;

            if ((0 == CurrentTime.Minute) || (15 == CurrentTime.Minute) || (30 == CurrentTime.Minute) || (45 == CurrentTime.Minute))
            {
                return 1;
            }
            else if ((0 < CurrentTime.Minute) && (15 > CurrentTime.Minute))
            {
                TimeSpan diff = new DateTime(CurrentTime.Year, CurrentTime.Month, CurrentTime.Day, CurrentTime.Hour, 15, 0, 0) - CurrentTime;
                return (diff.Minutes * 60 + diff.Seconds) * 1E3 + diff.Milliseconds;
            }
            else if ((15 < CurrentTime.Minute) && (30 > CurrentTime.Minute))
            {
                TimeSpan diff = new DateTime(CurrentTime.Year, CurrentTime.Month, CurrentTime.Day, CurrentTime.Hour, 30, 0, 0) - CurrentTime;
                return (diff.Minutes * 60 + diff.Seconds) * 1E3 + diff.Milliseconds;
            }
            else if ((30 < CurrentTime.Minute) && (45 > CurrentTime.Minute))
            {
                TimeSpan diff = new DateTime(CurrentTime.Year, CurrentTime.Month, CurrentTime.Day, CurrentTime.Hour, 45, 0, 0) - CurrentTime;
                return (diff.Minutes * 60 + diff.Seconds) * 1E3 + diff.Milliseconds;
            }
            else
            {
                DateTime temp = new DateTime(CurrentTime.Year, CurrentTime.Month, CurrentTime.Day, CurrentTime.Hour, 45, 0, 0);
                TimeSpan diff = temp.AddMinutes(15) - CurrentTime;
                return (diff.Minutes * 60 + diff.Seconds) * 1E3 + diff.Milliseconds;
            }
        }

        //★Protected method======================================================================
        protected override void Dispose(bool disposing)
        {
            // Clean up any components being used.
            if (disposing && (components != null))
            {
                // Disposing the container also disposes the notify icon and menu created with it.
                components.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
