/*
 * Runs a fixed set of worker threads that take requests from a FIFO queue. The queue, the count of
 * queued plus running requests and the terminated flag are all guarded by one reentrant BusyFlag,
 * which callers may share between pools. Two condition variables on that flag wake idle workers
 * when a request is added and wake waitForAll when the count drops to zero. Each worker is an STA
 * thread with en-GB culture and its own MessageFilter. It takes requests through the virtual
 * getNextThread and runs them without holding the flag, then decrements the count. waitForAll
 * blocks until nothing is queued or running, and can then stop the workers and refuse new
 * requests.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Threading;

using log4net;

using Midalin.WRS.Helper;

namespace Midalin.WRS.ThreadHelper
{
	public class ThreadPool
	{
		//class that handles the thread pool
		//to initiated with the maximum number of threads in the pool

		private static readonly log4net.ILog log = log4net.LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

		#region Declarations

		//the poolproperties
		//the objects currently in the thread
		protected ArrayList _objects;

		//the number of objects currently in the pool
		protected int _nObjects;

		//condvar just signifies a wait and signal mechanism
		private CondVar _cvAvailable;
		/// <summary>
		/// Signalled by a worker when the queued-plus-running count reaches zero; waitForAll waits
		/// on it.
		/// </summary>
		private CondVar _cvEmpty;

		//there can only be one busy flag,
		//as the aim of this object is to 
		//syncronise all the transactions
		protected BusyFlag _cvFlag;

		/// <summary>
		/// One entry per worker; the array length is the pool size used in capacity checks and
		/// descriptions.
		/// </summary>
		protected ThreadPoolThread[] _poolThreads;
		/// <summary>
		/// Set only by waitForAll(true) while the flag is held; from then on addRequestToPool
		/// throws.
		/// </summary>
		protected bool _terminated = false;

		#endregion

		//Constructors
		public ThreadPool()
		{
		}

		/// <summary>
		/// Starts iPoolSize workers at once. A size of zero throws, and a negative size fails when
		/// the worker array is created.
		/// </summary>
		public ThreadPool( int iPoolSize, string poolName )
		{
			configurePool( iPoolSize, 0, poolName );
		}

		public ThreadPool( int iPoolSize, int timeoutMillis, string poolName )
		{
			configurePool( iPoolSize, timeoutMillis, poolName );
		}

		/// <summary>
		/// The shared flag is stored before configurePool, which creates a private flag only when
		/// none is set, so every pool given the same flag is guarded by one lock.
		/// </summary>
		public ThreadPool( int iPoolSize, string poolName, BusyFlag globalFlag )
		{
			this._cvFlag = globalFlag;
			configurePool( iPoolSize, 0, poolName );
		}

		public ThreadPool( int iPoolSize, int timeoutMillis, string poolName, BusyFlag globalFlag )
		{
			this._cvFlag = globalFlag;
			configurePool( iPoolSize, timeoutMillis, poolName );
		}

		protected void configurePool( int iPoolSize, string poolName )
		{
			configurePool( iPoolSize, 0, poolName );
		}

		/// <summary>
		/// Every constructor path ends here, and the flag must already be chosen on entry.
		/// </summary>
		protected void configurePool( int iPoolSize, int timeoutMillis, string poolName )
		{
			log.Debug( MethodBase.GetCurrentMethod().Name + " started" );

			//error if got no thread
			if ( iPoolSize == 0 )
				throw new Exception( "Thread Pool size must be greater than zero" );

			//make a busy flag
			if ( _cvFlag == null )
				_cvFlag = new BusyFlag();

			// Both condition variables are bound to the pool's flag, so their waits release and
			// retake that flag.
			_cvAvailable = new CondVar( _cvFlag );
			_cvEmpty = new CondVar( _cvFlag );

			_objects = new ArrayList();
			_poolThreads = new ThreadPoolThread[ iPoolSize ];

			this._poolName = poolName;

			//actually start the things
			for ( int i = 0; i < iPoolSize; i++ )
			{
				// Workers start immediately and block on _cvAvailable until the first request is
				// added.
				_poolThreads[ i ] = new ThreadPoolThread( this );
				_poolThreads[ i ].Start();
			}

		}

		#region thread classes

		private int _threadPriority = ( int )ThreadPriority.Normal;
		private string _poolName = "undefined";

		/// <summary>
		/// Work items subclass this and put their work in Invoke. Any exception except
		/// ThreadAbortException is logged by the worker and then dropped.
		/// </summary>
		public abstract class ThreadPoolRequest
		{
			/// <summary>
			/// Invokes the thread
			/// should contain all the functionality of the thread, yipee!
			/// </summary>
			public abstract void Invoke();
		}

		/// <summary>
		/// Wraps one worker thread together with the pool that feeds it.
		/// </summary>
		protected class ThreadPoolThread
		{
			private ThreadPool _parent;

			private Thread _thread;
			/// <summary>
			/// Cleared by waitForAll(true) under the pool flag; the run loop checks it before and
			/// after each wait.
			/// </summary>
			public bool shouldRun = true;

			public ThreadPoolThread( ThreadPool parent )
			{
				//save reference for relationship
				this._parent = parent;

				//its gonna call run delegate
				ThreadStart ts = new ThreadStart( runDelegate );

				// The apartment state and culture are set here, before Start, because the
				// apartment of a running thread can no longer be changed.
				this._thread = new Thread( ts );
				//handle on STA sockets
				this._thread.SetApartmentState( ApartmentState.STA );
				this._thread.CurrentCulture = new CultureInfo( "en-gb" );
			}

			public void Start()
			{
				this._thread.Start();
			}


			/// <summary>
			/// Worker loop: take a request under the flag, run it without the flag, then update the
			/// count under the flag, until shouldRun is cleared.
			/// </summary>
			public void runDelegate()
			{
				//handle STA Thread socket error
				using ( new MessageFilter() )
				{
					log.Debug( MethodBase.GetCurrentMethod().Name + ", " + Thread.CurrentThread.Name + " started" );
					ThreadPoolRequest req = null;

					while ( shouldRun )
					{
						try
						{
							//protect the wait phaze
							_parent._cvFlag.getBusyFlag();
							// cvWait releases the flag while it sleeps and retakes it before
							// returning, so producers can add work in the meantime and the loop
							// then checks the queue again.
							while ( ( req == null ) && ( shouldRun ) )
							{
								try
								{
									// These two exceptions are logged and treated as an empty
									// queue, which sends the worker back to waiting.
									req = _parent.getNextThread();
								}
								catch ( IndexOutOfRangeException e )
								{
									log.Error( Thread.CurrentThread.Name + ": ARRAY INDEX OUT OF BOUNDS", e );
									req = null;
								}
								catch ( InvalidCastException e )
								{
									log.Error( Thread.CurrentThread.Name + ": Unexpected data", e );
									req = null;
								}

								if ( req == null )
								{
									try
									{
										log.Debug( Thread.CurrentThread.Name + ": Request queue empty. Waiting" );
										_parent._cvAvailable.cvWait();
										log.Debug( Thread.CurrentThread.Name + ": Awake" );
									}
									catch ( ThreadInterruptedException )
									{
										// An interrupt ends the worker. cvWait has already taken
										// the flag back, so the finally below still releases it.
										return;
									}
								}
							}
						}
						finally
						{
							// Released in finally so the flag is freed even when the loop exits by
							// return or exception.
							_parent._cvFlag.freeBusyFlag();
						}

						//if the pool is sent the terminate command. get out hard
						if ( shouldRun == false )
						{
							// Reached after the termination broadcast wakes the worker; it leaves
							// without running anything.
							break;
						}

						log.Debug( Thread.CurrentThread.Name + ": Running queued request with priority " + Thread.CurrentThread.Priority );

						try
						{
							// The request runs without the flag, so other workers and submitters
							// are not held up while it runs.
							req.Invoke();
							log.Debug( Thread.CurrentThread.Name + ": Queued request finished" );
						}
						catch ( ThreadAbortException e )
						{
							log.Warn( Thread.CurrentThread.Name + ": Stopped" );
							// A thread abort is logged and passed on, which ends this worker.
							// Every other exception leaves the loop running.
							throw e;
						}
						catch ( Exception e )
						{
							log.Error( Thread.CurrentThread.Name + ": Unhandled error thrown by request has been caught: " + e.Message, e );
						}

						try
						{
							_parent._cvFlag.getBusyFlag();
							// The count covers queued and running requests, so it drops only when
							// a request has finished. For example, 2 queued and 1 running gives 3,
							// and this worker's finish brings it to 2.
							_parent._nObjects--;

							log.Debug( Thread.CurrentThread.Name + ": " + _parent._nObjects + " requests running or queued" );
							if ( _parent._nObjects == 0 )
							{
								_parent._cvEmpty.cvBroadcast();
							}
						}
						finally
						{
							_parent._cvFlag.freeBusyFlag();
						}

						//this means that the queue needs checking before waiting
						req = null;
					}//while run
					log.Debug( MethodBase.GetCurrentMethod().Name + ", " + Thread.CurrentThread.Name + ": Finishing" );

				}//using(messagefilter)

			}
		}

		#endregion

		/// <summary>
		/// Removes and returns the oldest queued request, or null when the queue is empty. The flag
		/// is reentrant, so a worker that already holds it can call this.
		/// </summary>
		protected virtual ThreadPoolRequest getNextThread()
		{
			log.Debug( MethodBase.GetCurrentMethod().Name + " starting for " + this.getPoolDescription() );
			ThreadPoolRequest req = null;
			try
			{
				_cvFlag.getBusyFlag();
				if ( _objects.Count > 0 )
				{
					req = ( ThreadPoolRequest )_objects[ 0 ];
					_objects.RemoveAt( 0 );
				}
			}
			finally
			{
				_cvFlag.freeBusyFlag();
			}

			return req;
		}

		/// <summary>
		/// Appends the request, counts it as outstanding and wakes one idle worker. It throws once
		/// the pool has been terminated.
		/// </summary>
		public void addRequestToPool( ThreadPoolRequest target )
		{
			log.Debug( MethodBase.GetCurrentMethod().Name + " starting for " + this.getPoolDescription() );
			try
			{
				_cvFlag.getBusyFlag();

				if ( _terminated )
				{
					throw new Exception( "Thread Pool has shut down for " + this.getPoolDescription() );
				}

				_objects.Add( target );
				_nObjects++;

				_cvAvailable.cvSignal();
			}
			finally
			{
				_cvFlag.freeBusyFlag();
			}
		}

		protected string getPoolDescription()
		{
			// Running is the outstanding count minus the queue length: 5 outstanding with 2 queued
			// shows Running:3.
			return "VRSThreadPool:" + this._poolName + ". Priority:" + this._threadPriority + " Size:" + this._poolThreads.Length + " Running:" + ( this._nObjects - this._objects.Count ) + " Queued:" + this._objects.Count;
		}



		/// <summary>
		/// Blocks the caller until no request is queued or running. When terminate is true it then
		/// stops all workers and closes the pool to new requests.
		/// </summary>
		public void waitForAll( bool terminate )
		{
			log.Debug( MethodBase.GetCurrentMethod().Name + " starting for " + this.getPoolDescription() );
			try
			{
				_cvFlag.getBusyFlag();

				// A loop rather than a single wait: each wake-up rechecks the count, and cvWait
				// releases the flag so workers can keep decrementing it.
				while ( _nObjects != 0 )
				{
					_cvEmpty.cvWait();
				}

				log.Debug( MethodBase.GetCurrentMethod().Name + ". No more running or queued requests for " + this.getPoolDescription() );

				if ( terminate )
				{
					log.Debug( MethodBase.GetCurrentMethod().Name + ". Instructing all pool threads to terminate" + this.getPoolDescription() );
					// shouldRun is cleared before the broadcast, so every worker woken by it sees
					// false and exits instead of waiting again.
					for ( int i = 0; i < _poolThreads.Length; i++ )
					{
						//Stop the thread from running
						_poolThreads[ i ].shouldRun = false;
					}

					//wake up all the threads so that they can catch the shouldRun interrupt
					//This should make the wait a lot quicker
					this._cvAvailable.cvBroadcast();
					_terminated = true;
				}
			}
			finally
			{
				_cvFlag.freeBusyFlag();
			}

			log.Debug( MethodBase.GetCurrentMethod().Name + " finishing for " + this.getPoolDescription() );

		}

		/// <summary>
		/// Waits for all requests and then terminates the pool.
		/// </summary>
		public void waitForAll()
		{
			waitForAll( true );
		}
	}//class ThreadPool
}
