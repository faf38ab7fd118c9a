// Stand-in for the Windows Runtime ambient light sensor API (Windows.Devices.Sensors), which no
// reachable package serves. Only the members BraveLia calls are here. The sensor is a plain text
// file, LightSensor.txt, beside the program, holding the illuminance in lux (for example "120");
// without that file there is no sensor.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Windows.Foundation;

namespace Windows.Devices.Sensors
{
    public sealed class LightSensor
    {
        private readonly string _path;
        private readonly Timer _timer;
        private uint _reportInterval;
        private float? _lastLux;
        private TypedEventHandler<LightSensor, LightSensorReadingChangedEventArgs> _readingChanged;

        private LightSensor(string path)
        {
            _path = path;
            _timer = new Timer(Poll);
        }

        /// <summary>Returns the sensor, or null when LightSensor.txt is absent.</summary>
        public static LightSensor GetDefault()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LightSensor.txt");
            return File.Exists(path) ? new LightSensor(path) : null;
        }

        /// <summary>The shortest polling interval of the file, in milliseconds.</summary>
        public uint MinimumReportInterval => 100;

        /// <summary>Polling interval in milliseconds; 0 stops the polling.</summary>
        public uint ReportInterval
        {
            get { return _reportInterval; }
            set { _reportInterval = value; UpdateTimer(); }
        }

        /// <summary>Raised, while ReportInterval is not 0, when the value in the file changed.</summary>
        public event TypedEventHandler<LightSensor, LightSensorReadingChangedEventArgs> ReadingChanged
        {
            add { _readingChanged += value; UpdateTimer(); }
            remove { _readingChanged -= value; UpdateTimer(); }
        }

        /// <summary>Reads the file; null when it holds no number or cannot be read.</summary>
        public LightSensorReading GetCurrentReading()
        {
            try
            {
                if (float.TryParse(File.ReadAllText(_path).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float lux))
                {
                    return new LightSensorReading(lux);
                }
            }
            catch (IOException) { }
            return null;
        }

        private void UpdateTimer()
        {
            if (_reportInterval != 0 && _readingChanged != null)
            {
                _timer.Change(_reportInterval, _reportInterval);
            }
            else
            {
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        private void Poll(object state)
        {
            float? lux = GetCurrentReading()?.IlluminanceInLux;
            if (lux == null || lux == _lastLux)
            {
                return;
            }
            _lastLux = lux;
            _readingChanged?.Invoke(this, new LightSensorReadingChangedEventArgs());
        }
    }

    public sealed class LightSensorReading
    {
        internal LightSensorReading(float lux)
        {
            IlluminanceInLux = lux;
        }

        public float IlluminanceInLux { get; }
    }

    public sealed class LightSensorReadingChangedEventArgs
    {
    }
}

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}
