/*
 * Drives two WoW back ends through one facade: CRtkWoWFunc for the REALTEK path and AgentHelper
 * from IntelRemoteWakeAPI for the INTEL path. InitWoW sets both up, CheckSupportWoW probes both,
 * and EnableWoW records the chosen type in the static m_CurEnableNIC. RegisterWoWServer,
 * SetWoWInfoToNiC and DisableWoW branch on that recorded type, so they act only after EnableWoW
 * has run for REALTEK or INTEL. On the REALTEK path the adapter list is read from the DLL into
 * m_NiCList, so adapter names can be mapped to the hardware IDs the DLL expects. DestroyWoW
 * releases both back ends.
 */
using IntelRemoteWakeAPI;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LanvaBex
{
    #region Structure of definition

    /// <summary>
    /// CheckSupportWoW returns NONE when neither probe succeeds; no method here produces
    /// ALL_SUPPORT, and EnableWoW treats it as a failure.
    /// </summary>
    public enum WoWSupportedNICType
    {
        NONE = -1,
        ALL_SUPPORT = 0,
        REALTEK = 1,
        INTEL = 2,
    }

    public enum WoWWakeupCode
    {
        /// <summary>
        /// Error-caused waked
        /// </summary>
        WoW_OTHERS = 0,
        /// <summary>
        /// default waked
        /// </summary>
        WoW_WAKEUP = 1,
        /// <summary>
        /// Missing ACK
        /// </summary>
        WoW_TIMEOUT = 2,
        /// <summary>
        /// ACK Lost
        /// </summary>
        WoW_ACK_LOST = 3
    }

    public enum BriveriaWoWReturnCode
    {
        //Returned huge positive numbers to tell something function result, or negative numbers tell what is error code.
        WoW_OK = 0,
        WoW_FAIL = -1,
        BAD_PARAMETER = -2
    }

    /// <summary>
    /// Most values come from the native registration call; RegisterWoWServer itself produces only
    /// Return_OK, CONET_SERVER_FIAL and UNEXPECT_ERROR.
    /// </summary>
    public enum WoWServerReturnCode
    {
        Return_OK = 0,
        CONET_SERVER_FIAL = -1,
        Miss_ID = 111,
        Verify_ID_FAIL = 101,
        UNEXPECT_ERROR = 999
    }

    /// <summary>
    /// The sequential Unicode layout must match the native record: each string is an inline buffer
    /// of 260 UTF-16 characters (520 bytes), so Marshal.SizeOf gives 3 × 520 + 4 = 1564 bytes per
    /// element.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct NiCInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string AdapterName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string HardwareID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string GUID;                                        //NiC Guid
        public int iNiCType;
    }
    #endregion 
   
    public class CWoWFuncInterface
    {
        private static CWoWFuncInterface m_instance = null;

        /// <summary>
        /// Static, so the recorded type is shared by all instances; neither DisableWoW nor
        /// DestroyWoW resets it.
        /// </summary>
        private static WoWSupportedNICType m_CurEnableNIC = WoWSupportedNICType.NONE;
        /// <summary>
        /// Holds the records last read by GetSupportWoWNiCList; SetAllowWakeUpByNiC looks up
        /// hardware IDs here by adapter name.
        /// </summary>
        private List<NiCInfo> m_NiCList = new List<NiCInfo>();

        /// <summary>
        /// Constructed during type initialization, before InitWoW calls its Init.
        /// </summary>
        private static AgentHelper m_IntelInstance = new AgentHelper();

        /// <summary>
        /// Lazy singleton, created without a lock.
        /// </summary>
        public static CWoWFuncInterface getInstance()
        {
            if (m_instance == null)
            {
                m_instance = new CWoWFuncInterface();
            }
            return m_instance;

        }

        #region Public CS Wrapper functions
        /// <summary>
        /// The native init result is only logged, not returned. An exception from the native call
        /// is caught below and also skips the AgentHelper Init in the same try.
        /// </summary>
        public void InitWoW()
        {
            try
            {
                if (CRtkWoWFunc.GetInstance().RtkWoWInit())
                {
                    CAssistFunc.GetInstance().WriteLog("[InitWoW] Init success");
                }
                else
                {
                    CAssistFunc.GetInstance().WriteLog("[InitWoW] Init fail");
                }

                if (m_IntelInstance != null)
                {
                    m_IntelInstance.Init();
                }
            }
            catch (Exception exc)
            {
                CAssistFunc.GetInstance().WriteLog("[InitWoW] " + exc.Message);
            }
        }

        /// <summary>
        /// An exception from the native destroy skips the AgentHelper Destroy that follows, because
        /// both share one try.
        /// </summary>
        public void DestroyWoW()
        {
            try
            {
                // The list is emptied; GetSupportWoWNiCList fills it again on the next Realtek call.
                if (m_NiCList != null)
                {
                    m_NiCList.Clear();
                }

                CRtkWoWFunc.GetInstance().RtkWoWDestroy();

                m_IntelInstance.Destroy();
            }
            catch (Exception exc)
            {
                CAssistFunc.GetInstance().WriteLog("[DestroyWoW] " + exc.Message);
            }
        }

        //Enable Wow
        public BriveriaWoWReturnCode EnableWoW(WoWSupportedNICType NICType, out IntelRemoteWakeInfo intelWakeInfo)
        {
            // Assigned first so the out value is always a non-null object; its fields stay null on
            // every path except INTEL success.
            intelWakeInfo = new IntelRemoteWakeInfo();
            try
            {
                // The type is recorded before the back end is called, so it stays set even when
                // enabling fails or throws.
                if (NICType == WoWSupportedNICType.REALTEK)
                {
                    //Informs current NIC
                    m_CurEnableNIC = WoWSupportedNICType.REALTEK;
                    return CRtkWoWFunc.GetInstance().RtkWoWEnable();
                }
                else if (NICType == WoWSupportedNICType.INTEL)
                {
                    m_CurEnableNIC = WoWSupportedNICType.INTEL;
                    // AgentHelper.Enable fills six slots in a fixed order, which are copied below
                    // to appId, deviceName, apiKeyId, secretKey, sessionId and wakeUri; only a
                    // return of 1 counts as success.
                    string[] arrIntelAgentInfo = new string[6];
                    //Get Intel Agent Info
                    if (m_IntelInstance.Enable(ref arrIntelAgentInfo) == 1)
                    {
                        intelWakeInfo.appId = arrIntelAgentInfo[0];
                        intelWakeInfo.deviceName = arrIntelAgentInfo[1];
                        intelWakeInfo.apiKeyId = arrIntelAgentInfo[2];
                        intelWakeInfo.secretKey = arrIntelAgentInfo[3];
                        intelWakeInfo.sessionId = arrIntelAgentInfo[4];
                        intelWakeInfo.wakeUri = arrIntelAgentInfo[5];

                        return BriveriaWoWReturnCode.WoW_OK;
                    }
                    else
                    {
                        return BriveriaWoWReturnCode.WoW_FAIL;
                    }
                }
                else
                {
                    // NONE and ALL_SUPPORT end up here and leave m_CurEnableNIC unchanged.
                    return BriveriaWoWReturnCode.WoW_FAIL;
                }
            }
            catch (Exception)
            {
                CAssistFunc.GetInstance().WriteLog("[EnableWoW Exception]");
                return BriveriaWoWReturnCode.WoW_FAIL;
            }
        }


        //Disable Wow
        public BriveriaWoWReturnCode DisableWoW()
        {
            try
            {
                // Wake permission is withdrawn from every listed adapter first; a failure there is
                // only logged, and the native disable still runs.
                if (m_CurEnableNIC == WoWSupportedNICType.REALTEK)
                {
                    // GetSupportWoWNiCList runs first as the argument, refreshing m_NiCList just
                    // before SetAllowWakeUpByNiC reads it.
                    if (!SetAllowWakeUpByNiC(GetSupportWoWNiCList(), false))
                    {
                        CAssistFunc.GetInstance().WriteLog("[DisableWoW] SetAllowWakeUpByNiC fail");
                    }

                    return CRtkWoWFunc.GetInstance().RtkWoWDisable();
                }
                else if (m_CurEnableNIC == WoWSupportedNICType.INTEL)
                {
                    // Enable treats 1 as success, but here only 257 counts as success.
                    if (m_IntelInstance.Disable() == 257)
                    {
                        return BriveriaWoWReturnCode.WoW_OK;
                    }
                    else
                    {
                        return BriveriaWoWReturnCode.WoW_FAIL;
                    }
                }
                else
                {
                    // With no supported type recorded, EnableWoW chose no back end, so this
                    // reports success without calling either one.
                    return BriveriaWoWReturnCode.WoW_OK;
                }


            }
            catch (Exception)
            {
                CAssistFunc.GetInstance().WriteLog("[DisableWoW Exception]");
                return BriveriaWoWReturnCode.WoW_FAIL;
            }
        }

        /// <summary>
        /// Both probes always run, each in its own try, so a failure in one does not hide the
        /// other. A probe that throws counts as false, and when both report support INTEL is chosen
        /// over REALTEK.
        /// </summary>
        public WoWSupportedNICType CheckSupportWoW()
        {
            bool ret_Realtek = false;
            bool ret_Intel = false;

            try
            {
                ret_Realtek = CRtkWoWFunc.GetInstance().RtkWoWFindAdapter();
                CAssistFunc.GetInstance().WriteLog("[CheckSupportWoW] Realtek " + Convert.ToString(ret_Realtek));
            }
            catch (Exception)
            {
                CAssistFunc.GetInstance().WriteLog("[CheckSupportWoW] Realtek Exception");
                // A failed probe counts as no support from that vendor; the other is still asked.
            }

            try
            {
                ret_Intel = m_IntelInstance.IsSupported();
                CAssistFunc.GetInstance().WriteLog("[CheckSupportWoW] Intel " + Convert.ToString(ret_Intel));
            }
            catch (Exception)
            {
                CAssistFunc.GetInstance().WriteLog("[CheckSupportWoW] Intel Exception");
            }

            if (ret_Intel)
            {
                return WoWSupportedNICType.INTEL;
            }
            else if (ret_Realtek)
            {
                return WoWSupportedNICType.REALTEK;
            }
            else
            {
                return WoWSupportedNICType.NONE;
            }
        }

        public WoWServerReturnCode RegisterWoWServer(string ServerURL)
        {
            // Only the empty string is rejected here; null passes this test and goes on to the
            // branches below.
            if (ServerURL == "")
            {
                return WoWServerReturnCode.CONET_SERVER_FIAL;
            }

            if (m_CurEnableNIC == WoWSupportedNICType.REALTEK)
            {
                try
                {
                    if (ServerURL != "")
                    {
                        return CRtkWoWFunc.GetInstance().RtkWoWRegisterServer(ServerURL);
                    }
                    else
                    {
                        return WoWServerReturnCode.CONET_SERVER_FIAL;

                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("[RegisterWoWServer Error] [Realtek] " + ex.Message);
                    return WoWServerReturnCode.UNEXPECT_ERROR;
                }

            }
            else if (m_CurEnableNIC == WoWSupportedNICType.INTEL)
            {
                try
                {
                    //Do not have to register, because SessionID have been gotten from AgentHelper.Enable
                    return WoWServerReturnCode.Return_OK;
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("[RegisterWoWServer Error] [Intel] " + ex.Message);
                    return WoWServerReturnCode.UNEXPECT_ERROR;
                }
            }
            else
            {
                // Reached when EnableWoW has not recorded REALTEK or INTEL.
                return WoWServerReturnCode.UNEXPECT_ERROR;
            }
        }
        #endregion

        #region PrivateFunctions
        /// <summary>
        /// Get the NiC list back from C layer
        /// </summary>
        /// <returns>string[]: NiC List</returns>
        private string[] GetSupportWoWNiCList()
        {
            int arraySize;
            IntPtr arrayPtr;
            string[] returnArr = null;

            // The cache is cleared only when the DLL call succeeds; on failure m_NiCList keeps its
            // old contents and null is returned.
            if (CRtkWoWFunc.GetInstance().GetWoWNiCList(out arrayPtr, out arraySize))
            {
                if (m_NiCList.Count > 0)
                    m_NiCList.Clear();

                // A size of zero or less leaves the cache empty and returns null, which
                // SetAllowWakeUpByNiC treats as failure.
                if (arraySize > 0)
                {
                    returnArr = new string[arraySize];

                    int elementSize = Marshal.SizeOf(typeof(NiCInfo));

                    for (int iCnt = 0; iCnt < arraySize; iCnt++)
                    {
                        // Each record is copied into a managed NiCInfo, then the pointer moves
                        // ahead by the marshaled size. With 1564-byte elements, record 2 is read
                        // at base + 3128.
                        var element = (NiCInfo)Marshal.PtrToStructure(arrayPtr, typeof(NiCInfo));

                        m_NiCList.Add(element);

                        // Only adapter names are returned; the hardware IDs stay in the cache for
                        // the lookup in SetAllowWakeUpByNiC.
                        returnArr[iCnt] = element.AdapterName;

                        arrayPtr = new IntPtr(arrayPtr.ToInt64() + elementSize);
                    }
                }
            }
            return returnArr;
        }
        #endregion

        #region realtek only function
        /// <summary>
        /// Allow or disallow wake-up by each listed NiC through the Realtek DLL
        /// </summary>
        /// <param name="arrayNiCName">NiC list data of adapter name.</param>
        /// <param name="ChangedStatus">Disable == false; Enable == true</param>
        private bool SetAllowWakeUpByNiC(string[] arrayNiCName, bool ChangedStatus)
        {
            // Null or empty input returns false without calling the DLL.
            if (arrayNiCName != null && arrayNiCName.Length > 0)
            {
                int iNiCSize = arrayNiCName.Length;

                string[] arrayID = new string[iNiCSize];

                // Each name is checked against the whole cache. When several records share a name
                // the last match wins, and a name with no match leaves a null in arrayID, which is
                // still passed on with the full count.
                for (int index = 0; index < iNiCSize; ++index)
                {
                    m_NiCList.ForEach(delegate (NiCInfo item)
                    {
                        if (item.AdapterName == arrayNiCName[index])
                        {
                            arrayID[index] = item.HardwareID;
                        }
                    });
                }
                return CRtkWoWFunc.GetInstance().SetAllowWoWByNiC(arrayID, iNiCSize, ChangedStatus);
            }
            else
            {
                return false;
            }
        }

        public BriveriaWoWReturnCode SetWoWInfoToNiC()
        {
            if (m_CurEnableNIC == WoWSupportedNICType.REALTEK)
            {

                // A wake-permission failure is only logged, and the offload still runs; exceptions
                // from this step are outside the try below and reach the caller.
                if (!SetAllowWakeUpByNiC(GetSupportWoWNiCList(), true))
                {
                    CAssistFunc.GetInstance().WriteLog("[SetWoWInfoToNiC] Set value fail");

                }
                try
                {
                    return CRtkWoWFunc.GetInstance().RtkWoWOffloadToNiC();
                }
                catch (Exception)
                {
                    CAssistFunc.GetInstance().WriteLog("[SetWoWInfoToNiC][Offload to Realtek fail]");
                    return BriveriaWoWReturnCode.WoW_FAIL;
                }
            }
            else if (m_CurEnableNIC == WoWSupportedNICType.INTEL)
            {
                // INTEL needs no offload step here, so nothing is sent to the NIC.
                return BriveriaWoWReturnCode.WoW_OK;
            }
            else
            {
                // Reached when EnableWoW has not recorded a supported type.
                CAssistFunc.GetInstance().WriteLog("[SetWoWInfoToNiC][Offload to Intel fail]");
                return BriveriaWoWReturnCode.WoW_FAIL;
            }
        }

        /// <summary>
        /// Always forwards to the native ToSleep, whatever type m_CurEnableNIC holds; exceptions
        /// are not caught here.
        /// </summary>
        public WoWWakeupCode SetToSleep(bool Hibernate)
        {
            return CRtkWoWFunc.GetInstance().SetToSleep(Hibernate);
        }

        public bool GetManufacturer()
        {
            try
            {
                // A missing DLL or entry point throws here and is reported as false, the same as a
                // negative answer.
                return CRtkWoWFunc.GetInstance().GetDeviceManufacturer();
            }
            catch (Exception exc)
            {
                CAssistFunc.GetInstance().WriteLog("[GetManufacturer] " + exc.Message);
                return false;
            }
        }

        /// <summary>
        /// The path is passed unchanged to CAssistFunc, which appends the log file name directly to
        /// it.
        /// </summary>
        public void EnableDbgLogFile(string LogPath)
        {
            CAssistFunc.GetInstance().EnableDbgLog(LogPath);
        }

        public void DisableDbgLogFile()
        {
            CAssistFunc.GetInstance().DisableDbgLog();
        }

        #endregion
    }
}
