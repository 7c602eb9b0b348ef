/*
 * Registers a COM message filter on the current thread for as long as this object lives, keeping
 * the filter it replaced and putting it back on Dispose or finalization. While it is registered,
 * incoming COM calls are always accepted. A call the callee rejects is retried after 100
 * milliseconds. Window messages that arrive while an outgoing call is pending are neither
 * dispatched nor allowed to cancel the call. CoRegisterMessageFilter works per thread, so the pool
 * workers create and dispose the filter on their own STA thread with a using block around their
 * whole run loop.
 */
using System;
using System.Runtime.InteropServices;

namespace Midalin.WRS.ThreadHelper
{
	/// <summary>
	/// This class handles the process of STA Quirks
	/// when dealing with apartment/multithreaded model
	/// interfaces
	/// To be created at the start of the thread function implementation
	/// </summary>
	internal class MessageFilter : MarshalByRefObject, IMessageFilter, IDisposable
	{
//call accepted and being processed
		private const int SERVERCALL_ISHANDLED = 0;

//keep waiting for the reply and do not dispatch the message
		private const int PENDINGMSG_WAITNOPROCESS = 1;

//has the object been disposed
		private bool disposed;

//instance of the old filter
		private IMessageFilter oldFilter;

		/// <summary>
		/// Imports the CoRegisterMessageFilterMethod from ole32.dll, has to be done as it has not previously been
		/// ported to C#
		/// </summary>
		/// <param name="lpMessageFilter">
		/// An interface pointer to the IMessageFilter to be registered. If lpMessageFilter is NULL, any
		/// previously registered filter is revoked and there is no new filter.
		/// </param>
		/// <param name="lplpMessageFilter">
		/// A pointer to an address which receives the interface pointer to the application's previously registered
		/// IMessageFilter interface, if one exists. If there was no previous registration, NULL is returned.
		/// </param>
		[DllImport("ole32.dll", EntryPoint = "CoRegisterMessageFilter")]
		private static extern int CoRegisterMessageFilter(IMessageFilter lpMessageFilter,
			out IMessageFilter lplpMessageFilter);

		/// <summary>
		/// Registers this message filter for the current thread
		/// and stores the previously registered filter so that it can be restored on dispose
		/// </summary>
		internal MessageFilter()
		{
			// Must be false before registering, so that a later Dispose restores the saved filter.
			disposed = false;

			//register the message filter
			CoRegisterMessageFilter(this, out oldFilter);
		}

		/// <summary>
		/// Destructor that calls the dispose method
		/// </summary>
		~MessageFilter()
		{
			//call the dispose method
			Dispose();
		}

		/// <summary>
		/// Dispose method that sorts out the removal of the object
		/// </summary>
		public void Dispose()
		{
			// The guard makes any second Dispose call, explicit or from the finalizer, do nothing,
			// so the saved filter is restored at most once.
			if ( !disposed )
			{
				//message out
				IMessageFilter NotOld;

				//restore the old filter
				CoRegisterMessageFilter(oldFilter, out NotOld);

				// The returned filter is this object, now replaced by the saved one, so the out
				// value is ignored.
				disposed = true;
				// After an explicit Dispose, the finalizer is suppressed so the restore is not
				// attempted again from the finalizer thread.
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Method to determine the veracity of the calls being made
		/// </summary>
		/// <param name="dwCallType"></param>
		/// <param name="threadIdCaller"></param>
		/// <param name="dwTickCount"></param>
		/// <param name="lpInterfaceInfo"></param>
		/// <returns>
		/// ServerCallHandled: To enable the call, the function should return ServerCallHandled (0). 
		/// </returns>
		int IMessageFilter.HandleInComingCall(
			int dwCallType,
			IntPtr threadIdCaller,
			int dwTickCount,
			IntPtr lpInterfaceInfo)
		{
			//allow the call
			return SERVERCALL_ISHANDLED;
		}

		/// <summary>
		/// Method to allow or disallow retry
		/// </summary>
		/// <param name="threadIDCallee">Identifies the thread of the call recipient.</param>
		/// <param name="dwTickCount">Value indicating the amount of time in milliseconds that have elapsed since the callee was given this initial rejection notification.</param>
		/// <param name="dwRejectType">A reason code describing the reason the call was refuished.</param>
		/// <returns></returns>
		int IMessageFilter.RetryRejectedCall(
			IntPtr threadIDCallee,
			int dwTickCount,
			int dwRejectType)
		{
			//retry the call after 100 milliseconds
			return 100;
		}

		/// <summary>
		/// Method to actually handle the process of the call
		/// </summary>
		/// <param name="threadIDCallee">Identifies the thread identifier of the call recipient. This is the value returned by the GetCurrentThreadId function on the recipient's synchronous thread</param>
		/// <param name="dwTickCount">Indicates how much time has elapsed since the outgoing call was made, in milliseconds</param>
		/// <param name="dwPendingType">Identifies the source of the incoming message on which the application is waiting</param>
		/// <returns></returns>
		int IMessageFilter.MessagePending(
			IntPtr threadIDCallee,
			int dwTickCount,
			int dwPendingType)
		{
			//keep waiting, do not dispatch the message
			return PENDINGMSG_WAITNOPROCESS;
		}
	}
}
