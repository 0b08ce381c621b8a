// Stand-in for the host server's client manager: one client session talking to the system manager.
using System;
using System.Collections.Generic;
using System.Threading;

using CommonLib;

namespace Host
{
    /// <summary>
    /// Sends requests through its own input (MAN_CLIENT) and keeps every response and event it gets.
    /// </summary>
    public class ClientManager
    {
        #region ClientInput
        private class ClientInput : IManInput
        {
            private readonly ClientManager m_Owner;

            public ClientInput(ClientManager owner)
            {
                m_nManType = MAN_TYPE.MAN_CLIENT;
                m_nDestManType = MAN_TYPE.MAN_SYSTEM;
                m_Owner = owner;
            }

            public override int OnResponse(RequestObj resObj)
            {
                return m_Owner.OnResponse(resObj);
            }

            public override int OnEvent(EventObj eventObj)
            {
                return m_Owner.OnEvent(eventObj);
            }
        }
        #endregion

        #region Member Variable
        public readonly IManInput m_Input;

        // Put on every request this client sends.
        public ushort m_nSessionID = 1;

        // What the system's Request returned for the last Send.
        public int m_nLastResult;

        private int m_nSeqID;
        private readonly List<RequestObj> m_lstResponse = new List<RequestObj>();
        private readonly List<EventObj> m_lstEvent = new List<EventObj>();
        #endregion

        public ClientManager()
        {
            m_Input = new ClientInput(this);
        }

        #region Public Operation
        /// <summary>
        /// Sends one request and returns its answer: the request itself when the system answered
        /// synchronously or refused it, else the final reply with the same sequence ID (the last one
        /// got before nTimeoutMs, past any IN_PROCESS replies), or null when none came.
        /// </summary>
        public RequestObj Send(RequestObj reqObj, int nTimeoutMs)
        {
            reqObj.m_nSeqID = (uint)Interlocked.Increment(ref m_nSeqID);
            reqObj.m_lSessionID = m_nSessionID;
            reqObj.PushRequestor(MAN_TYPE.CM, reqObj.m_nSeqID);

            m_nLastResult = m_Input.Request(reqObj);
            if (reqObj.m_bSyncResponse || m_nLastResult != 0)
            {
                return reqObj;
            }

            return WaitForResponse(reqObj.m_nSeqID, nTimeoutMs);
        }

        /// <summary>Every reply got for one sequence ID, in order.</summary>
        public List<RequestObj> GetResponses(uint nSeqID)
        {
            lock (m_lstResponse)
            {
                return m_lstResponse.FindAll(r => r.m_nSeqID == nSeqID);
            }
        }

        public List<EventObj> GetEvents()
        {
            lock (m_lstEvent)
            {
                return new List<EventObj>(m_lstEvent);
            }
        }

        public void ClearEvents()
        {
            lock (m_lstEvent)
            {
                m_lstEvent.Clear();
            }
        }

        /// <summary>The first kept event that matches, waiting for it up to nTimeoutMs; null if none.</summary>
        public EventObj WaitForEvent(Predicate<EventObj> match, int nTimeoutMs)
        {
            DateTime tEnd = DateTime.Now.AddMilliseconds(nTimeoutMs);
            lock (m_lstEvent)
            {
                while (true)
                {
                    EventObj eventObj = m_lstEvent.Find(match);
                    int nLeft = (int)(tEnd - DateTime.Now).TotalMilliseconds;
                    if (eventObj != null || nLeft <= 0)
                    {
                        return eventObj;
                    }
                    Monitor.Wait(m_lstEvent, nLeft);
                }
            }
        }
        #endregion

        #region Private Operation
        private RequestObj WaitForResponse(uint nSeqID, int nTimeoutMs)
        {
            DateTime tEnd = DateTime.Now.AddMilliseconds(nTimeoutMs);
            lock (m_lstResponse)
            {
                while (true)
                {
                    RequestObj resObj = m_lstResponse.FindLast(r => r.m_nSeqID == nSeqID);
                    int nLeft = (int)(tEnd - DateTime.Now).TotalMilliseconds;
                    if ((resObj != null && resObj.m_nResCode != RES_CODE.IN_PROCESS) || nLeft <= 0)
                    {
                        return resObj;
                    }
                    Monitor.Wait(m_lstResponse, nLeft);
                }
            }
        }

        private int OnResponse(RequestObj resObj)
        {
            lock (m_lstResponse)
            {
                // Kept as it was sent: the system may go on changing the object afterwards.
                m_lstResponse.Add(resObj.Copy());
                Monitor.PulseAll(m_lstResponse);
            }
            return 0;
        }

        private int OnEvent(EventObj eventObj)
        {
            lock (m_lstEvent)
            {
                // Kept as received: the system may reuse its event object (RestartService does).
                m_lstEvent.Add((EventObj)ObjectCopier.DeepCopy(eventObj));
                Monitor.PulseAll(m_lstEvent);
            }
            return 0;
        }
        #endregion
    }
}
