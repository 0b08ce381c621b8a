// Stand-in for the host server process: starts the plug-in, shows what started, stops it on Enter.
using System;
using System.IO;

using CommonLib;
using CommonLib.Units;

namespace Host
{
    public class Program
    {
        private const int TIMEOUT_MS = 5000;

        public static int Main(string[] args)
        {
            HostRunner.SetDataPath(Path.Combine(Directory.GetCurrentDirectory(), "data"));
            HostRunner host = new HostRunner();

            Console.WriteLine("StartService: {0}", host.Start());

            // The local storage answers on a worker thread.
            host.m_ClientMan.WaitForEvent(e => e.m_nCommand == EVENT_TYPE.STORAGE_ADDED || e.m_nCommand == EVENT_TYPE.CONNECT_STORAGE, TIMEOUT_MS);

            RequestObj resObj = host.m_ClientMan.Send(NewGet(SUB_REQ_TYPE.GET_ME, UNIT_TYPE.MASTERSERVER), TIMEOUT_MS);
            foreach (BaseObj obj in resObj.m_lstData)
            {
                Unit unit = (Unit)obj;
                Console.WriteLine("Master: UID {0} Name {1}", unit.m_nUID, unit.m_strName);
            }

            resObj = host.m_ClientMan.Send(NewGet(SUB_REQ_TYPE.GET_LIST, UNIT_TYPE.STORAGE_SERVER), TIMEOUT_MS);
            foreach (BaseObj obj in resObj.m_lstData)
            {
                Unit unit = (Unit)obj;
                Console.WriteLine("Storage: UID {0} Name {1} Status 0x{2:X}", unit.m_nUID, unit.m_strName, unit.m_nStatus);
            }

            resObj = host.m_ClientMan.Send(NewGet(SUB_REQ_TYPE.GET_LIST_TREE, UNIT_TYPE.MASTERSERVER), TIMEOUT_MS);
            Console.WriteLine("Units: {0} ({1})", resObj.m_lstData.Count, resObj.m_nResCode);

            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();

            Console.WriteLine("StopService: {0}", host.Stop());
            return 0;
        }

        private static RequestObj NewGet(SUB_REQ_TYPE nSubCommand, UNIT_TYPE nType)
        {
            RequestObj reqObj = new RequestObj();
            reqObj.m_nCommand = REQ_TYPE.GET;
            reqObj.m_nSubCommand = nSubCommand;
            reqObj.m_lstData.Add(new Unit { m_nType = nType });
            return reqObj;
        }
    }
}
