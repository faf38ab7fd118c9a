/*
 * Defines the words the command line accepts and the uint codes ConvertArgToNum turns them into.
 * Each code keeps its category in the top hex digit (1 window, 2 Manual, 3 Sensor, 4 Timer, 5
 * Effect, 6 Brightness, 7 Keyboard) and its variant in the low bits; 0 means no arguments and
 * 0xF0000000 means an unrecognised one. ArgNum pairs a word with its code for the lookups in
 * SearchArgArray.
 */
namespace DayNightMode
{
    class CommandLine
    {
        // 引数種類と番号の対応一覧
        public const uint Num_None                      = 0x00000000;       // 引数がない場合
        /// <summary>
        /// Each category base equals its first variant (Num_Window equals Num_ShowWindow,
        /// Num_Manual equals Num_ManualChange, and so on), so OR-ing a base with a variant of the
        /// same category returns the variant unchanged.
        /// </summary>
        public const uint Num_Window                    = 0x10000000;
        public const uint Num_ShowWindow                = 0x10000000;
        public const uint Num_ShowWindow_Boot           = 0x10000001;       // OSからの自動起動時の引数を種類で使えるように
        public const uint Num_Manual                    = 0x20000000;
        public const uint Num_ManualChange              = 0x20000000;
        public const uint Num_ManualEnable              = 0x20000001;
        public const uint Num_ManualDay                 = 0x20000002;
        public const uint Num_ManualNight               = 0x20000003;
        public const uint Num_Sensor                    = 0x30000000;
        public const uint Num_SensorEnable              = 0x30000000;
        /// <summary>
        /// Base for Sensor Max: offsets 0 to 5 stand for 10, 50, 100, 150, 200 and 250, giving
        /// 0x30000010 to 0x30000015.
        /// </summary>
        public const uint Num_SensorMax                 = 0x30000010;
        /// <summary>
        /// Base for the current sensor level: adding 0 to 10 gives 0x30000100 to 0x3000010A, clear
        /// of the Max range.
        /// </summary>
        public const uint Num_SensorNow                 = 0x30000100;
        public const uint Num_Timer                     = 0x40000000;
        /// <summary>
        /// Encoded timer times never set bit 24, because their day hour is at most 11 in bits
        /// 20–23, so this value cannot collide with them.
        /// </summary>
        public const uint Num_TimerEnable               = 0x41000000;
        public const uint Num_Effect                    = 0x50000000;
        public const uint Num_EffectNormal              = 0x50000000;
        public const uint Num_EffectGray                = 0x50000001;
        public const uint Num_EffectGreen               = 0x50000002;
        public const uint Num_EffectOrange              = 0x50000003;
        public const uint Num_EffectRed                 = 0x50000004;
        public const uint Num_EffectBlue20              = 0x50000005;
        public const uint Num_EffectBlue40              = 0x50000006;
        public const uint Num_EffectInverted            = 0x50000010;
        public const uint Num_EffectNotInverted         = 0x50000011;
        public const uint Num_Brightness                = 0x60000000;
        /// <summary>
        /// Numeric brightness codes stop at 0x6000000A, so these 0x10 and 0x11 values cannot
        /// collide with them.
        /// </summary>
        public const uint Num_BrightnessDisable         = 0x60000010;
        public const uint Num_BrightnessEnable          = 0x60000011;
        public const uint Num_Keyboard                  = 0x70000000;
        public const uint Num_KeyboardRed               = 0x70000000;
        public const uint Num_KeyboardGreen             = 0x70000001;
        public const uint Num_KeyboardBlue              = 0x70000002;
        public const uint Num_KeyboardWhite             = 0x70000003;
        public const uint Num_KeyboardDisable           = 0x70000010;
        public const uint Num_KeyboardEnable            = 0x70000011;
        /// <summary>
        /// Adding a keyboard brightness level from 0 to 4 gives 0x70000100 to 0x70000104.
        /// </summary>
        public const uint Num_KeyboardBrightness        = 0x70000100;
        public const uint Num_Unknown                   = 0xF0000000;       // Num_None以外は、ここに載る方法は絶対にないので、あり得ない値を。
                                                                            // かつ、他で使っていない値もしくは、同じ種類でシフトしたら判別できる値も。


        // アプリケーション用プロトコル、引数の先頭の文字列
        public static readonly string Protocol                          = "lorvolin-pc-daynightmode";
        /// <summary>
        /// ConvertArgToNum compares the whole first argument to this. Only the bare prefix with its
        /// colon maps to Num_ShowWindow_Boot, not a prefix followed by a command.
        /// </summary>
        public static readonly string ProtocolC                         = Protocol + ":";        // 先頭の文字列 + splitChar で判定するための定数

        // 引数
        public static readonly string ShowWindow                        = "ShowWindow";
        public static readonly string ManualChange                      = "Manual_Change";
        public static readonly string Manual                            = "Manual";
        public static readonly string ManualDay                         = "Day";
        public static readonly string ManualNight                       = "Night";
        public static readonly string Sensor                            = "Sensor";
        public static readonly string Sensor_Max                        = "Max";
        public static readonly string Timer                             = "Timer";
        public static readonly string Effect                            = "Effect";
        public static readonly string EffectNormal                      = "Normal";
        public static readonly string EffectGray                        = "Gray";
        public static readonly string EffectGreen                       = "Green";
        public static readonly string EffectOrange                      = "Orange";
        public static readonly string EffectRed                         = "Red";
        public static readonly string EffectBlue20                      = "Blue-20";
        public static readonly string EffectBlue40                      = "Blue-40";
        public static readonly string EffectInverted                    = "Inverted";
        public static readonly string EffectNotInverted                 = "NotInverted";
        public static readonly string Brightness                        = "Brightness";
        /// <summary>
        /// Enable, Disable, Red, Green and Brightness are shared by several categories. This works
        /// because each helper searches only its own category's words, after the first word has
        /// already chosen the category.
        /// </summary>
        public static readonly string BrightnessEnable                  = "Enable";
        public static readonly string BrightnessDisable                 = "Disable";
        public static readonly string Keyboard                          = "Keyboard";
        public static readonly string KeyboardRed                       = "Red";
        public static readonly string KeyboardGreen                     = "Green";
        public static readonly string KeyboardBlue                      = "Blue";
        public static readonly string KeyboardWhite                     = "White";
        public static readonly string KeyboardDisable                   = "Disable";
        public static readonly string KeyboardEnable                    = "Enable";
        public static readonly string KeyboardBrightness                = "Brightness";
    }

    /// <summary>
    /// Pairs a command word with its code; SearchArgArray returns the Num of the first entry whose
    /// Arg matches.
    /// </summary>
    class ArgNum
    {
        public string Arg;
        public uint Num;
        public ArgNum(string arg, uint num)
        {
            Arg = arg;
            Num = num;
        }
    }
}
