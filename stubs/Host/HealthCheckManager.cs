// Stand-in for the host server's health-check manager: it takes every request.
using CommonLib;

namespace Host
{
    public class HealthCheckManager : IManInputSink
    {
        public HealthCheckManager()
        {
            m_nManType = MAN_TYPE.MAN_HEALTH_CHECK;
            m_nDestManType = MAN_TYPE.MAN_SYSTEM;
        }

        public override int Request(RequestObj reqObj)
        {
            return 0;
        }
    }
}
