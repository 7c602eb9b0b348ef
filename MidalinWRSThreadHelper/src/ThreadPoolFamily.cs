/*
 * Links ThreadPool instances into priority levels: a pool built with a child becomes that child's
 * parent, so higher levels point down to lower ones. A request submitted with
 * addRequestToPoolFamily runs in the called pool if that pool has an empty queue and an idle
 * worker. Otherwise it is passed down to the first lower pool with room, and if none has room it
 * is queued on the called pool. A worker looking for work climbs to the highest pool that has a
 * queued request, so idle lower-level workers drain higher-level backlogs. The outstanding count
 * moves with the request: the source pool decrements it and the worker's pool increments it, so
 * the worker's final decrement balances. The test main builds the chain with one shared BusyFlag.
 */
using System;
using System.Reflection;
using System.Threading;

using log4net;

using Midalin.WRS.Helper;

namespace Midalin.WRS.ThreadHelper
{
	public class ThreadPoolFamily : ThreadPool
	{
		/// <summary>
		/// The logger is named after this type, separate from the base class logger.
		/// </summary>
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

		//a pool can point to another pool
		//this means that the parent can check child pool for spare resources
		private ThreadPoolFamily _childPool;

		//the parent pool, checked for higher requests before taking from this pool's own queue
		private ThreadPoolFamily _parentPool;

		//we need a variable to record whether we are working for an urgent caller or not.
		private int _urgentJobs = 0;

		#region constructors
		/// <summary>
		/// A pool built without a child is the bottom of its chain.
		/// </summary>
		public ThreadPoolFamily( int iPoolSize, string poolName, BusyFlag globalFlag )
			: base( iPoolSize, poolName, globalFlag )
		{
		}

		public ThreadPoolFamily( int iPoolSize, int timeoutMillis, string poolName, BusyFlag globalFlag )
			: base( iPoolSize, timeoutMillis, poolName, globalFlag )
		{
		}

		/// <summary>
		/// Links both ways: this pool points down to childPool and childPool points up to this one.
		/// The child must therefore be built first.
		/// </summary>
		public ThreadPoolFamily( int iPoolSize, int timeoutMillis, ThreadPoolFamily childPool, string poolName, BusyFlag globalFlag )
			: base( iPoolSize, timeoutMillis, poolName, globalFlag )
		{
			this.setChildPool( childPool );
			if ( childPool != null )
			{
				childPool.setParentPool( this );
			}
		}

		public ThreadPoolFamily( int iPoolSize, ThreadPoolFamily childPool, string poolName, BusyFlag globalFlag )
			: base( iPoolSize, poolName, globalFlag )
		{
			this.setChildPool( childPool );
			if ( childPool != null )
			{
				childPool.setParentPool( this );
			}
		}
		#endregion

		#region accessors
		protected void setParentPool( ThreadPoolFamily parentPool )
		{ this._parentPool = parentPool; }

		protected void setChildPool( ThreadPoolFamily childPool )
		{ this._childPool = childPool; }
		#endregion

		/// <summary>
		/// Requests handed down from a higher pool are taken straight from this pool's own queue.
		/// Otherwise the worker looks upward through getHighestRequest.
		/// </summary>
		protected override ThreadPoolRequest getNextThread()
		{
			log.Debug( MethodBase.GetCurrentMethod().Name + " starting for " + this.getPoolDescription() );
			ThreadPoolRequest req = null;
			try
			{
				// The worker already holds this flag, and taking it again only raises the hold
				// count.
				_cvFlag.getBusyFlag();

				//if urgent job just call base
				if ( _urgentJobs > 0 )
				{
					// addRequestToPool already counted this request here, so no adjustment is
					// made, and one handed-down request is marked as served.
					req = base.getNextThread();
					_urgentJobs--;
				}

				//if it was non urgent job, 
				//then see if parent can give us anything
				else
				{
					req = getHighestRequest();
					if ( req != null )
					{
						// getHighestRequest took one off the outstanding count of the pool it came
						// from; adding it back here makes this pool count the request its own
						// worker will run. When the request came from this pool, the two changes
						// cancel out.
						_nObjects++;
					}
				}

			}
			finally
			{
				_cvFlag.freeBusyFlag();
			}
			return req;
		}


		/// <summary>
		/// Function pokes up through the paranet structure until it finds the highest 
		/// job in the queue, and gets it
		/// </summary>
		/// <returns></returns>
		private ThreadPoolRequest getHighestRequest()
		{
			// Recurses to the top of the chain first, so the highest pool with a queued request
			// supplies it. For Low, Mid and Top, where only Mid has a request queued, a Low worker
			// gets Mid's request and Mid's count drops by one. The caller's getNextThread then
			// adds it to Low's count.
			log.Debug( MethodBase.GetCurrentMethod().Name + " starting for " + this.getPoolDescription() );
			ThreadPoolRequest req = null;
			try
			{
				_cvFlag.getBusyFlag();

				// see if there is the potential to fetch a higher request
				if ( _parentPool != null )
				{
					req = _parentPool.getHighestRequest();
				}

				//if there was no higher request or we are the pool at the top
				//just get the next thread from the queue
				if ( req == null )
				{
					req = base.getNextThread();
					//if there was no higher up request, and this was blank, dont decrement
					if ( req != null )
					{
						// The request leaves this pool's outstanding count, because it will be run
						// and decremented by the worker's own pool.
						_nObjects--;
					}
				}
			}
			finally
			{
				_cvFlag.freeBusyFlag();
			}
			return req;
		}

		/// <summary>
		/// Public entry point: the pool it is called on is the one that must keep the request when
		/// no lower pool can take it.
		/// </summary>
		public bool addRequestToPoolFamily( ThreadPoolRequest target )
		{
			return addRequestToPoolFamily( target, true );
		}

		/// <summary>
		/// isCalledPool is false for pools reached by passing the request down. Such pools accept
		/// the request only when they have room, and otherwise return false without queuing it.
		/// </summary>
		private bool addRequestToPoolFamily( ThreadPoolRequest target, Boolean isCalledPool )
		{
			log.Debug( MethodBase.GetCurrentMethod().Name + " starting for " + this.getPoolDescription() );
			bool added = false;
			try
			{
				_cvFlag.getBusyFlag();

				if ( _terminated )
				{
					throw new Exception( "Thread Pool has shut down for " + this.getPoolDescription() );
				}

				//if there is no backlog and a worker is free, then the new command can be added
				if ( _objects.Count == 0 && _nObjects < _poolThreads.Length )
				{
					log.Debug( MethodBase.GetCurrentMethod().Name + ": Queue is empty and has spare slot so adding in for " + this.getPoolDescription() );
					this.addRequestToPool( target );

					//need to set a flag so that the job is taken from this pool's own queue
					if ( !isCalledPool )
					{
						// Marks that one request handed down from above is in this pool's queue,
						// so the next worker here takes it directly instead of looking upward.
						this._urgentJobs++;
					}
					added = true;
				}

				//otherwise
				else
				{
					//if the child pool is not there or there are no threadsfree then just add on the tail
					if ( _childPool == null )
					{
						log.Debug( MethodBase.GetCurrentMethod().Name + ": No child pool available to check for " + this.getPoolDescription() );

						//if called from it self add it to its own queue
						if ( isCalledPool )
						{
							log.Debug( MethodBase.GetCurrentMethod().Name + ": All child pools full so just add to current queue for " + this.getPoolDescription() );
							this.addRequestToPool( target );
							added = true;
						}
						//otherwise just return false to the pool if it isn't the called pool
						else
						{
							//its not added but dont add it!
							added = false;
						}
					}

					//else the child pool exisits so recurse through it
					else
					{
						log.Debug( MethodBase.GetCurrentMethod().Name + ": Check space in the child pool for " + this.getPoolDescription() );

						//see if there is threads below it to take the object
						added = _childPool.addRequestToPoolFamily( target, false );

						//if the lower threads could not add it, but the original pool wants it
						//add it, just add it to the queue. It is okay to ignore false response from a child pool
						//but if the first pool wants it, it must be put on it queue
						if ( !added )
						{
							if ( isCalledPool )
							{
								log.Debug( MethodBase.GetCurrentMethod().Name + ": All child pools full so just add to current queue for " + this.getPoolDescription() );
								this.addRequestToPool( target );
								added = true;
							}
						}
					}
				}

			}
			finally
			{
				_cvFlag.freeBusyFlag();
			}
			log.Debug( MethodBase.GetCurrentMethod().Name + " finishing for " + this.getPoolDescription() );
			return added;
		}


		#region test

		/// <summary>
		/// Test harness: reads five pool sizes from configuration, skips levels set to zero, and
		/// builds each remaining pool with the nearest lower non-empty level as its child. It
		/// submits 100 test requests and then waits for and terminates every pool.
		/// </summary>
		public static void main( String[] args )
		{
			int[] sizes = new int[ 5 ];
			sizes[ 4 ] = int.Parse( ConfigurationHelper.GetLocalValue( "MASTER", "MaxThreadsTop" ) );
			sizes[ 3 ] = int.Parse( ConfigurationHelper.GetLocalValue( "MASTER", "MaxThreadsHigh" ) );
			sizes[ 2 ] = int.Parse( ConfigurationHelper.GetLocalValue( "MASTER", "MaxThreadsMedium" ) );
			sizes[ 1 ] = int.Parse( ConfigurationHelper.GetLocalValue( "MASTER", "MaxThreadsLow" ) );
			sizes[ 0 ] = int.Parse( ConfigurationHelper.GetLocalValue( "MASTER", "MaxThreadsBottom" ) );

			int maxPools = 5;

			ThreadPoolFamily[] pools = new ThreadPoolFamily[ maxPools ];

			BusyFlag flag = new BusyFlag();

			// Index of the last pool built, which becomes the child of the next one; -1 means no
			// pool exists yet.
			int childPoolNumber = -1;

			for ( int i = 0; i < maxPools; i++ )
			{
				if ( sizes[ i ] > 0 )
				{
					if ( childPoolNumber == -1 )
					{
						pools[ i ] = new ThreadPoolFamily( sizes[ i ], "RG Pool-Priority:" + i, flag );
					}
					else
					{
						pools[ i ] = new ThreadPoolFamily( sizes[ i ], pools[ childPoolNumber ], "RG Pool-Priority:" + i, flag );
					}

					childPoolNumber = i;
				}
			}



			for ( int q = 0; q < 100; q++ )
			{
				int p = ( int )Math.Floor( new Random().NextDouble() * maxPools );
				if ( p > 4 || p < 0 )
				{
					Console.WriteLine( "xxxxxxxxxxxxxxxxxxxxx This is bad " + q + " p=" + p );
				}
				// Steps down from level p to the nearest level that has a pool and submits the
				// request there.
				while ( p >= 0 )
				{
					if ( pools[ p ] != null )
					{
						TestThread h = new TestThread( p, q );

						pools[ p ].addRequestToPoolFamily( h );
						Thread.Sleep( new Random().Next( 50 ) );
						break;
					}
					else
					{
						p -= 1;
					}
				}
			}

			try
			{
				// The parameterless waitForAll also terminates each pool. Any exception from
				// waiting is swallowed.
				for ( int p = 0; p < maxPools; p++ )
				{
					if ( pools[ p ] != null )
					{
						pools[ p ].waitForAll();
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Test request that logs its level and sequence number around a random sleep of less than
		/// 500 ms.
		/// </summary>
		public class TestThread : ThreadPool.ThreadPoolRequest
		{

			private int p;
			private int i;

			public TestThread( int p, int i )
			{
				this.p = p;
				this.i = i;
			}


			public override void Invoke()
			{
				try
				{
					Console.WriteLine( "Starting " + i + " p=" + p );
					Thread.Sleep( new Random().Next( 500 ) );

					Console.WriteLine( "Finishing " + i + " p=" + p );
				}
				catch
				{
				}
			}
		}

		#endregion
	}
}
