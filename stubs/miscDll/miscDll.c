/*
 * Stand-in for miscDll.dll, the Lorvolin PC's keyboard-backlight controller library (a device,
 * the maker's, not to be had). It exports the four functions MiscFunc calls and keeps in memory
 * what MiscFunc reads back; it drives no keyboard. The keyboard kind that command 0x00 reports is
 * named by the environment variable MISCDLL_KEYBOARD: RGB_LED (also when unset), Single_LED,
 * No_LED or Undock.
 */
#include <stdlib.h>
#include <string.h>

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#else
#define EXPORT
#define __cdecl
#endif

/* High nibble: colour table; low nibble: brightness code (3 is the brightest, 4 is off). */
static unsigned int brightness_byte = 0x03;
static unsigned int night = 0;
static unsigned int rgb_table[16];

/* EXDat2 of command 0x00, in the bits MiscFunc.CheckKeyboardBacklight decodes. */
static unsigned int keyboard_kind(void)
{
    const char *kind = getenv("MISCDLL_KEYBOARD");
    if (kind != NULL && strcmp(kind, "Single_LED") == 0) return 0x40;
    if (kind != NULL && strcmp(kind, "No_LED") == 0) return 0x20;
    if (kind != NULL && strcmp(kind, "Undock") == 0) return 0x00;
    return 0x60; /* RGB_LED */
}

/* The answer carries EXDat2 in bits 8-15. */
EXPORT unsigned int __cdecl misc_RGBKeybordECCall(unsigned int bEXDat2, unsigned int bEXDat3)
{
    switch (bEXDat2)
    {
    case 0x00:
        return keyboard_kind() << 8;
    case 0x31:
        night = bEXDat3 & 0xFF;
        return 0;
    case 0x32:
        return brightness_byte << 8;
    case 0x33:
        brightness_byte = bEXDat3 & 0xFF;
        return 0;
    default:
        return 0;
    }
}

/* Returns the table's colour as 0x00RRGGBB. */
EXPORT unsigned int __cdecl misc_RGBKeybordGetRGB(unsigned int table)
{
    return rgb_table[table & 0x0F];
}

EXPORT void __cdecl misc_RGBKeybordSetRGB(unsigned int Red, unsigned int Green, unsigned int Blue, int table)
{
    rgb_table[table & 0x0F] = ((Red & 0xFF) << 16) | ((Green & 0xFF) << 8) | (Blue & 0xFF);
}

/* A 4-byte BOOL: true when name is this machine's name (COMPUTERNAME). */
EXPORT int __cdecl misc_CheckComputerName(const char *name)
{
    const char *computer = getenv("COMPUTERNAME");
    return computer != NULL && name != NULL && strcmp(name, computer) == 0;
}
