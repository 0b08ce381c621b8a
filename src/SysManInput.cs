/*
 * Adapts the system manager's handlers to IManInput by forwarding each call to a stored delegate.
 * m_nManType is MAN_SYSTEM and m_nDestManType is the peer type given at construction.
 */
using CommonLib;
using CommonLib.Control;
using CommonLib.Units;



namespace DllMstrSysMan
{
    public class SysManInput : IManInput
    {
        // Member Variable
        private DeleOnResponse m_deleResponse;
        /// <summary>
        /// Only the three-argument constructor sets this; with the other one it stays null.
        /// </summary>
        private DeleOnEvent m_deleEvent;

        public SysManInput(MAN_TYPE type, DeleOnResponse deleResponse)
        {
            m_nManType = MAN_TYPE.MAN_SYSTEM;
            m_nDestManType = type;
            m_deleResponse = deleResponse;
        }

        public SysManInput(MAN_TYPE type, DeleOnResponse deleResponse,DeleOnEvent deleEvent)
        {
            m_nManType = MAN_TYPE.MAN_SYSTEM;
            m_nDestManType = type;
            m_deleResponse = deleResponse;
            m_deleEvent = deleEvent;
        }

        public override int OnResponse(RequestObj resObj)
        {
            return m_deleResponse(resObj);
        }

        public override int OnEvent(EventObj eventObj)
        {
            return m_deleEvent(eventObj);
        }
    }
}
