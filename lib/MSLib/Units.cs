using System;
using Microsoft.Win32;

namespace MSLib.Units
{
    public class NVRUtil
    {
        public const string REGISTRY_KEY = @"SOFTWARE\DllMstrSysMan\DeviceID";

        /// <summary>The device id registered for a model name, or -1 when the model has none.</summary>
        public static int GetDeviceIDFromREG(string strModelName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REGISTRY_KEY))
            {
                object value = key == null ? null : key.GetValue(strModelName);
                return value == null ? -1 : Convert.ToInt32(value);
            }
        }
    }
}
