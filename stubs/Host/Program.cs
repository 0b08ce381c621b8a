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

            PrintUnits(host.m_ClientMan, "Master", SUB_REQ_TYPE.GET_ME, UNIT_TYPE.MASTERSERVER);
            PrintUnits(host.m_ClientMan, "Storage", SUB_REQ_TYPE.GET_LIST, UNIT_TYPE.STORAGE_SERVER);

            RequestObj resObj = host.m_ClientMan.Send(NewGet(SUB_REQ_TYPE.GET_LIST_TREE, UNIT_TYPE.MASTERSERVER), TIMEOUT_MS);
            Console.WriteLine("Units: {0} ({1})", host.m_ClientMan.m_nLastResult == 0 ? resObj.m_lstData.Count : 0, resObj.m_nResCode);

            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();

            Console.WriteLine("StopService: {0}", host.Stop());
            return 0;
        }

        private static void PrintUnits(ClientManager client, string strWhat, SUB_REQ_TYPE nSubCommand, UNIT_TYPE nType)
        {
            RequestObj resObj = client.Send(NewGet(nSubCommand, nType), TIMEOUT_MS);
            if (client.m_nLastResult != 0)
            {
                Console.WriteLine("{0}: none ({1})", strWhat, resObj.m_nResCode);
                return;
            }

            foreach (BaseObj obj in resObj.m_lstData)
            {
                Unit unit = (Unit)obj;
                Console.WriteLine("{0}: UID {1} Name {2} Status 0x{3:X}", strWhat, unit.m_nUID, unit.m_strName, unit.m_nStatus);
            }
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
