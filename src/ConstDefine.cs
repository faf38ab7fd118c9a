/*
 * Holds fixed defaults: keyboard backlight brightness 4 and a timer event interval of 500.
 */
namespace DayNightMode
{
    class ConstDefine
    {
        //キーボードバックライトのデフォルト値
        public static int DefaultKeyboardBrightness { get; } = 4;
        // タイマー機能のイベントの間隔
        public static int TimerEventInterval { get; } = 500;
    }
}
