/*
 * Wraps the agent's COM interface in a class that performs every agent call on one dedicated
 * background thread. Callers hand a task code to ThreadInterlock, which wakes the worker loop and
 * blocks until the loop reports a result, so only one task runs at a time. The constructor starts
 * the worker and immediately runs the connect task. The public methods then forward enable,
 * disable, busy and mode requests only when the agent was created and the enabled flag allows it.
 * Agent status callbacks pull session, wake-packet or context data the same way, store it in the
 * properties and then raise the matching event.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Intel.RemoteWake.WakeClientLib
{
    public class Wake
    {
        /// <summary>
        /// Hands one task at a time from a caller to the worker thread and passes the result back.
        /// Both semaphores start at zero with a maximum of one: callSem signals that a task is
        /// waiting, and retSem signals that it has finished.
        /// </summary>
        private class ThreadInterlock
        {
            public enum Task
            {
                NONE = 0,
                CONNECT_COMM,
                ENABLE,
                DISABLE,
                RETRIEVE_SESSION_DATA,
                RETRIEVE_WAKE_PACKET,
                RETRIEVE_CONTEXT,
                SET_BUSY,
                SET_NOT_BUSY,
                SET_NORMAL_MODE,
                SET_REMOTEWAKE_MODE,
                SET_REMOTEWAKEAV_MODE,
            };

            public enum Results
            {
                OK,
                ERROR,
            };

            int result;
            Task task;
            Semaphore callSem = new Semaphore(0, 1);
            Semaphore retSem = new Semaphore(0, 1);

            /// <summary>
            /// The lock keeps a second caller from overwriting task before the worker has read it.
            /// The caller stays blocked on retSem until taskCompleted runs, so the call is fully
            /// synchronous.
            /// </summary>
            public int executeTask(Task task)
            {
                lock (this)
                {
                    this.task = task;
                    callSem.Release();
                    retSem.WaitOne();
                    return result;
                }
            }

            /// <summary>
            /// Called only by the worker loop; blocks until executeTask publishes a task.
            /// </summary>
            public Task wakeForTask()
            {
                callSem.WaitOne();
                return task;
            }

            /// <summary>
            /// Storing result before releasing retSem ensures the waiting caller reads this task's
            /// value.
            /// </summary>
            public void taskCompleted(int result)
            {
                task = Task.NONE;
                this.result = result;
                retSem.Release();
            }
        }

        /// <summary>
        /// Passed as the first argument of every agent call.
        /// </summary>
        Guid appInstanceId;
        /// <summary>
        /// Stays null if creating the agent failed, which makes every public method return without
        /// doing anything.
        /// </summary>
        IRemoteWakeAgentAPI agent;
        /// <summary>
        /// Kept in a field so the delegate handed to the agent as a function pointer stays
        /// reachable and is not collected.
        /// </summary>
        SetStatusDelegate statusCallback;
        /// <summary>
        /// Set only after agent.Enable or agent.Disable returns, so a call that throws leaves it
        /// unchanged.
        /// </summary>
        bool enabled;
        /// <summary>
        /// The worker loop runs while this is non-null; the finalizer clears it to end the loop.
        /// </summary>
        Thread commThread;

        public delegate void WakeStatusChangedDelegate(Wake wakeObj);
        public delegate void WakeContextChangedDelegate(Wake wakeObj);
        public delegate void WakeEventDelegate(Wake wakeObj, bool targeted, string wakePacket);

        public event WakeStatusChangedDelegate WakeSessionChanged;
        public event WakeContextChangedDelegate WakeContextChanged;
        public event WakeEventDelegate WakeEvent;

        /// <summary>
        /// These properties are written on the worker thread by the retrieve tasks and read by
        /// event handlers afterwards.
        /// </summary>
        public Guid SessionId { get; private set; }
        public string WakeURI { get; private set; }
        public string WakeState { get; private set; }
        public string LanStatus { get; private set; }
        public string WlanStatus { get; private set; }
        public string SubStatus { get; private set; }
        public string LastWakePacket { get; private set; }
        public string MaxSecondsInS0 { get; private set; }
        public string SecondsNextNoWakeDuration { get; private set; }
        public bool HibernateSupported { get; private set; }
        public string PlatformType { get; private set; }

        ThreadInterlock threadInterlock = new ThreadInterlock();

        public Wake()
            : this(Guid.NewGuid())
        {
        }

        public Wake(Guid appID)
        {
            appInstanceId = appID;

            // This is a background thread, so it does not keep the process alive. The connect task
            // runs synchronously, so agent is set, or left null, before the constructor returns.
            commThread = new Thread(_threadMain);
            commThread.IsBackground = true;
            commThread.Start();

            threadInterlock.executeTask(ThreadInterlock.Task.CONNECT_COMM);
        }

        ~Wake()
        {
            // Clearing commThread before sending NONE lets the worker finish that task and then
            // leave its loop.
            commThread = null;
            // At process exit or domain unload the worker is already stopped and would never answer.
            if (!Environment.HasShutdownStarted && !AppDomain.CurrentDomain.IsFinalizingForUnload())
                threadInterlock.executeTask(ThreadInterlock.Task.NONE);
        }

        /// <summary>
        /// Waits for a task, runs it, and always reports a result, even when the task threw. Any
        /// exception becomes result 1, and task codes without a case here report 0.
        /// </summary>
        private void _threadMain()
        {
            while (commThread != null)
            {
                int result = 0;

                try
                {
                    switch (threadInterlock.wakeForTask())
                    {
                        case ThreadInterlock.Task.CONNECT_COMM:
                            _connectComm();
                            result = 0;
                            break;

                        case ThreadInterlock.Task.ENABLE:
                            _enable();
                            result = 0;
                            break;

                        case ThreadInterlock.Task.DISABLE:
                            _disable();
                            result = 0;
                            break;

                        case ThreadInterlock.Task.RETRIEVE_SESSION_DATA:
                            result = _retrieveSessionData();
                            break;

                        case ThreadInterlock.Task.RETRIEVE_WAKE_PACKET:
                            _retrieveWakePacket();
                            result = 0;
                            break;

                        case ThreadInterlock.Task.RETRIEVE_CONTEXT:
                            result = _retrieveContext();
                            break;
                        case ThreadInterlock.Task.SET_BUSY:
                            _setBusy(true);
                            result = 0;
                            break;
                        case ThreadInterlock.Task.SET_NOT_BUSY:
                            _setBusy(false);
                            result = 0;
                            break;
                        case ThreadInterlock.Task.SET_NORMAL_MODE:
                            _setNormalMode();
                            result = 0;
                            break;
                        case ThreadInterlock.Task.SET_REMOTEWAKE_MODE:
                            _setRemoteWakeMode();
                            result = 0;
                            break;
                        case ThreadInterlock.Task.NONE:
                            result = 0;
                            break;
                    }
                }
                catch (Exception)
                {
                    result = 1;
                }

                threadInterlock.taskCompleted(result);
            }
        }

        private void _setBusy(bool busy)
        {
            agent.SetRemoteWakeParam(appInstanceId, "Busy", busy ? "Yes" : "No");            
        }
        private void _setNormalMode()
        {
            agent.SetRemoteWakeParam(appInstanceId, "ChangeMode", "NormalWakeMode");
        }
        private void _setRemoteWakeMode()
        {
            agent.SetRemoteWakeParam(appInstanceId, "ChangeMode", "RemoteWakeMode");
        }

        /// <summary>
        /// Busy is cleared before the agent is disabled. If either call throws, enabled stays true.
        /// </summary>
        private void _disable()
        {
            _setBusy(false);
            agent.Disable(appInstanceId);

            enabled = false;
        }

        /// <summary>
        /// Enables the agent with the stored callback, then caches two platform parameters. Only
        /// the exact reply "Yes" sets HibernateSupported; any other reply, including null, clears
        /// it.
        /// </summary>
        private void _enable()
        {
            agent.Enable(appInstanceId, "1.0", statusCallback);

            enabled = true;

            string hibernateSupported;
            agent.GetRemoteWakeParam(appInstanceId, "HibernateSupported", out hibernateSupported);
            HibernateSupported = (hibernateSupported == "Yes");

            string platformType;
            agent.GetRemoteWakeParam(appInstanceId, "PlatformType", out platformType);
            PlatformType = platformType;
        }

        /// <summary>
        /// Any COMException is swallowed, leaving agent and statusCallback null. The as cast also
        /// yields null if the created object does not expose IRemoteWakeAgentAPI.
        /// </summary>
        private void _connectComm()
        {
            try
            {
                agent = new RemoteWakeAgentAPI() as IRemoteWakeAgentAPI;
                statusCallback = new SetStatusDelegate(StatusCallback);
            }
            catch (COMException)
            {
            }
        }

        /// <summary>
        /// Stores the raw packet text for StatusCallback to pass to WakeEvent.
        /// </summary>
        private void _retrieveWakePacket()
        {
            string wakePacket;
            agent.GetRemoteWakeParam(appInstanceId, "WakePacketContents", out wakePacket);
            LastWakePacket = wakePacket;
        }

        /// <summary>
        /// Reads the ContextXML parameter and needs both MaxSecondsInS0 and
        /// SecondsNextNoWakeDuration under /ContextInfo. If either is missing, both properties
        /// become empty strings and 1 is returned; otherwise both are set and 0 is returned. XML
        /// that fails to parse throws, which the worker loop reports as 1.
        /// </summary>
        private int _retrieveContext()
        {
            string retVal;

            agent.GetRemoteWakeParam(appInstanceId, "ContextXML", out retVal);

            XDocument xDoc = XDocument.Parse(retVal);

            string maxSecondsInS0;
            if (!_tryExtractContextValue(xDoc, "MaxSecondsInS0", out maxSecondsInS0))
            {
                MaxSecondsInS0 = "";
                SecondsNextNoWakeDuration = "";
                return 1;
            }
            else
            {
                MaxSecondsInS0 = maxSecondsInS0;
            }

            string secondsNextNoWakeDuration;
            if (!_tryExtractContextValue(xDoc, "SecondsNextNoWakeDuration", out secondsNextNoWakeDuration))
            {
                MaxSecondsInS0 = "";
                SecondsNextNoWakeDuration = "";
                return 1;
            }
            else
            {
                SecondsNextNoWakeDuration = secondsNextNoWakeDuration;
            }

            return 0;
        }

        /// <summary>
        /// XPathSelectElement returns the first match, so any later duplicates are ignored. An
        /// empty element counts as found, with an empty value.
        /// </summary>
        private bool _tryExtractContextValue(XDocument doc, string elementName, out string val)
        {
            val = null;
            XElement element = doc.XPathSelectElement("/ContextInfo/" + elementName);
            if (element == null || element.Value == null)
            {
                return false;
            }
            val = element.Value;

            return true;
        }

        /// <summary>
        /// Reads SessionInfoXML and returns 1 in three cases: SessionId is missing or not
        /// GUID-shaped, neither WakeServerGUID nor WakeServerURI exists, or PlatformWakeState lacks
        /// any of its three attributes. Each such failure clears SessionId and WakeURI but leaves
        /// WakeState and the status properties as they were.
        /// </summary>
        private int _retrieveSessionData()
        {
            string retVal;

            agent.GetRemoteWakeParam(appInstanceId, "SessionInfoXML", out retVal);

            XDocument xDoc = XDocument.Parse(retVal);

            Guid guid;
            if (!_tryExtractGuid(xDoc, "SessionId", out guid))
            {
                SessionId = Guid.Empty;
                WakeURI = "";
                return 1;
            }

            string wakeServer;
            // WakeServerURI is consulted only when WakeServerGUID is absent, because the && stops
            // after the first successful lookup.
            if (!_tryExtractValue(xDoc, "WakeServerGUID", out wakeServer) && !_tryExtractValue(xDoc, "WakeServerURI", out wakeServer))
            {
                SessionId = Guid.Empty;
                WakeURI = "";
                return 1;
            }

            string state;
            string lanStatus;
            string wlanStatus;
            string subStatus;
            if (!_tryExtractWakeState(xDoc, out state, out lanStatus, out wlanStatus, out subStatus))
            {
                SessionId = Guid.Empty;
                WakeURI = "";

                return 1;
            }

            WakeState = state;

            // A state other than AVAILABLE still returns 0 and stores the statuses, but reports no
            // session. For example, state AVAILABLE with a valid SessionId sets SessionId and
            // WakeURI from the XML, while any other state leaves them as Guid.Empty and the empty
            // string.
            if (WakeState != "AVAILABLE")
            {
                SessionId = Guid.Empty;
                WakeURI = "";
            }
            else
            {
                SessionId = guid;
                WakeURI = wakeServer;
            }

            LanStatus = lanStatus;
            WlanStatus = wlanStatus;
            SubStatus = subStatus;

            return 0;
        }

        /// <summary>
        /// Checks the text against a regular expression before calling the Guid constructor, so
        /// input that fails the pattern yields false and Guid.Empty instead of an exception. The
        /// accepted shapes are 32 hex digits; five dashed groups of 8-4-4-4-12 hex digits,
        /// optionally wrapped in braces or parentheses; and the brace-enclosed list of hexadecimal
        /// fields.
        /// </summary>
        bool GuidTryParse(string candidate, out Guid output)
        {

            // Forcibly throw an exception to mimic the behavior of Guid.Parse().
            if (candidate == null)
            {
                throw new ArgumentNullException("s");
            }

            var rxStr = "^[A-Fa-f0-9]{32}$|"
                      + "^({|\\()?[A-Fa-f0-9]{8}-([A-Fa-f0-9]{4}-){3}[A-Fa-f0-9]{12}(}|\\))?$|"
                      + "^({)?[0xA-Fa-f0-9]{3,10}(, {0,1}[0xA-Fa-f0-9]{3,6}){2}, {0,1}({)([0xA-Fa-f0-9]{3,4}, {0,1}){7}[0xA-Fa-f0-9]{3,4}(}})$";

            var format = new System.Text.RegularExpressions.Regex(rxStr);
            var match = format.Match(candidate);
            output = (match.Success) ? new Guid(candidate) : Guid.Empty;

            return match.Success;
        }

        /// <summary>
        /// Fails when the element is missing or its text is not GUID-shaped, and guid is then
        /// Guid.Empty.
        /// </summary>
        private bool _tryExtractGuid(XDocument doc, string elementName, out Guid guid)
        {
            guid = new Guid();
            string val;
            if (!_tryExtractValue(doc, elementName, out val))
            {
                return false;
            }

            if (!GuidTryParse(val, out guid))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks up a direct child of the SessionInfo root; as in the context lookup, the first
        /// match wins.
        /// </summary>
        private bool _tryExtractValue(XDocument doc, string elementName, out string val)
        {
            val = null;
            XElement element = doc.XPathSelectElement("/SessionInfo/" + elementName);
            if (element==null || element.Value == null)
            {
                return false;
            }
            val = element.Value;

            return true;
        }

        /// <summary>
        /// Needs the PlatformWakeState element with LAN, WLAN and OTHER attributes; the element's
        /// text is the state, and OTHER fills subStatus. A missing attribute fails the whole lookup
        /// and leaves all outputs null.
        /// </summary>
        private bool _tryExtractWakeState(XDocument doc, out string state, out string lanStatus, out string wlanStatus, out string subStatus)
        {
            state = null;
            lanStatus = null;
            wlanStatus = null;
            subStatus = null;

            XElement element = doc.XPathSelectElement("/SessionInfo/PlatformWakeState");
            if (element==null || element.Value == null)
            {
                return false;
            }

            XAttribute lanAttr = element.Attribute("LAN");
            XAttribute wlanAttr = element.Attribute("WLAN");
            XAttribute otherAttr = element.Attribute("OTHER");

            if (lanAttr==null || wlanAttr==null || otherAttr==null)
            {
                return false;
            }

            lanStatus = lanAttr.Value;
            wlanStatus = wlanAttr.Value;
            subStatus = otherAttr.Value;

            state = element.Value;

            return true;
        }

        /// <summary>
        /// Does nothing if already enabled or if the agent was never created. Otherwise it blocks
        /// until the worker finishes, and the task's result code is not returned to the caller.
        /// </summary>
        public void enable()
        {
            if (enabled)
            {
              return;
            }

            if (agent == null)
            {
                return;
            }

            threadInterlock.executeTask(ThreadInterlock.Task.ENABLE);
        }

        /// <summary>
        /// Mirrors enable: acts only when enabled and when the agent exists.
        /// </summary>
        public void disable()
        {
            if (!enabled)
            {
                return;
            }

            if (agent == null)
            {
                return;
            }

            threadInterlock.executeTask(ThreadInterlock.Task.DISABLE);
        }

        /// <summary>
        /// Busy, normal mode and remote-wake mode are only sent while enabled, so calls made before
        /// enable() are dropped rather than queued.
        /// </summary>
        public void setBusy(bool isBusy)
        {
            if (!enabled)
            {
                return;
            }

            if (agent == null)
            {
                return;
            }

            threadInterlock.executeTask(isBusy ? ThreadInterlock.Task.SET_BUSY : ThreadInterlock.Task.SET_NOT_BUSY);
        }

        public void setNormalMode()
        {
            if (!enabled)
            {
                return;
            }

            if (agent == null)
            {
                return;
            }

            threadInterlock.executeTask(ThreadInterlock.Task.SET_NORMAL_MODE);
        }

        public void setRemoteWakeMode()
        {
            if (!enabled)
            {
                return;
            }

            if (agent == null)
            {
                return;
            }

            threadInterlock.executeTask(ThreadInterlock.Task.SET_REMOTEWAKE_MODE);
        }

        /// <summary>
        /// Invoked by the agent through the function pointer registered in _enable. Each known
        /// event first fetches its data synchronously on the worker thread, then raises the
        /// matching event on the calling thread. The event fires even when retrieval failed, so
        /// handlers may see cleared or earlier values. Unknown codes are ignored, and 0 is always
        /// returned.
        /// </summary>
        public UInt32 StatusCallback(UInt32 Event, UInt32 Parameter)
        {
            RemoteWakeEvents evt = (RemoteWakeEvents)Event;
            switch (evt)
            {
                case RemoteWakeEvents.REMOTE_WAKE_NEW_SESSION:
                    threadInterlock.executeTask(ThreadInterlock.Task.RETRIEVE_SESSION_DATA);
                    if (WakeSessionChanged != null)
                    {
                        WakeSessionChanged(this);
                    }
                    break;
                case RemoteWakeEvents.REMOTE_WAKE_GENERIC_WAKE:
                case RemoteWakeEvents.REMOTE_WAKE_TARGETED_WAKE:
                    threadInterlock.executeTask(ThreadInterlock.Task.RETRIEVE_WAKE_PACKET);
                    if (WakeEvent != null)
                    {
                        // targeted is true only for REMOTE_WAKE_TARGETED_WAKE; the generic case
                        // passes false.
                        WakeEvent(this, (evt == RemoteWakeEvents.REMOTE_WAKE_TARGETED_WAKE), LastWakePacket);
                    }
                    break;
                case RemoteWakeEvents.REMOTE_WAKE_CONTEXT_CHANGE:
                    threadInterlock.executeTask(ThreadInterlock.Task.RETRIEVE_CONTEXT);
                    if (WakeContextChanged != null)
                    {
                        WakeContextChanged(this);
                    }
                break;
            }
            return 0;
        }
    }
}
