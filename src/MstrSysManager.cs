/*
 * Exposes the system manager as one static instance. The static constructor builds it, which
 * creates input links to the remote, database, license and health-check managers and a sink for
 * client requests, then passes it to SystemControl.Init. Start, stop, requests, responses and
 * events go to the shared SystemControl. Pause and Continue do nothing and return 0. Other
 * managers obtain the instance through GetInstance and attach client inputs through AcceptInput.
 */
using System;


using CommonLib;
using CommonLib.Control;

using System.Net.Sockets;
using CommonLib.Units;

namespace DllMstrSysMan
{
    public class MstrSysManager : BaseMan
    {
        // Member Variable     

        private static readonly MstrSysManager m_MstrSysManager;
        /// <summary>
        /// Static, but assigned inside the private constructor, so it already exists when the
        /// static constructor calls Init on it.
        /// </summary>
        private static SystemControl m_sysCtrl;

        private IManInput m_IRemoteMan;
        private IManInput m_IDBMan;
        private IManInput m_ILicenseMan;
        private IManInput m_IHealthChkMan;

        private SysManInputSink m_IClientManSink;

        /// <summary>
        /// constructor of MstrSysManager
        /// </summary>
        /// <returns></returns>
        static MstrSysManager()
        {
            try
            {
                m_MstrSysManager = new MstrSysManager();
                // Must run after the constructor above, which is where m_sysCtrl is created.
                // Exceptions from either step are logged and swallowed; a failed constructor
                // leaves GetInstance returning null.
                m_sysCtrl.Init(m_MstrSysManager);
            }
            catch (Exception ex)
            {
                string strMsg = string.Format("### DllMstrSysMan::MstrSysManager::MstrSysManager [{0}] ###\n", ex.Message);
                NVRUtil.OutputDebugString(2, null, strMsg);
            }
        }

        /// <summary>
        /// constructor of MstrSysManager
        /// </summary>
        private MstrSysManager()
        {
            m_nManType = MAN_TYPE.MAN_SYSTEM;

            // The remote link is the only one given an event delegate, so only its OnEvent reaches
            // this manager's OnEvent.
            m_IRemoteMan = new SysManInput(MAN_TYPE.MAN_REMOTE, new DeleOnResponse(OnResponse), new DeleOnEvent(OnEvent));
            m_lstInput.Add(m_IRemoteMan);     // IManInput Adding

            m_IDBMan = new SysManInput(MAN_TYPE.MAN_DATABASE, new DeleOnResponse(OnResponse));
            m_lstInput.Add(m_IDBMan);        // IManInput Adding

            m_ILicenseMan = new SysManInput(MAN_TYPE.MAN_LICENSE, new DeleOnResponse(OnResponse));
            m_lstInput.Add(m_ILicenseMan);         // IManInput Adding

            // HealthCheck용
            m_IHealthChkMan = new SysManInput(CommonLib.MAN_TYPE.MAN_HEALTH_CHECK, new DeleOnResponse(OnResponse));
            m_lstInput.Add(m_IHealthChkMan);         // IManInput Adding

            // Requests from the client manager enter through this sink and pass via Request to
            // SystemControl.
            m_IClientManSink = new SysManInputSink(MAN_TYPE.MAN_CLIENT, new DeleRequest(Request));
            m_lstInputSink.Add(m_IClientManSink);

            m_sysCtrl = new SystemControl();
        }

        /// <summary>
        /// MstrSysManager 가져오기, 사용하는 측에서는 이 인스턴스를 저장하여 사용하며
        /// DllMstrSysMan의 경우 Static 인스턴스를 가지므로 assert 된다. 
        /// </summary>
        /// <returns></returns>
        public static MstrSysManager GetInstance()
        {
            return m_MstrSysManager;
        }

        /// <summary>
        /// Release - NOT USE
        /// </summary>
        public void Release()
        {
            return;
        }

        /// <summary>
        /// StartService
        /// </summary>
        /// <returns>성공(0)/실패</returns>
        public override int StartService()
        {
            return (int)m_sysCtrl.InitService();
        }

        /// <summary>
        /// StopService
        /// </summary>
        /// <returns></returns>
        public override int StopService()
        {
            NVRUtil.OutputDebugString(3, this, string.Format("[Stop Service - Start]"));
            // Returns 0 whatever SystemControl.StopService does. An exception from it is not
            // caught here.
            m_sysCtrl.StopService();
            NVRUtil.OutputDebugString(3, this, string.Format("[Stop Service - End]"));
            return 0;
        }

        /// <summary>
        /// PauseService - NOT USE
        /// </summary>
        /// <returns></returns>
        public override int PauseService()
        {
            return 0;
        }

        /// <summary>
        /// ContinueService - NOT USE
        /// </summary>
        /// <returns></returns>
        public override int ContinueService()
        {
            return 0;
        }

        /// <summary>
        /// DB Init
        /// </summary>
        /// <returns></returns>
        public int InitializeDB()
        {
            RequestObj reqObj = new RequestObj();
            reqObj.m_nCommand = REQ_TYPE.REQ_INITIALIZE;
            // The reset reads which parts to initialize from the data (SystemInitEx): all of them.
            reqObj.m_lstData.Add(new SystemInitialize { m_InitType = SYSTEM_INIT_TYPE.E_INIT_HARDWARE | SYSTEM_INIT_TYPE.E_INIT_NETWORK | SYSTEM_INIT_TYPE.E_INIT_RECORDING | SYSTEM_INIT_TYPE.E_INIT_SYSTEM });
            // Returns 0 whatever Request returns, so a failed reset is not reported to the caller.
            this.Request(reqObj);
            return 0;
        }

        public int TestDB()
        {
            // Sends a recovery request for the setup file named below, with IMPORT_CFG_LICENSE as
            // the only flag added to CFG_IMPORT_NONE. Like InitializeDB, it returns 0 regardless
            // of the outcome.
            RequestObj reqObj = new RequestObj();
            ConfgImport cfgImport = new ConfgImport();
            cfgImport.m_strFileName = "nvr_export_cfg.cab";
            cfgImport.m_CfgImportType = CFG_IMPORT_TYPE.CFG_IMPORT_NONE;
            cfgImport.m_CfgImportType = cfgImport.m_CfgImportType | CFG_IMPORT_TYPE.IMPORT_CFG_LICENSE;
            reqObj.m_lstData.Add(cfgImport);

            reqObj.m_nCommand = REQ_TYPE.REQ_RECOVERY_EXPORTED_SETUP;
            this.Request(reqObj);
            return 0;
        }

        /// <summary>
        /// Test
        /// </summary>
        /// <returns></returns>
        public int Test()
        {
            return 0;
        }

        /// <summary>
        /// AcceptInput
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public override int AcceptInput(IManInput input)
        {
            MAN_TYPE type = input.ManType;
            switch (type)
            {
                // A client input is passed to the client sink's AcceptInput, and the sink is added
                // to m_lstInputSink. Any other manager type returns -1 and changes nothing.
                case MAN_TYPE.MAN_CLIENT:   // Client Mangager
                    m_lstInputSink.Add(m_IClientManSink);
                    m_IClientManSink.AcceptInput(input);
                    break;
                default: return -1;
            }

            return 0;
        }

        /// <summary>
        /// Request
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public override int Request(RequestObj reqObj)
        {
            // Any replacement SystemControl makes through the ref parameter stays local to this
            // call. The caller sees only the returned code.
            return (int)m_sysCtrl.Request(ref reqObj);
        }

        /// <summary>
        /// OnResponse
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public override int OnResponse(RequestObj resObj)
        {
            return (int)m_sysCtrl.OnResponse(resObj);
        }

        /// <summary>
        /// OnEvent
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public override int OnEvent(EventObj eventObj)
        {
            return (int)m_sysCtrl.OnEvent(eventObj);
        }
    }
}
