/*
 * Returns the part of the current Windows account name after the backslash, so "DOMAIN\name" gives
 * "name"; a name without a backslash throws.
 */
using System;
using Microsoft.Win32;
using System.Security.Principal;

namespace EvdeFen
{
    public class SystemUtils
    {
        public static String GetWindowsUsername()
        {
            return WindowsIdentity.GetCurrent().Name.Split(new char[] { '\\' })[1];
        }
    }
}
