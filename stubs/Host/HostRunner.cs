// Stand-in for the host server process: loads the plug-in and joins it with the stand-in managers.
using System.IO;

using CommonLib;
using DllMstrSysMan;
using Microsoft.Win32;
using MSLib.MSInfo;

namespace Host
{
    /// <summary>
    /// Joins MstrSysManager (a singleton) with fresh stand-in managers. A new HostRunner re-binds the
    /// plug-in's inputs to its own managers, so each one starts from a fresh database.
    /// </summary>
    public class HostRunner
    {
        #region Member Variable
        public readonly MstrSysManager m_SysMan;
        public readonly DBManager m_DBMan = new DBManager();
        public readonly RemoteManager m_RemoteMan = new RemoteManager();
        public readonly LicenseManager m_LicenseMan = new LicenseManager();
        public readonly HealthCheckManager m_HealthChkMan = new HealthCheckManager();
        public readonly ClientManager m_ClientMan = new ClientManager();
        #endregion

        public HostRunner()
        {
            // The machine's .NET 4 install key (CheckDotNETFramework): Mono's registry lacks it.
            Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Client", "Install", 1);
            m_SysMan = MstrSysManager.GetInstance();

            m_DBMan.AcceptInput(m_SysMan.GetInput(MAN_TYPE.MAN_DATABASE));
            m_RemoteMan.AcceptInput(m_SysMan.GetInput(MAN_TYPE.MAN_REMOTE));
            m_LicenseMan.AcceptInput(m_SysMan.GetInput(MAN_TYPE.MAN_LICENSE));
            m_HealthChkMan.AcceptInput(m_SysMan.GetInput(MAN_TYPE.MAN_HEALTH_CHECK));

            m_SysMan.AcceptInput(m_ClientMan.m_Input);
        }

        #region Public Operation
        /// <summary>Sets the plug-in's data folder and creates it with config\export and config\import.</summary>
        public static void SetDataPath(string strPath)
        {
            Directory.CreateDirectory(Path.Combine(strPath, "config", "export"));
            Directory.CreateDirectory(Path.Combine(strPath, "config", "import"));
            MSInfoManager.Path = Path.GetFullPath(strPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // %SystemDrive% (the licence marker file, OnEventLicense): the data folder, not the file system's root.
            System.Environment.SetEnvironmentVariable("SystemDrive", Path.GetFullPath(strPath));
            // Auto-search answers go to this machine, never to the network's broadcast address.
            MSInfoManager.IniWriteValue(MSInfoManager.CommonSession, "AutoScanReplyAddress", "127.0.0.1");
        }

        public int Start()
        {
            return m_SysMan.StartService();
        }

        public int Stop()
        {
            // The storage replies on their way are handled first, so none starts anything after the stop.
            m_RemoteMan.WaitForReplies(5000);
            return m_SysMan.StopService();
        }
        #endregion
    }
}
