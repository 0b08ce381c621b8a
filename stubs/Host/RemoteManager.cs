// Stand-in for the host server's remote (storage) manager: the storage servers' side of the link.
using System;
using System.Collections.Generic;
using System.Threading;

using CommonLib;
using CommonLib.Units;

namespace Host
{
    /// <summary>
    /// Request returns 0 and logs the request; the reply comes later on a worker thread, as a copy
    /// of the request with SUCCESS, through the sink's OnResponse. Fire-and-forget commands get no reply.
    /// </summary>
    public class RemoteManager : IManInputSink
    {
        #region Member Variable
        private static readonly HashSet<REQ_TYPE> m_setNoReply = new HashSet<REQ_TYPE>
        {
            REQ_TYPE.CREATE_OBJECT, REQ_TYPE.UPDATE_OBJECT, REQ_TYPE.SET_SSL, REQ_TYPE.STOP_RECORDING,
            REQ_TYPE.RESUME_RECORDING, REQ_TYPE.SET_SEARCH, REQ_TYPE.SET_MONITORING, REQ_TYPE.EVENT_RESPONSE,
            REQ_TYPE.GET_OBJECT, REQ_TYPE.REQUEST_COMMAND, REQ_TYPE.REQUEST_RELOADPROFILE,
            REQ_TYPE.STOP_LAST_SERVICE, REQ_TYPE.START_LAST_SERVICE
        };

        private readonly List<RequestObj> m_lstRequest = new List<RequestObj>();

        // Replies queued and not yet handed on (guarded by m_lstRequest).
        private int m_nPendingReply;

        // false: nothing is answered by itself; a test answers with Reply.
        public bool m_bAutoReply = true;
        #endregion

        public RemoteManager()
        {
            m_nManType = MAN_TYPE.MAN_REMOTE;
            m_nDestManType = MAN_TYPE.MAN_SYSTEM;
        }

        #region Public Operation
        public override int Request(RequestObj reqObj)
        {
            lock (m_lstRequest)
            {
                m_lstRequest.Add(reqObj);
                Monitor.PulseAll(m_lstRequest);
            }

            if (m_bAutoReply && !m_setNoReply.Contains(reqObj.m_nCommand))
            {
                // Copied now: the caller goes on with its own object.
                RequestObj resObj = reqObj.Copy();
                lock (m_lstRequest)
                {
                    m_nPendingReply++;
                }
                ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        Reply(resObj, RES_CODE.SUCCESS);
                    }
                    finally
                    {
                        lock (m_lstRequest)
                        {
                            m_nPendingReply--;
                            Monitor.PulseAll(m_lstRequest);
                        }
                    }
                });
            }
            return 0;
        }

        /// <summary>
        /// Answers a request: drops the system's own requestor entry, sets the result code and gives
        /// the reply the command the system handles it under.
        /// </summary>
        public int Reply(RequestObj resObj, RES_CODE nResCode)
        {
            MAN_TYPE type = MAN_TYPE.NONE;
            uint nSeqID = 0;
            if (resObj.PopRequestor(ref type, ref nSeqID) > -1 && type != MAN_TYPE.MAN_SYSTEM)
            {
                resObj.PushRequestor(type, nSeqID);
            }

            resObj.m_nResCode = nResCode;

            if (resObj.m_nCommand == REQ_TYPE.CONNECT_STORAGE && resObj.m_lstData.Count > 0)
            {
                ((Unit)resObj.m_lstData[0]).AddUnitStatus(STATUS.CONNECTED);
            }
            else if (resObj.m_nCommand == REQ_TYPE.CFG_INIT)
            {
                resObj.m_nCommand = REQ_TYPE.INIT_CONFIG;
            }
            else if (resObj.m_nCommand == REQ_TYPE.SET && resObj.m_nSubCommand == SUB_REQ_TYPE.SUB_CONFIG_IMPORT)
            {
                resObj.m_nCommand = REQ_TYPE.IMPORT_CONFIG;
            }

            return OnResponse(resObj);
        }

        public int SendEvent(EventObj eventObj)
        {
            return OnEvent(eventObj);
        }

        public List<RequestObj> GetRequests()
        {
            lock (m_lstRequest)
            {
                return new List<RequestObj>(m_lstRequest);
            }
        }

        public void ClearRequests()
        {
            lock (m_lstRequest)
            {
                m_lstRequest.Clear();
            }
        }

        /// <summary>Waits up to nTimeoutMs until every queued reply, and all it led to, is handled; false if not.</summary>
        public bool WaitForIdle(int nTimeoutMs)
        {
            DateTime tEnd = DateTime.Now.AddMilliseconds(nTimeoutMs);
            lock (m_lstRequest)
            {
                while (m_nPendingReply > 0)
                {
                    int nLeft = (int)(tEnd - DateTime.Now).TotalMilliseconds;
                    if (nLeft <= 0)
                    {
                        return false;
                    }
                    Monitor.Wait(m_lstRequest, nLeft);
                }
                return true;
            }
        }

        /// <summary>The first logged request that matches, waiting for it up to nTimeoutMs; null if none.</summary>
        public RequestObj WaitForRequest(Predicate<RequestObj> match, int nTimeoutMs)
        {
            DateTime tEnd = DateTime.Now.AddMilliseconds(nTimeoutMs);
            lock (m_lstRequest)
            {
                while (true)
                {
                    RequestObj reqObj = m_lstRequest.Find(match);
                    int nLeft = (int)(tEnd - DateTime.Now).TotalMilliseconds;
                    if (reqObj != null || nLeft <= 0)
                    {
                        return reqObj;
                    }
                    Monitor.Wait(m_lstRequest, nLeft);
                }
            }
        }
        #endregion
    }
}
