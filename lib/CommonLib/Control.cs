/*
 * Defines the licence and log records and NVRUtil, a static helper used across the services: it
 * appends log lines under the data folder, converts between DateTime and Unix seconds, converts
 * OIDs between bytes and hex text, and reads the version and the model name. Every log call goes
 * through one private writer. That writer serializes appends with a shared lock and tags each line
 * with the name given to SetServiceName, which stays empty until SetServiceName is called.
 */
using System;
using System.Collections.Generic;
using MSLib.MSInfo;

namespace CommonLib.Control
{
    public class License : BaseObj
    {
        public int m_nChannel;
        public LICENSE_TYPE m_nLicenseType;
        public string m_strKeyID;
    }

    public class Log : BaseObj
    {
        public DateTime m_nEndTime;
        public DateTime m_nStartTime;
        public DateTime m_nTime;
        /// <summary>
        /// Declared with new, so code that reads m_nType through a BaseObj reference sees the
        /// inherited field, not this LOG_TYPE one.
        /// </summary>
        public new LOG_TYPE m_nType;
        public string m_strDescription = "";
        public string m_strUser;
        public string m_strWhat = "";
    }

    public class NVRUtil
    {
        public const int DEBUG_ERROR = 1;
        public const int DEBUG_DEBUG = 3;
        public const ushort COM_MAJOR_VERSION = 1;
        public const ushort COM_MINOR_VERSION = 0;
        public const string REGISTRY_KEY = @"SOFTWARE\DllMstrSysMan";

        private static readonly object m_lockLog = new object();
        private static string m_strServiceName = "";
        private static readonly DateTime m_tEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static void SetServiceName(string strName)
        {
            m_strServiceName = strName;
        }

        private static void WriteLine(string strFile, string strMsg)
        {
            // One lock covers both log files, so lines from concurrent threads stay whole and in
            // order.
            lock (m_lockLog)
            {
                // Only IOException is swallowed, and the line is then lost; other exceptions from
                // the path or file calls reach the caller.
                try
                {
                    string strDir = System.IO.Path.Combine(MSInfoManager.Path, "log");
                    System.IO.Directory.CreateDirectory(strDir);
                    // Trailing '\n' characters are trimmed and one line ending is appended, so
                    // each call ends with exactly one line break; newlines inside the message pass
                    // through.
                    System.IO.File.AppendAllText(System.IO.Path.Combine(strDir, strFile),
                        string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, m_strServiceName, strMsg.TrimEnd('\n'), Environment.NewLine));
                }
                catch (System.IO.IOException)
                {
                }
            }
        }

        /// <summary>Appends a debug line (level, sender, message) to log\debug.log in the data folder.</summary>
        public static void OutputDebugString(object level, object sender, string strMsg, object param = null)
        {
            // Example: level 1, sender "Disk", message "full" and param 5 give "[1] [Disk] full
            // [5]"; a null param adds nothing.
            WriteLine("debug.log", string.Format("[{0}] [{1}] {2}{3}", level, sender, strMsg, param == null ? "" : " [" + param + "]"));
        }

        public static void OutputDebugString(string strMsg)
        {
            WriteLine("debug.log", strMsg);
        }

        /// <summary>Appends a trace line to log\trace.log when the level is within the configured trace level.</summary>
        public static void WriteTraceToFile(string strMsg, int nTraceLevel, int nLevel)
        {
            // A smaller level passes more easily: with nTraceLevel 3, calls at levels 1 to 3 are
            // written and level 4 is dropped.
            if (nLevel <= nTraceLevel)
            {
                WriteLine("trace.log", strMsg);
            }
        }

        public static int ConvertDateTimeToTimeT(DateTime time)
        {
            // Converts to UTC first, so local and UTC inputs for the same instant give the same
            // number; fractions are cut, e.g. 00:01:30.7 UTC on the epoch day gives 90.
            return (int)(time.ToUniversalTime() - m_tEpoch).TotalSeconds;
        }

        public static DateTime ConvertTimeTToDateTime(int nTime, DateTimeKind kind)
        {
            DateTime time = m_tEpoch.AddSeconds(nTime);
            // Any kind other than Local returns the UTC value unchanged.
            return kind == DateTimeKind.Local ? time.ToLocalTime() : time;
        }

        /// <summary>An OID as upper-case hex, two characters a byte.</summary>
        public static void ConvertbyteOIDTostrOID(ref string strOID, byte[] byteOID)
        {
            strOID = BitConverter.ToString(byteOID).Replace("-", "");
        }

        public static void ConvertstrOIDTbyteOID(ref byte[] byteOID, string strOID)
        {
            // A null or too-short buffer is replaced by one of at least OID_LENGTH bytes. Each hex
            // pair fills one byte, e.g. "0AFF" gives 0x0A, 0xFF; an odd trailing character is
            // ignored, and bytes past the parsed pairs keep their values.
            if (byteOID == null || byteOID.Length < strOID.Length / 2)
            {
                byteOID = new byte[Math.Max(DEF_UNIT.OID_LENGTH, strOID.Length / 2)];
            }
            for (int i = 0; i < strOID.Length / 2; i++)
            {
                byteOID[i] = Convert.ToByte(strOID.Substring(i * 2, 2), 16);
            }
        }

        public static void GetComVersion(ref ushort nMajorVersion, ref ushort nMinorVersion)
        {
            nMajorVersion = COM_MAJOR_VERSION;
            nMinorVersion = COM_MINOR_VERSION;
        }

        /// <summary>The model name registered for this server, "NVR" when none is.</summary>
        public static string GetModelName()
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(REGISTRY_KEY))
            {
                object value = key == null ? null : key.GetValue("ModelName");
                return value == null ? "NVR" : value.ToString();
            }
        }

        public static string GetVersion()
        {
            return typeof(NVRUtil).Assembly.GetName().Version.ToString();
        }
    }
}
