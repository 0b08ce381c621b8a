// Stand-in for the host server's licence manager: it refuses every licence check.
using CommonLib;

namespace Host
{
    public class LicenseManager : IManInputSink
    {
        public LicenseManager()
        {
            m_nManType = MAN_TYPE.MAN_LICENSE;
            m_nDestManType = MAN_TYPE.MAN_SYSTEM;
        }

        public override int Request(RequestObj reqObj)
        {
            return -1;
        }
    }
}
