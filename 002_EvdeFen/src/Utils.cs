using System;
using System.IO;

namespace EvdeFen
{
    public class Utils
    {
        /// <summary>
        /// The folder of the running program, ending in a separator so that callers can append
        /// file and folder names.
        /// </summary>
        public static string GetAppPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
        }

        public static int GetInt(string s)
        {
            return int.Parse(s);
        }
    }
}
