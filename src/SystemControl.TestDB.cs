/*
 * Holds part of SystemControl. It has a lookup pairing each listed sub-request type with its
 * notification type, and a timer-driven test that writes system-start log entries until a count is
 * reached. It also passes the NIC list through, formats log lines, and declares sequential-layout
 * structures for marshalling time-zone data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Runtime.InteropServices;

using CommonLib;
using CommonLib.Units;
using CommonLib.Control;

using MSLib.MSInfo;
using DllMstrSysMan.Network;



namespace DllMstrSysMan
{
    /// <summary>
    /// Management of Whole Structure
    /// </summary>
    partial class SystemControl
    {
        /// <summary>
        /// Determine the type of interrupt.
        /// </summary>
        /// <param name="subReqType"></param>
        /// <returns>Interrupt type</returns>
        private SUB_EVENT_TYPE GetSubEventType(SUB_REQ_TYPE subReqType)
        {
            // A sub-request type missing from the cases below returns SUB_EVENT_NONE rather than
            // throwing.
            SUB_EVENT_TYPE subEventType = SUB_EVENT_TYPE.SUB_EVENT_NONE;

            switch (subReqType)
            {
                // Every case keeps the request's name under SUB_NOTIFY_ but drops GET. Example:
                // SUB_GET_CAMERA_LIST gives SUB_NOTIFY_CAMERA_LIST, while SUB_SET_CAMERA gives
                // SUB_NOTIFY_SET_CAMERA.
                case SUB_REQ_TYPE.SUB_GET_IPDEVICE_LIST: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_IPDEVICE_LIST; break;
                case SUB_REQ_TYPE.SUB_ADD_IPDEVICE: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_ADD_IPDEVICE; break;
                case SUB_REQ_TYPE.SUB_SET_IPDEVICE: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_SET_IPDEVICE; break;
                case SUB_REQ_TYPE.SUB_DEL_IPDEVICE: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_DEL_IPDEVICE; break;
                case SUB_REQ_TYPE.SUB_GET_IPDEVICE: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_IPDEVICE; break;
                case SUB_REQ_TYPE.SUB_CHECK_IPDEVICE: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_CHECK_IPDEVICE; break;
                case SUB_REQ_TYPE.SUB_DO_SEARCH_IPDEVICE: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_DO_SEARCH_IPDEVICE; break;
                case SUB_REQ_TYPE.SUB_DO_CONNECTION_TEST_IPDEVICE: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_DO_CONNECTION_TEST_IPDEVICE; break;
                case SUB_REQ_TYPE.SUB_GET_DEVICE_DATA: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_DEVICE_DATA; break;
                case SUB_REQ_TYPE.SUB_GET_DEVICE_DATA_FOR_MONITOR: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_DEVICE_DATA_FOR_MONITOR; break;
                case SUB_REQ_TYPE.SUB_GET_DEVICE_SERVERLIST: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_DEVICE_SERVERLIST; break;
                case SUB_REQ_TYPE.SUB_GET_CAMERA_LIST: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_CAMERA_LIST; break;
                case SUB_REQ_TYPE.SUB_ADD_CAMERA: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_ADD_CAMERA; break;
                case SUB_REQ_TYPE.SUB_SET_CAMERA: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_SET_CAMERA; break;
                case SUB_REQ_TYPE.SUB_DEL_CAMERA: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_DEL_CAMERA; break;
                case SUB_REQ_TYPE.SUB_GET_CAMERA: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_CAMERA; break;
                case SUB_REQ_TYPE.SUB_GET_CAMERA_LIMIT: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_CAMERA_LIMIT; break;
                case SUB_REQ_TYPE.SUB_GET_ACTIVE_CAMERA_LIST: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_ACTIVE_CAMERA_LIST; break;
                case SUB_REQ_TYPE.SUB_START_CAMERA: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_START_CAMERA; break;
                case SUB_REQ_TYPE.SUB_STOP_CAMERA: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_STOP_CAMERA; break;
                case SUB_REQ_TYPE.SUB_DELAY_STOP_CAMERA: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_DELAY_STOP_CAMERA; break;
                case SUB_REQ_TYPE.SUB_GET_GROUP_LIST: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_GROUP_LIST; break;
                case SUB_REQ_TYPE.SUB_ADD_GROUP: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_ADD_GROUP; break;
                case SUB_REQ_TYPE.SUB_SET_GROUP: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_SET_GROUP; break;
                case SUB_REQ_TYPE.SUB_DEL_GROUP: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_DEL_GROUP; break;
                case SUB_REQ_TYPE.SUB_GET_GROUP: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_GROUP; break;
                case SUB_REQ_TYPE.SUB_SET_EVENTALERT: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_SET_EVENTALERT; break;
                case SUB_REQ_TYPE.SUB_GET_EVENTALERT: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_EVENTALERT; break;
                case SUB_REQ_TYPE.SUB_GET_DEVICE_INFO: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_DEVICE_INFO; break;
                //ELV
                case SUB_REQ_TYPE.SUB_SET_ELV_SERIAL_INFO: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_SET_ELV_SERIAL_INFO; break;
                case SUB_REQ_TYPE.SUB_ADD_ELV_ACTION: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_ADD_ELV_ACTION; break;
                case SUB_REQ_TYPE.SUB_SET_ELV_ACTION: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_SET_ELV_ACTION; break;
                case SUB_REQ_TYPE.SUB_DEL_ELV_ACTION: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_DEL_ELV_ACTION; break;
                case SUB_REQ_TYPE.SUB_GET_ELV_ACTION_LIST: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_ELV_ACTION_LIST; break;
                case SUB_REQ_TYPE.SUB_GET_ELV_CAMERA_ACTION_LIST: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_ELV_CAMERA_ACTION_LIST; break;
                case SUB_REQ_TYPE.SUB_GET_ELV_ACTION_LIST_IN_SCD: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_ELV_ACTION_LIST_IN_SCD; break;
                case SUB_REQ_TYPE.SUB_GET_SERIALPORT_LIST: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_SERIALPORT_LIST; break;
                case SUB_REQ_TYPE.SUB_ADD_SERIALPORT: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_ADD_SERIALPORT; break;
                case SUB_REQ_TYPE.SUB_SET_SERIALPORT: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_SET_SERIALPORT; break;
                case SUB_REQ_TYPE.SUB_DEL_SERIALPORT: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_DEL_SERIALPORT; break;
                case SUB_REQ_TYPE.SUB_GET_SERIALPORT_LIMIT: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_SERIALPORT_LIMIT; break;
                // IPACCESS
                case SUB_REQ_TYPE.SUB_GET_IPACCESS_POLICY: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_IPACCESS_POLICY; break;
                case SUB_REQ_TYPE.SUB_SET_IPACCESS_POLICY: subEventType = SUB_EVENT_TYPE.SUB_NOTIFY_SET_IPACCESS_POLICY; break;
            }

            return subEventType;
        }

        #region 테스트
        /// <summary>
        /// DB 테스트
        /// </summary>
        /// <returns></returns>
        private RET_TYPE TestDB()
        {
            // The calling thread waits with no timeout until InsertDBTimer sets this event on
            // reaching maxCount; only then is the timer stopped.
            AutoResetEvent autoEvent = new AutoResetEvent(false);
            TimerCallback timerCallback = new TimerCallback(InsertDBTimer);            
            // The first tick comes after 1000 ms, then one every 1 ms, so callbacks can overlap on
            // pool threads; each takes its own count from invokeCount.
            Timer timer = new Timer(timerCallback, autoEvent, 1000, 1);
            autoEvent.WaitOne(-1, false);
            // Dispose stops further ticks, but a callback already running can still finish
            // afterwards.
            timer.Dispose();
            return RET_TYPE.RET_SUCCESS;
        }
        
        /// <summary>
        /// InsertDBTimer
        /// </summary>
        /// <param name="stateInfo"></param>
        private void InsertDBTimer(Object stateInfo)
        {
            AutoResetEvent autoEvent = (AutoResetEvent)stateInfo;
            // Counts start at 1 and the printed number is the count minus one, so the first tick
            // prints 0.
            int nCount = Interlocked.Increment(ref invokeCount);
            Console.WriteLine("{0} Checking status {1,2}.", DateTime.UtcNow.ToString("h:mm:ss.fff"), (nCount - 1).ToString());
            // Each tick writes one system-start log entry with no data. With maxCount N, the wait
            // ends once the N-th tick has counted.
            InsertLog(LOG_TYPE.LOG_SYSTEM_START, null, 0);
            // Each callback gets its own count, so exactly one of them reaches maxCount.
            if (nCount == this.maxCount)
            {
                // Resetting to 0 lets a later TestDB run count from 1 again.
                invokeCount = 0;
                autoEvent.Set();
            }
        }	
        #endregion

        // Member Function : 통신
        public RET_TYPE GetNetworkInfo(ref List<NicInfo> lstNic)
        {
            // Fills the caller's list through _SystemInfo and returns success whatever that call
            // finds.
            _SystemInfo.GetNicInfoList(ref lstNic);
            return RET_TYPE.RET_SUCCESS;
        }

        /// <summary>
        /// OutputDebugString 
        /// </summary>
        /// <param name="level"></param>
        /// <param name="aParam"></param>
        private void OutputDebugString(int level, string strMethod, string strMsg, List<object> aParam)
        {
            // Example: method "Init", message "fail" and params {3, "x"} give
            // "[SystemControl.Init] fail [3] [x]" plus a newline. A null method prints as NONE,
            // and null params add nothing.
            if (strMethod == null) strMethod = "NONE";
            StringBuilder sb = new StringBuilder(string.Format("[SystemControl.{0}] {1}", strMethod, strMsg));
            if (aParam != null)
            {
                foreach (object _o in aParam)
                {
                    sb.Append(string.Format(" [{0}]", _o));
                }
            }

            sb.Append("\n");
            NVRUtil.OutputDebugString(level, this, sb.ToString());
        }

	    /// <summary>
	    /// Sequential layout keeps the eight 16-bit fields in declaration order, 16 bytes in all,
	    /// as embedded twice in TimeZoneInformation.
	    /// </summary>
	    [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEMTIME
        {
            public short wYear;
            public short wMonth;
            public short wDayOfWeek;
            public short wDay;
            public short wHour;
            public short wMinute;
            public short wSecond;
            public short wMilliseconds;
        };
	
	    //http://msdn.microsoft.com/en-us/library/ms725481(VS.85).aspx
	    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct TimeZoneInformation
        {
            /// <summary>
            /// Fields marshal in declaration order, so reordering them changes the layout seen by
            /// native code.
            /// </summary>
            public int bias;
            /// <summary>
            /// ByValTStr with SizeConst 32 under the Unicode char set makes each name an inline
            /// array of 32 UTF-16 characters (64 bytes), with the terminator counted within those
            /// 32.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string standardName;
            public SYSTEMTIME standardDate;
            public int standardBias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string daylightName;
            public SYSTEMTIME daylightDate;
            public int daylightBias;
        }
    }
}
