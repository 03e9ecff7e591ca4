using System;
using System.Runtime.InteropServices;
using System.Threading;
using Intel.RemoteWake.WakeClientLib;

namespace IntelRemoteWakeAPI
{
    /// <summary>
    /// Bridge from LanvaBex (CWoWFuncInterface) to the remote wake agent through a Wake object.
    /// Enable returns 1 and Disable 257 on success, the values CWoWFuncInterface compares against.
    /// </summary>
    public class AgentHelper
    {
        private const int ENABLE_OK = 1;
        private const int DISABLE_OK = 257;
        private const int SESSION_WAIT_MS = 10000;

        private Wake m_wake = null;
        private bool m_enabled = false;
        private ManualResetEvent m_sessionReported = new ManualResetEvent(false);

        /// <summary>
        /// The Wake object is only made when the agent answers, so without it the other calls fail.
        /// </summary>
        public void Init()
        {
            if (m_wake == null && IsSupported())
            {
                m_wake = new Wake();
                m_wake.WakeSessionChanged += delegate (Wake wakeObj) { m_sessionReported.Set(); };
            }
        }

        public void Destroy()
        {
            if (m_wake != null)
            {
                m_wake.disable();
                m_wake = null;
                m_enabled = false;
            }
        }

        /// <summary>
        /// Fills info in the order app id, device name, api key id, secret key, session id, wake URI.
        /// The agent gives only the session; the first four slots stay null. Fails when the agent
        /// reports no available session.
        /// </summary>
        public int Enable(ref string[] info)
        {
            if (m_wake == null)
                return 0;

            if (!m_enabled)
            {
                // The agent reports the new session from its own thread after enable returns.
                m_sessionReported.Reset();
                m_wake.enable();
                m_enabled = true;
                m_sessionReported.WaitOne(SESSION_WAIT_MS);
            }

            if (m_wake.SessionId == Guid.Empty)
                return 0;

            info[4] = m_wake.SessionId.ToString();
            info[5] = m_wake.WakeURI;
            return ENABLE_OK;
        }

        public int Disable()
        {
            if (m_wake == null)
                return 0;

            m_wake.disable();
            m_enabled = false;
            return DISABLE_OK;
        }

        /// <summary>
        /// The agent is there when its COM class can be created, as Wake creates it.
        /// </summary>
        public bool IsSupported()
        {
            try
            {
                return new RemoteWakeAgentAPI() is IRemoteWakeAgentAPI;
            }
            catch (COMException)
            {
                return false;
            }
        }
    }
}
