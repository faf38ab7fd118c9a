using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace DayNightMode
{
    /// <summary>
    /// The settings window. Its controls are bound to Properties.Settings.Default, so a change
    /// takes effect at once through NotifyIconWrapper.ChangeValueEventHandler.
    /// </summary>
    public partial class MainWindow : Window
    {
        public BindList _bindList = new BindList();
        private readonly NotifyIconWrapper _notifyIconWrapper;

        public MainWindow(NotifyIconWrapper notifyIconWrapper)
        {
            _notifyIconWrapper = notifyIconWrapper;
            DataContext = _bindList;
            InitializeComponent();

            HourFromBox.ItemsSource = HourToBox.ItemsSource = Enumerable.Range(0, 24).ToArray();
            MinuteFromBox.ItemsSource = MinuteToBox.ItemsSource = new[] { 0, 15, 30, 45 };

            Loaded += (s, e) =>
            {
                ChangeWindowbyCommand();
                Properties.Settings.Default.PropertyChanged += Settings_PropertyChanged;
                // Subscribed once the items are in, so only the user's pick is handled, not a
                // value that the binding brings in (ReceiptCommand's Reload).
                SensorIndexBox.SourceUpdated += SensorIndexBox_SourceUpdated;
                KeyboardColorBox.SourceUpdated += KeyboardColorBox_SourceUpdated;
            };
            Closed += (s, e) =>
            {
                Properties.Settings.Default.PropertyChanged -= Settings_PropertyChanged;
                Properties.Settings.Default.Save();
                StaticDefine.DispWindow = false;
            };
        }

        /// <summary>
        /// Enables the controls that the current Mode, Effect and keyboard setting allow.
        /// </summary>
        public void ChangeWindowbyCommand()
        {
            _bindList.SensorModeOn.Value = Properties.Settings.Default.Mode == 1;
            _bindList.TimerModeOn.Value = Properties.Settings.Default.Mode == 2;
            // Effects 5 and 6 are never inverted.
            _bindList.EffectOn.Value = Properties.Settings.Default.Effect != 5 && Properties.Settings.Default.Effect != 6;
            _bindList.KeyboardOn.Value = Properties.Settings.Default.KeyboardBacklitEnable;
        }

        /// <summary>
        /// Lets the dispatcher run the work that is pending at Background priority and above.
        /// </summary>
        public void DoEvents()
        {
            var frame = new DispatcherFrame();
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(f =>
            {
                ((DispatcherFrame)f).Continue = false;
                return null;
            }), frame);
            Dispatcher.PushFrame(frame);
        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Mode":
                case "Effect":
                case "KeyboardBacklitEnable":
                    ChangeWindowbyCommand();
                    break;
                case "KeyboardBrightness":
                    MiscFunc.SetKeyboardBacklightBrightness(Properties.Settings.Default.KeyboardBrightness);
                    break;
                case "CustomRed":
                case "CustomGreen":
                case "CustomBlue":
                    MiscFunc.SetKeyboardBacklightRGB(Properties.Settings.Default.CustomRed, Properties.Settings.Default.CustomGreen, Properties.Settings.Default.CustomBlue);
                    break;
            }
        }

        /// <summary>
        /// Sets the step that the command "Sensor Max" gives the picked maximum (Min 1, 30 steps).
        /// </summary>
        private void SensorIndexBox_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            int[] sensorMax = { 10, 50, 100, 150, 200, 250 };
            Properties.Settings.Default.SensorStep = (sensorMax[Properties.Settings.Default.SensorIndex] - 1) / 30.0;
        }

        /// <summary>
        /// Sets the colour that the command "Keyboard" gives the pick: red, green, blue or white.
        /// </summary>
        private void KeyboardColorBox_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            int color = Properties.Settings.Default.KeyboardColor;
            Properties.Settings.Default.CustomRed = color == 0 || color == 3 ? 0xFFu : 0u;
            Properties.Settings.Default.CustomGreen = color == 1 || color == 3 ? 0xFFu : 0u;
            Properties.Settings.Default.CustomBlue = color == 2 || color == 3 ? 0xFFu : 0u;
        }

        private void DefaultButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.BrightnessNum = _notifyIconWrapper.PushDefault();
        }
    }
}
