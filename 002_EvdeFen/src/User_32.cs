/*
 * Declares P/Invoke signatures for the Win32 EnumDisplaySettings and ChangeDisplaySettings
 * functions, with their flag and return constants. Passing ENUM_CURRENT_SETTINGS as modeNum reads
 * the current mode; CDS_TEST checks a mode without applying it; ChangeDisplaySettings returns one
 * of the DISP_CHANGE codes.
 */
using System.Runtime.InteropServices;

public class User_32 {
    // For use with EnumDisplaySettings
    public const int ENUM_CURRENT_SETTINGS = -1;

    // For use with ChangeDisplaySettings
    public const int CDS_UPDATEREGISTRY = 0x01;
    public const int CDS_TEST = 0x02;
    public const int DISP_CHANGE_SUCCESSFUL = 0;
    public const int DISP_CHANGE_RESTART = 1;
    public const int DISP_CHANGE_FAILED = -1;


    // Use For EnumDisplaySettings
    [DllImport("user32.dll")]
    public static extern int EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE1 devMode);

    // Use For ChangeDisplaySettings
    [DllImport("user32.dll")]
    public static extern int ChangeDisplaySettings(ref DEVMODE1 devMode, int flags);

}
