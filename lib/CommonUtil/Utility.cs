using System;
using System.Diagnostics;
using System.Globalization;

namespace CommonUtil
{
    public class Utility
    {
        public const string EVENT_SOURCE = "DllMstrSysMan";

        /// <summary>The Windows language id (LCID) of a culture name such as "en-US"; 0 when unknown.</summary>
        public static int ConvertToLangID(string strLanguage)
        {
            try
            {
                return CultureInfo.GetCultureInfo(strLanguage).LCID;
            }
            catch (ArgumentException)
            {
                return 0;
            }
        }

        /// <summary>Writes the event to the Application event log.</summary>
        public static void WriteWindowEventLog(CommonLib.EVENT_ID_MEDIA_SERVER eventID)
        {
            EventLog.WriteEntry(EVENT_SOURCE, eventID.ToString(), EventLogEntryType.Information, (int)eventID);
        }
    }
}
