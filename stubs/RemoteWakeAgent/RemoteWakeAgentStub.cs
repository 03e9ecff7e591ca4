// Stand-in for the Intel remote wake agent, the device service that Wake reaches as the COM class
// RemoteWakeAgentAPI (IRemoteWakeAgentAPI); the agent is not on this machine. Compiled into the
// 006 assembly because the interface is internal.
// Settings (environment):
//   REMOTEWAKE_AGENT   path of a key=value file; the agent is present only while the file exists
//                      (checked when the agent is created, the file is read on Enable). Keys:
//                      HibernateSupported, PlatformType, WakeServerGUID, WakeServerURI,
//                      PlatformWakeState, LAN, WLAN, OTHER, MaxSecondsInS0,
//                      SecondsNextNoWakeDuration, WakePacketContents, WakeType (Targeted|Generic).
//                      A key left out leaves its element or attribute out of the XML answers.
//   REMOTEWAKE_RECORD  optional file to which Enable, Disable and every parameter set are appended.
// Each Enable starts a new session (new SessionId) and reports it from the agent's own thread;
// while enabled the file is watched: a new WakePacketContents reports a wake (targeted when
// WakeType=Targeted), a change of MaxSecondsInS0 / SecondsNextNoWakeDuration a context change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;

namespace Intel.RemoteWake.WakeClientLib
{
    class RemoteWakeAgentAPI : IRemoteWakeAgentAPI
    {
        readonly string settingFile = Environment.GetEnvironmentVariable("REMOTEWAKE_AGENT");
        readonly Dictionary<string, string> kept = new Dictionary<string, string>();
        Dictionary<string, string> setting;
        Guid sessionId;
        volatile int generation;

        public RemoteWakeAgentAPI()
        {
            if (string.IsNullOrEmpty(settingFile) || !File.Exists(settingFile))
                throw new COMException("Remote wake agent not found", (int)ReturnCode.E_REMOTE_WAKE_AGENT_NOT_FOUND);
        }

        public void Enable(Guid appInstanceId, string bsClientVersion, SetStatusDelegate StatusCallback)
        {
            Record("Enable " + bsClientVersion);
            setting = Read();
            sessionId = Guid.NewGuid();
            int gen = ++generation;
            new Thread(() => Report(gen, StatusCallback)) { IsBackground = true }.Start();
        }

        public void Disable(Guid appInstanceId)
        {
            Record("Disable");
            generation++;
        }

        public void GetRemoteWakeParam(Guid appInstanceId, string bsKey, out string pbsRetValue)
        {
            if (setting == null)
                throw new COMException("Not enabled", (int)ReturnCode.E_NOT_INITIALIZED);
            if (bsKey == "SessionInfoXML")
            {
                var info = new XElement("SessionInfo", new XElement("SessionId", sessionId.ToString()));
                foreach (string key in new[] { "WakeServerGUID", "WakeServerURI" })
                    if (setting.ContainsKey(key))
                        info.Add(new XElement(key, setting[key]));
                if (setting.ContainsKey("PlatformWakeState"))
                {
                    var state = new XElement("PlatformWakeState", setting["PlatformWakeState"]);
                    foreach (string key in new[] { "LAN", "WLAN", "OTHER" })
                        if (setting.ContainsKey(key))
                            state.SetAttributeValue(key, setting[key]);
                    info.Add(state);
                }
                pbsRetValue = info.ToString();
            }
            else if (bsKey == "ContextXML")
            {
                var context = new XElement("ContextInfo");
                foreach (string key in new[] { "MaxSecondsInS0", "SecondsNextNoWakeDuration" })
                    if (setting.ContainsKey(key))
                        context.Add(new XElement(key, setting[key]));
                pbsRetValue = context.ToString();
            }
            else if (kept.ContainsKey(bsKey))
                pbsRetValue = kept[bsKey];
            else if (bsKey == "HibernateSupported" || bsKey == "PlatformType" || bsKey == "WakePacketContents")
                pbsRetValue = Value(setting, bsKey);
            else
                throw new COMException("Key not supported", (int)ReturnCode.E_KEY_NOT_SUPPORTED);
        }

        public void SetRemoteWakeParam(Guid appInstanceId, string bsKey, string bsValue)
        {
            Record(bsKey + "=" + bsValue);
            kept[bsKey] = bsValue;
        }

        // Runs on the agent's own thread, so the callback never comes from inside one of the calls above.
        void Report(int gen, SetStatusDelegate callback)
        {
            if (gen == generation)
                callback((uint)RemoteWakeEvents.REMOTE_WAKE_NEW_SESSION, 0);
            while (gen == generation)
            {
                Thread.Sleep(100);
                Dictionary<string, string> last = setting, now = Read();
                if (now.Count == 0)
                    continue; // file being rewritten
                setting = now;
                if (Value(now, "WakePacketContents") != null && Value(now, "WakePacketContents") != Value(last, "WakePacketContents"))
                    callback((uint)(Value(now, "WakeType") == "Targeted" ? RemoteWakeEvents.REMOTE_WAKE_TARGETED_WAKE : RemoteWakeEvents.REMOTE_WAKE_GENERIC_WAKE), 0);
                if (Value(now, "MaxSecondsInS0") != Value(last, "MaxSecondsInS0") || Value(now, "SecondsNextNoWakeDuration") != Value(last, "SecondsNextNoWakeDuration"))
                    callback((uint)RemoteWakeEvents.REMOTE_WAKE_CONTEXT_CHANGE, 0);
            }
        }

        Dictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>();
            try
            {
                foreach (string line in File.ReadAllLines(settingFile))
                    if (line.IndexOf('=') > 0)
                        values[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
            catch (IOException)
            {
            }
            return values;
        }

        static string Value(Dictionary<string, string> values, string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : null;
        }

        static void Record(string line)
        {
            string path = Environment.GetEnvironmentVariable("REMOTEWAKE_RECORD");
            if (!string.IsNullOrEmpty(path))
                File.AppendAllText(path, line + "\n");
        }
    }
}
