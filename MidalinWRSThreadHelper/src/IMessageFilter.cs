/*
 * Declares the COM message filter interface as an IUnknown-based import, so managed code can
 * implement it and answer COM callbacks about incoming calls, rejected outgoing calls and messages
 * pending during a call.
 */
using System;
using System.Runtime.InteropServices;

namespace Midalin.WRS.ThreadHelper
{
    #region COM MessageFilter definition
    [ComImport, Guid("00000016-0000-0000-C000-000000000046"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMessageFilter
    {
        /// <summary>
        /// PreserveSig hands back the integer result as is instead of turning it into an exception.
        /// </summary>
        [PreserveSig]
        int HandleInComingCall(
            [In] int dwCallType,
            [In] IntPtr hTaskCaller,
            [In] int dwTickCount,
            [In] IntPtr lpInterfaceInfo);

        [PreserveSig]
        int RetryRejectedCall(
            [In] IntPtr hTaskCallee,
            [In] int dwTickCount,
            [In] int dwRejectType);

        [PreserveSig]
        int MessagePending(
            [In] IntPtr hTaskCallee,
            [In] int dwTickCount,
            [In] int dwPendingType);
    }
    #endregion
}
