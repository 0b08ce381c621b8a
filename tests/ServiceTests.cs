using System.Collections.Generic;

using CommonLib;
using CommonLib.Units;
using Xunit;

namespace DllMstrSysMan.Tests
{
    /// <summary>J1 start, J2 stop.</summary>
    public class ServiceTests : HostTest
    {
        [Fact]
        public void StartOnEmptyDatabaseCreatesMasterAndRegistersLocalStorage()
        {
            Start();

            Unit master = m_Host.m_DBMan.GetUnit(8);
            Assert.IsType<MasterServer>(master);
            StorageServer storage = Assert.IsType<StorageServer>(m_Host.m_DBMan.GetUnit(DEF_NETWORK.LOCAL_STORAGE_UID));
            Assert.Contains(m_Host.m_RemoteMan.GetRequests(), r => r.m_nCommand == REQ_TYPE.CREATE && r.m_nSubCommand == SUB_REQ_TYPE.REGISTER_STORAGE);
        }

    }
}
