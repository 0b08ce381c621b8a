using System.Collections.Generic;

using CommonLib;
using CommonLib.Units;
using Xunit;
using Xunit.Abstractions;

namespace DllMstrSysMan.Tests
{
    public class DiskTests : HostTest
    {
        private readonly ITestOutputHelper m_Out;
        public DiskTests(ITestOutputHelper output) { m_Out = output; }

        [Fact]
        public void Explore()
        {
            Start();
            RequestObj login = Login();
            m_Out.WriteLine("login " + login.m_nResCode + " ret " + Client.m_nLastResult + " data " + login.m_lstData.Count);
            foreach (BaseObj o in login.m_lstData) m_Out.WriteLine("  " + o.GetType());
            RequestObj tz = Send(REQ_TYPE.GET_TIMEZONE_INFO, SUB_REQ_TYPE.DEFAULT_SUB_REQ);
            m_Out.WriteLine("tz " + tz.m_nResCode + " ret " + Client.m_nLastResult + " data " + tz.m_lstData.Count);
            RequestObj ms = Send(REQ_TYPE.GET_MONITORING_SERVER_INFO, SUB_REQ_TYPE.DEFAULT_SUB_REQ);
            m_Out.WriteLine("ms " + ms.m_nResCode + " ret " + Client.m_nLastResult + " data " + ms.m_lstData.Count);
            RequestObj mc = Send(REQ_TYPE.GET_MONITORING_CAMERA_INFO, SUB_REQ_TYPE.DEFAULT_SUB_REQ);
            m_Out.WriteLine("mc " + (mc == null ? "null" : mc.m_nResCode + " data " + mc.m_lstData.Count) + " ret " + Client.m_nLastResult);
        }
    }
}
