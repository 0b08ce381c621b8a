/*
 * Forwards requests arriving through IManInputSink to a stored delegate, with MAN_SYSTEM as its
 * own type.
 */
using CommonLib;
using CommonLib.Units;

namespace DllMstrSysMan
{
    public class SysManInputSink : IManInputSink
    {
        // Member Variable
        private DeleRequest m_deleRequest;

        public SysManInputSink(MAN_TYPE type, DeleRequest deleRequest)
        {
            m_nManType = MAN_TYPE.MAN_SYSTEM;
            m_nDestManType = type;
            m_deleRequest = deleRequest;
        }

        public override int Request(RequestObj reqObj)
        {
            return m_deleRequest(reqObj);
        }
    }
}
