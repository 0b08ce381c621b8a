using CommonLib;
using CommonLib.Units;
using Xunit;
using Xunit.Abstractions;

namespace DllMstrSysMan.Tests
{
    public class UpdateTests : HostTest
    {
        private readonly ITestOutputHelper m_Out;
        public UpdateTests(ITestOutputHelper o) { m_Out = o; Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Client", "Install", 1); }

        [Fact]
        public void Probe()
        {
            Start();
            RequestObj res = Login();
            m_Out.WriteLine("{0} {1} {2}", Client.m_nLastResult, res.m_nResCode, res.m_lstData.Count);
        }
    }
}
