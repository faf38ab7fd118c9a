namespace DayNightMode
{
    /// <summary>
    /// Keyboard backlight kinds that MiscFunc.CheckKeyboardBacklight decodes.
    /// </summary>
    public enum KeyboardDock
    {
        Other,
        Undock,
        No_LED,
        Single_LED,
        RGB_LED
    }
}
