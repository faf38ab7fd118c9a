/*
 * Wraps native keyboard-backlight calls from miscDll.dll. Most methods go through one two-argument
 * call whose uint reply is split into bytes by the GetEXDat helpers. Brightness and colour-table
 * selection share byte 2 of the 0x32 reply: the low nibble holds brightness and the high nibble
 * holds the table index. The brightness and RGB getters first check the cached dock type in
 * StaticDefine.Win._bindList before querying.
 */
using System.Runtime.InteropServices;

namespace DayNightMode
{
    class MiscFunc
    {
        [DllImport("miscDll.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint misc_RGBKeybordECCall(uint bEXDat2, uint bEXDat3);
        [DllImport("miscDll.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint misc_RGBKeybordGetRGB(uint table);
        [DllImport("miscDll.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void misc_RGBKeybordSetRGB(uint Red, uint Green, uint Blue, int table);

        [DllImport("miscDll.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool misc_CheckComputerName(char[] name);

        public static void InitializeKeyboardBacklight()
        {
            // Runs the 0x1C call first, then sets the default brightness, then day mode.
            misc_RGBKeybordECCall(0x1C, 0x04);
            SetKeyboardBacklightBrightness(ConstDefine.DefaultKeyboardBrightness);
            SetKeyboardBacklightDayNight(true);
        }

        public static KeyboardDock CheckKeyboardBacklight()
        {
            var keyboarddock = KeyboardDock.Other;

            var ret = misc_RGBKeybordECCall(0x00, 0x00);
            var EXDat2 = GetEXDat2(ret);

            // An exact reply of 0xFF000000 returns Other before any bits are examined.
            if(0xFF00_0000 == ret)
            {
                return KeyboardDock.Other;
            }

            // Bit 0x10 of byte 2 means RGB_LED regardless of the 0x60 bits.
            if((EXDat2 & 0x10) != 0)
            {
                keyboarddock = KeyboardDock.RGB_LED;
            }
            else
            {
                // The two bits at 0x60 of byte 2 choose the dock type.
                switch(EXDat2 & 0x60)
                {
                    case 0x00:
                        keyboarddock = KeyboardDock.Undock;
                        break;
                    case 0x20:
                        keyboarddock = KeyboardDock.No_LED;
                        break;
                    case 0x40:
                        keyboarddock = KeyboardDock.Single_LED;
                        break;
                    case 0x60:
                        keyboarddock = KeyboardDock.RGB_LED;
                        break;
                    default:
                        keyboarddock = KeyboardDock.Other;
                        break;
                }
            }
            return keyboarddock;
        }


        public static void SetKeyboardBacklightDayNight(bool day)
        {
            if(day)
            {
                _ = misc_RGBKeybordECCall(0x31, 0x00);
            }
            else
            {
                _ = misc_RGBKeybordECCall(0x31, 0x01);
            }
        }

        public static int GetKeyboardBacklightBrightness()
        {
            // Returns 0 unless the cached dock type is RGB_LED or Single_LED.
            if((KeyboardDock.RGB_LED == StaticDefine.Win._bindList.KeybaordBacklight.Value) || (KeyboardDock.Single_LED == StaticDefine.Win._bindList.KeybaordBacklight.Value))
            {
                var EXDat2 = GetEXDat2(misc_RGBKeybordECCall(0x32, 0x00));

                // A raw low nibble of 4 maps to brightness 0, and any other value maps to raw+1.
                // For example, raw 0 gives 1 and raw 2 gives 3.
                EXDat2 = ((EXDat2 & 0x0F) == 4) ? 0 : (EXDat2 & 0x0F) + 1;

                return EXDat2;
            }

            return 0;
        }

        public static void SetKeyboardBacklightBrightness(int brightness)
        {
            // Inverse of the getter's mapping: brightness 0 gives 4, and brightness 3 gives 2.
            var cs = (brightness == 0) ? 4 : brightness - 1;
            var EXDat2 = GetEXDat2(misc_RGBKeybordECCall(0x32, 0x00));
            // Keeps the high nibble (colour table) and replaces only the low nibble. For example,
            // byte 0x52 with brightness 1 becomes 0x50.
            EXDat2 = (EXDat2 & 0xF0) | cs;
            _ = misc_RGBKeybordECCall(0x33, (uint)EXDat2);
        }

        public static uint GetKeyboardBacklightRGB()
        {
            if(KeyboardDock.RGB_LED == StaticDefine.Win._bindList.KeybaordBacklight.Value)
            {
                // The high nibble of byte 2 is the table index, so 0x52 selects table 5. Non-RGB
                // keyboards get 0xFF000000.
                return misc_RGBKeybordGetRGB((uint)((GetEXDat2(misc_RGBKeybordECCall(0x32, 0x00)) & 0xF0) >> 4));
            }
            else
            {
                return 0xFF00_0000;
            }
        }

        public static void SetKeyboardBacklightRGB(uint red, uint green, uint blue)
        {
            // Writes to the same table index the getter reads, with no dock-type check.
            var RGBColorTable = (GetEXDat2(misc_RGBKeybordECCall(0x32, 0x00)) & 0xF0) >> 4;
            misc_RGBKeybordSetRGB(red, green, blue, RGBColorTable);
        }

        public static bool CheckFM182()
        {
            // The native side receives a null-terminated char array.
            return misc_CheckComputerName("FZ55\0".ToCharArray());
        }

        /// <summary>
        /// Reply bytes: for 0x00AB1234, byte 1 is 0x34, byte 2 is 0x12, and byte 3 is 0xAB.
        /// </summary>
        private static int GetEXDat1(uint EXDat) => (int)(EXDat & 0xFF);
        private static int GetEXDat2(uint EXDat) => ((int)(EXDat & 0xFF00) >> 8);
        private static int GetEXDat3(uint EXDat) => ((int)(EXDat & 0xFF0000) >> 16);
    }
}
