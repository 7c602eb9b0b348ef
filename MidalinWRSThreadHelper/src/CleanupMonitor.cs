/*
 * A single static instance is built when the type initializes: it empties the output folder at
 * once, then schedules the same cleanup for 05:00 local time every day. It uses a one-shot timer
 * that re-arms itself after each run, so the first delay can be shorter than the 24-hour interval
 * used afterwards.
 */
using System;
using System.Reflection;

using log4net;

using Midalin.WRS.Helper;

namespace Midalin.WRS.ThreadHelper
{
	/// <summary>
	/// Put all classes that require cleanup into here
	/// </summary>
	public class CleanupMonitor
	{
		/// <summary>
		/// 86,400,000 milliseconds is 24 hours, the gap between two scheduled cleanups.
		/// </summary>
		private const double CLEANUP_INTERVAL = 86400000D;
		private const string CLEANUP_TIME = "05:00";

		private static readonly ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );
		private static CleanupMonitor _instance = new CleanupMonitor();
		private System.Timers.Timer cleanupTimer;

		private CleanupMonitor()
		{
			UtilityHelper.CleanUpOutputFolder();

			// Starts from 05:00 today and steps forward a day at a time until the time is in the
			// future. At 14:30 one step gives 05:00 tomorrow; at 03:00 the loop does not run and
			// the target stays 05:00 today.
			DateTime cleanupTime = DateTime.Now.Date + TimeSpan.Parse( CLEANUP_TIME );
			while ( cleanupTime < DateTime.Now )
			{
				cleanupTime = cleanupTime.AddMilliseconds( CLEANUP_INTERVAL );
			}
			// Delay in milliseconds from now until the chosen 05:00. For 14:30 it is 14.5 hours,
			// which is 52,200,000 ms.
			double cleanupDelay = new TimeSpan( cleanupTime.Ticks - DateTime.Now.Ticks ).TotalMilliseconds;

			cleanupTimer = new System.Timers.Timer
			{
				AutoReset = false,
				Interval = cleanupDelay
			};

			// AutoReset is false, so the handler itself switches to the daily interval and
			// restarts the timer. It runs on a thread-pool thread.
			cleanupTimer.Elapsed += delegate( object o, System.Timers.ElapsedEventArgs e )
			{
				UtilityHelper.CleanUpOutputFolder();
				cleanupTimer.Interval = CLEANUP_INTERVAL;
				cleanupTimer.Start();
			};

			cleanupTimer.Start();
			
		}

		//single method to kick all this off
		public static void StartMonitor()
		{
			GC.KeepAlive( _instance );
		}
	}
}
