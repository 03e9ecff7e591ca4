namespace LanvaBex
{
    /// <summary>
    /// IntelRemoteWakeInfo is used by CWoWFuncInterface to return the remote wake info from the Intel agent to the caller
    /// </summary>
    public class IntelRemoteWakeInfo
    {
        /// <summary>
        /// Filled by CWoWFuncInterface.EnableWoW from a six-element array in a fixed order; a
        /// property left null means that slot was not set.
        /// </summary>
        public string deviceName { get; set; }
        public string appId { get; set; }
        public string apiKeyId { get; set; }
        public string secretKey { get; set; }
        public string sessionId { get; set; }
        public string wakeUri { get; set; }
    }
}
