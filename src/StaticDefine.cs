/*
 * Holds process-wide static state shared between classes: the main window (null until created, and
 * checked for null by GetDevice before use), its display flag, sensor presence and type, display
 * brightness and the latest sensor reading.
 */
namespace DayNightMode
{
    class StaticDefine
    {
        public static MainWindow Win { get; set; } = null;                  //メインウィンドウ
        public static bool DispWindow { get; set; } = false;                //メインウィンドウの表示状態
        public static bool SensorEnable { get; set; } = true;               //照度センサーの有無
        public static bool FM182Sensor { get; set; } = true;                //照度センサーの種類
        public static int DisplayLight { get; set; } = 0;                   //表示輝度
        public static int SensorReading { get; set; } = 0;                  //照度センサーの値（0～10）
    }
}
