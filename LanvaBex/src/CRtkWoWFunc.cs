/*
 * Wraps the native WoW DLL in one shared object whose public methods forward one-to-one to the
 * imported entry points. Nothing here catches exceptions, so a missing DLL or entry point surfaces
 * as the runtime's P/Invoke exception at the first call that needs it; callers in
 * CWoWFuncInterface catch this in some places. Native bool results are marshaled as 4-byte Win32
 * BOOL values, and return codes arrive as the integer values of the matching enums. The DLL is
 * loaded lazily, so nothing is checked until a wrapper is first called.
 */
using System;
using System.Runtime.InteropServices;

namespace LanvaBex
{
    public class CRtkWoWFunc
    {
        #region Realtek_DLL_RegFunctions
        [DllImport("AsWoWDLL.dll", EntryPoint = "BriveriaWoWInit")]
        private static extern bool BriveriaWoWInit();

        [DllImport("AsWoWDLL.dll", EntryPoint = "BriveriaWoWDestroy")]
        private static extern void BriveriaWoWDestroy();

        [DllImport("AsWoWDLL.dll", EntryPoint = "EnableBriveriaWoW")]
        private static extern BriveriaWoWReturnCode EnableBriveriaWoW();

        [DllImport("AsWoWDLL.dll", EntryPoint = "DisableBriveriaWoW")]
        private static extern BriveriaWoWReturnCode DisableBriveriaWoW();

        [DllImport("AsWoWDLL.dll", EntryPoint = "BriveriaWoWGetManufacturer")]
        private static extern bool BriveriaWoWGetManufacturer();

        [DllImport("AsWoWDLL.dll", EntryPoint = "BriveriaWoWFindWoWAdapter")]
        private static extern bool BriveriaWoWFindWoWAdapter();

        /// <summary>
        /// On success the DLL writes the address of a contiguous array of size NiCInfo records, and
        /// CWoWFuncInterface.GetSupportWoWNiCList walks it using the structure's marshaled size.
        /// </summary>
        [DllImport("AsWoWDLL.dll", EntryPoint = "BriveriaWoWGetWoWNiCList", CallingConvention = CallingConvention.Cdecl)]       //CallingConvention.Cdecl is for parsing pointer-to-list
        private static extern bool BriveriaWoWGetWoWNiCList(out IntPtr arrayPtr, out int size);

        /// <summary>
        /// With CharSet.Unicode each array element is passed as a UTF-16 string pointer, and
        /// deviceNumbers tells the DLL how many entries to read.
        /// </summary>
        [DllImport("AsWoWDLL.dll", EntryPoint = "BriveriaWoWIsAllowWowbyNIC", CharSet = CharSet.Unicode)]
        private static extern bool BriveriaWoWIsAllowWowbyNIC(string[] arrayDeviceID, int deviceNumbers, bool bIsEnable);

        [DllImport("AsWoWDLL.dll", EntryPoint = "BriveriaWoWRegistWoWServer", CharSet = CharSet.Unicode)]
        private static extern WoWServerReturnCode BriveriaWoWRegistWoWServer(string strURL);

        [DllImport("AsWoWDLL.dll", EntryPoint = "BriveriaWoWOffloadToNIC")]
        private static extern BriveriaWoWReturnCode BriveriaWoWOffloadToNIC();

        [DllImport("AsWoWDLL.dll", EntryPoint = "ToSleep")]
        private static extern WoWWakeupCode ToSleep(bool bIsHibernate);
        #endregion
        
        private static CRtkWoWFunc m_instance;
        /// <summary>
        /// Creates the shared wrapper lazily without a lock; apart from this static field the
        /// wrapper holds no state.
        /// </summary>
        public static CRtkWoWFunc GetInstance()
        {
            if (m_instance == null)
                m_instance = new CRtkWoWFunc();
            return m_instance;
        }

        #region Realtek_export_function
        /// <summary>
        /// The result goes back to CWoWFuncInterface.InitWoW, which only logs it.
        /// </summary>
        public bool RtkWoWInit()
        {
            return BriveriaWoWInit();
        }

        public void RtkWoWDestroy()
        {
            BriveriaWoWDestroy();
        }

        public BriveriaWoWReturnCode RtkWoWEnable()
        {
            return EnableBriveriaWoW();
        }

        public BriveriaWoWReturnCode RtkWoWDisable()
        {
            return DisableBriveriaWoW();
        }

        public bool RtkWoWFindAdapter()
        {
            return BriveriaWoWFindWoWAdapter();
        }

        public bool GetWoWNiCList(out IntPtr arrPtr, out int arrSize)
        {
            return BriveriaWoWGetWoWNiCList(out arrPtr, out arrSize);
        }

        public bool SetAllowWoWByNiC(string[] arrDevID, int devNums, bool bIsEnable)
        {
            return BriveriaWoWIsAllowWowbyNIC(arrDevID, devNums, bIsEnable);
        }

        public WoWServerReturnCode RtkWoWRegisterServer(string ServURL)
        {
            return BriveriaWoWRegistWoWServer(ServURL);
        }

        public BriveriaWoWReturnCode RtkWoWOffloadToNiC()
        {
            return BriveriaWoWOffloadToNIC();
        }

        /// <summary>
        /// Passes the hibernate choice straight to the native ToSleep and returns the wake reason
        /// it reports as one of the WoWWakeupCode values.
        /// </summary>
        public WoWWakeupCode SetToSleep(bool bGoHibernate)
        {
            return ToSleep(bGoHibernate);
        }

        public bool GetDeviceManufacturer()
        {
            return BriveriaWoWGetManufacturer();
        }
        #endregion
    }
}
