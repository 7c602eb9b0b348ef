/*
 * A condition variable tied to a reentrant BusyFlag. A wait requires the caller to own the flag.
 * It releases every hold the caller has, blocks on this object's monitor until pulsed, timed out
 * or interrupted, and then takes the flag back the same number of times. Signal and broadcast also
 * require ownership, and wake one or all waiters.
 */
using System;
using System.Threading;

namespace Midalin.WRS.ThreadHelper
{
	public class CondVar
	{
		private BusyFlag _SyncVar;

		public CondVar()
			: this( new BusyFlag() )
		{
		}

		public CondVar( BusyFlag sv )
		{
			_SyncVar = sv;
		}

		public void cvWait()
		{
			cvTimedWait( _SyncVar, 0 );
		}

		public void cvWait( BusyFlag sv )
		{
			cvTimedWait( sv, 0 );
		}

		public void cvTimedWait( int millis )
		{
			cvTimedWait( _SyncVar, millis );
		}

		public void cvTimedWait( BusyFlag sv, int millis )
		{
			// Records how many holds were released, so exactly that many are taken back.
			int decount = 0;
			ThreadInterruptedException ie = null;
			// lock(this) is taken before the flag is released. A signaller must own the flag and
			// also take this lock, so it cannot pulse between the release and the Wait, and no
			// wake-up is lost.
			lock ( this )
			{
				if ( sv.getBusyFlagOwner() != Thread.CurrentThread )
				{
					throw new Exception( "Current Thread not the owner" );
				}
				// Example: a flag held 3 times by reentrant calls gives decount 3 and is fully
				// free afterwards.
				while ( sv.getBusyFlagOwner() == Thread.CurrentThread )
				{
					decount++;
					sv.freeBusyFlag();
				}
				try
				{
					// A value of 0 means wait with no timeout. A timed-out wait returns normally,
					// with nothing to tell the caller it timed out.
					if ( millis == 0 )
					{
						System.Threading.Monitor.Wait( this );
					}
					else
					{
						System.Threading.Monitor.Wait( this, millis );
					}
				}
				catch ( ThreadInterruptedException e )
				{
					ie = e;
				}
			}
			// The flag is taken back after leaving lock(this). Holding this monitor while blocked
			// on the flag would deadlock against a signaller that owns the flag and waits for this
			// monitor.
			for ( ; decount > 0; decount-- )
			{
				sv.getBusyFlag();
			}
			// An interrupt is rethrown only after the holds are restored, so the caller's finally
			// can free the flag as usual.
			if ( ie != null )
			{
				throw ie;
			}
		}

		public void cvSignal()
		{
			cvSignal( _SyncVar );
		}

		public void cvSignal( BusyFlag sv )
		{
			lock ( this )
			{
				if ( sv.getBusyFlagOwner() != Thread.CurrentThread )
				{
					throw new Exception( "Current Thread not owner" );
				}
				System.Threading.Monitor.Pulse( this );
			}
		}

		public void cvBroadcast()
		{
			cvBroadcast( _SyncVar );
		}

		public void cvBroadcast( BusyFlag sv )
		{
			lock ( this )
			{
				if ( sv.getBusyFlagOwner() != Thread.CurrentThread )
				{
					throw new Exception( "Current Thread not the owner" );
				}
				System.Threading.Monitor.PulseAll( this );
			}
		}
	}
}
