/*
 * Reads and writes values of one INI file through the kernel32 private-profile functions. A value
 * that starts or ends with a space gets quoted so the space survives a write and a later read.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DllMstrSysMan
{
    class IniFile
    {
       public string path;

       [DllImport("kernel32")]

       private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
       [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
       private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

       public IniFile(string INIPath)
       {
          path = INIPath;
       }

       public void IniWriteValue(string Section, string Key, string Value)
       {
           // Example: " abc " is stored as "' abc '". IniReadValue removes a quote only when it
           // sits next to a space, so it returns " abc ".
           if (Value.Length > 0)
           {
               if (Value.Substring(0, 1) == " ")
               {
                   Value = "'" + Value;
               }
           }
           if (Value.Length > 0)
           {
               if (Value.Substring(Value.Length - 1, 1) == " ")
               {
                   Value += "'";
               }
           }

           WritePrivateProfileString(Section, Key, Value, path);
       }

       public string IniReadValue(string Section, string Key)
       {
           StringBuilder temp = new StringBuilder(255);
           // A missing key reads as the text "fail", and longer values are cut to fit the
           // 255-character buffer.
           GetPrivateProfileString(Section, Key, "fail", temp, 255, path);
           String strValue = temp.ToString();
           if (strValue.Length > 1)
           {
               if (strValue.Substring(0, 2) == "' ")
               {
                   strValue = strValue.Substring(1, strValue.Length - 1);
               }
           }
           if (strValue.Length > 1)
           {
               if (strValue.Substring(strValue.Length - 2, 2) == " '")
               {
                   strValue = strValue.Substring(0, strValue.Length - 1);
               }
           }

           return strValue;
       }

  }
}
