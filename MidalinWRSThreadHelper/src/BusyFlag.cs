/*
 * A reentrant lock that records its owning thread and a hold count. Acquiring waits on this
 * object's monitor until the flag is free or already owned by the caller. Freeing lowers the
 * count, and at zero clears the owner and wakes one waiter. A free call from a thread that does
 * not own the flag does nothing.
 */
using System.Threading;

namespace Midalin.WRS.ThreadHelper
{
	public class BusyFlag
	{
		protected Thread _busyflag = null;
		protected int _busycount;

		public void getBusyFlag()
		{
			lock ( this )
			{
				while ( !tryGetBusyFlag() )
				{
					try
					{
						// Wait releases this monitor so the owner can free the flag. Any exception
						// during the wait is swallowed and the attempt repeats.
						System.Threading.Monitor.Wait( this );
					}
					catch
					{
					}
				}
			}
		}

		public bool tryGetBusyFlag()
		{

			lock ( this )
			{
				if ( _busyflag == null )
				{
					_busyflag = Thread.CurrentThread;
					_busycount = 1;
					return true;
				}
				else if ( _busyflag == Thread.CurrentThread )
				{
					_busycount++;
					return true;
				}
				else
				{
					return false;
				}
			}

		}

		public void freeBusyFlag()
		{
			lock ( this )
			{
				if ( getBusyFlagOwner() == Thread.CurrentThread )
				{
					_busycount--;
					if ( _busycount == 0 )
					{
						_busyflag = null;
						// Only the release to zero pulses, waking one waiter to retry
						// tryGetBusyFlag.
						Monitor.Pulse( this );
					}
				}
			}
		}

		public Thread getBusyFlagOwner()
		{
			Thread ret;
			lock ( this )
			{
				ret = _busyflag;
			}
			return ret;
		}
	}
}
