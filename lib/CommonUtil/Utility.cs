using System;
using System.Diagnostics;
using System.Globalization;

namespace CommonUtil
{
    public class Utility
    {
        // The source and log CheckWindowsEventToClient reads back.
        public const string EVENT_SOURCE = "Recording Server";
        public const string EVENT_LOG = "System";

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

        /// <summary>Writes the event to the System event log (under Mono, see MONO_EVENTLOG_TYPE).</summary>
        public static void WriteWindowEventLog(CommonLib.EVENT_ID_MEDIA_SERVER eventID)
        {
            if (!EventLog.SourceExists(EVENT_SOURCE))
            {
                EventLog.CreateEventSource(EVENT_SOURCE, EVENT_LOG);
            }
            EventLog.WriteEntry(EVENT_SOURCE, eventID.ToString(), EventLogEntryType.Information, (int)eventID);
        }
    }
}
