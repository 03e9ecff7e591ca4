/*
 * Declares the COM dual interface through which the agent is reached, plus the event codes its
 * status callback delivers, the return codes, and the stdcall delegate type used for that
 * callback. Every interface method takes the caller's application instance GUID as its first
 * argument.
 */
using System;
using System.Runtime.InteropServices;

namespace Intel.RemoteWake.WakeClientLib
{
    /// <summary>
    /// For a dual interface the declared method order fixes the vtable slots, so the members must
    /// not be reordered.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("5c9fcd8f-cea8-4e19-b089-8097c2139256")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
    internal interface IRemoteWakeAgentAPI
    {
        /// <summary>
        /// StatusCallback is marshaled as a raw function pointer, so the managed delegate must stay
        /// reachable for as long as the agent may call it.
        /// </summary>
        [DispId(1)]
        void Enable([In] Guid appInstanceId,
                    [In, MarshalAs(UnmanagedType.BStr)] string bsClientVersion,
                    [In, MarshalAs(UnmanagedType.FunctionPtr)] SetStatusDelegate StatusCallback);

        [DispId(2)]
        void Disable([In] Guid appInstanceId);

        [DispId(3)]
        void GetRemoteWakeParam([In] Guid appInstanceId, [In, MarshalAs(UnmanagedType.BStr)] string bsKey, [MarshalAs(UnmanagedType.BStr)] out string pbsRetValue);

        [DispId(4)]
        void SetRemoteWakeParam([In] Guid appInstanceId, [In, MarshalAs(UnmanagedType.BStr)] string bsKey, [In, MarshalAs(UnmanagedType.BStr)] string bsValue);
    }

    public enum RemoteWakeEvents : uint
    {
        REMOTE_WAKE_NEW_SESSION = 0x00009500,
        REMOTE_WAKE_CONTEXT_CHANGE = 0x00009501,
        REMOTE_WAKE_GENERIC_WAKE = 0x00009502,
        REMOTE_WAKE_TARGETED_WAKE = 0x00009503,
    };

    public enum ReturnCode : int
    {
        S_SUCCESS = 0x00000000,
        E_REMOTE_WAKE_AGENT_NOT_FOUND = unchecked((int) 0x80049501),
        E_INTERNAL_ERROR = unchecked((int) 0x80049502),
        E_INVALID_PARAMETER = unchecked((int) 0x80049503),
        E_KEY_NOT_SUPPORTED = unchecked((int) 0x80049504),
        E_UNSUPPORTED_VERSION = unchecked((int) 0x80049505),
        E_NOT_INITIALIZED = unchecked((int) 0x80049506),
    };

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 SetStatusDelegate(UInt32 Event, UInt32 Parameter);
}
