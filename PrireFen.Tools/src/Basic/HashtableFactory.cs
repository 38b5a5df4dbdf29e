using System;
using PrireFen.Tools.Basic.Constants;
using System.Threading;
using System.Collections;
using System.Diagnostics;

namespace PrireFen.Tools.Basic
{
	/// <summary>
	/// Provides management for Hashtable creation and destruction.
	/// </summary>
	public partial class HashtableFactory : IFactory
	{	/*
		 * Constants
		 */
		private const int _LargeObjectThreshold = 500; 
		private const int _LogThreshold = 1000;

		/*
		 * Members
		 * Contains all members as well as type and default values.
		 */
		private static bool				_PoolEnabled		= false;			
		private static FactoryCounter	_Monitor;
		private static Queue			_SmallObjects;
		private static Queue			_LargeObjects;
		private static HashtableFactory	_Instance;
		private static int				_CleanUpSafePeriod	= 0;
		private static int				_CleanUpPasses		= 0;


		private HashtableFactory()
		{
		}

		/// <summary>
		/// Static singleton creator
		/// </summary>
		/// <returns></returns>
		public static HashtableFactory Instance()
		{
			// Guards lazy creation so two threads cannot both see null and build separate
			// instances.
			lock (constLocks.Factory)
			{
				if ( _Instance == null )
				{
					_Instance = new HashtableFactory();
				}
			}
			return _Instance;
		}

		/// <summary>
		/// Create a new HashTable
		/// </summary>
		/// <param name="DefaultBucketCount">Bucket count</param>
		/// <returns>Hashtable</returns>
		public static Hashtable New(int DefaultBucketCount)
		{
			Hashtable table;
			// With pooling off every call builds a fresh table and nothing is ever reused.
			if ( _PoolEnabled )
			{
				// Both queues are guarded by the small queue's SyncRoot, so that one lock must be
				// taken for any access to either queue.
				lock (_SmallObjects.SyncRoot)
				{
					// Requested bucket counts of 500 or more draw from the large queue; a reused
					// table keeps its old capacity, not the one requested.
					if ( DefaultBucketCount < _LargeObjectThreshold )
					{
						if ( _SmallObjects.Count > 0 )
						{
							table = (Hashtable)_SmallObjects.Dequeue();
						}
						else
						{
							_Monitor.New();	
							table = new Hashtable(DefaultBucketCount);
						}
					}
					else
					{
						if ( _LargeObjects.Count > 0 )
						{
							table = (Hashtable)_LargeObjects.Dequeue();
						}
						else
						{
							_Monitor.New();	
							table = new Hashtable(DefaultBucketCount);
						}
					}
				}
			}
			else
			{
				_Monitor.New();
				table = new Hashtable(DefaultBucketCount);
			}
			return table;
		}

		/// <summary>
		/// Return the Hashtable
		/// </summary>
		/// <param name="ob">Hashtable</param>
		/// <returns></returns>
		public static void Return(ref Hashtable ob)
		{
			// A null reference is ignored so callers can return unconditionally.
			if ( ob == null )
			{
				return;
			}
			if ( _PoolEnabled)
			{
				lock (_SmallObjects.SyncRoot)
				{
					// Only exact Hashtable instances are pooled; subclasses such as
					// HelpedHashtable are left alone and the caller's reference is kept.
					if( ob.GetType() == typeof(Hashtable) )
					{
						// Count is read before Clear because the cleared table always reports
						// zero.
						int count = ob.Count;
						ob.Clear();
						// Sizing is by entries held at return, so a table built large but returned
						// with fewer than 500 entries joins the small queue.
						if ( count >= _LargeObjectThreshold )
						{
							Trace.WriteLine(string.Format("Large HT == {0}",count ));
							_LargeObjects.Enqueue(ob);
						}
						else
						{
							_SmallObjects.Enqueue( ob );
						}
						_Monitor.Return(_SmallObjects.Count + _LargeObjects.Count);
						// Clearing the caller's reference stops further use of a table now owned
						// by the pool.
						ob = null;
					}
				}
			}
		}

		/// <summary>
		/// One pass of the clean-up thread: once _CleanUpSafePeriod passes have gone by since the
		/// last release, the pooled tables are dropped and a collection is asked for.
		/// </summary>
		private static void CleanUp(ref bool callGarbageCollect_)
		{
			if ( !_PoolEnabled )
			{
				return;
			}
			lock (_SmallObjects.SyncRoot)
			{
				if ( _CleanUpPasses++ < _CleanUpSafePeriod )
				{
					return;
				}
				_CleanUpPasses = 0;
				if ( _SmallObjects.Count + _LargeObjects.Count > 0 )
				{
					_SmallObjects.Clear();
					_LargeObjects.Clear();
					callGarbageCollect_ = true;
				}
			}
		}

		/// <summary>
		/// Thread to check if any objects in the pool have not been returned
		/// </summary>
		public static void funcCleanUp()
		{
			bool exitHeatBeatThread = false;
			bool callGarbageCollect = false;
			while ( exitHeatBeatThread == false )
			{
				callGarbageCollect = false;
				CleanUp( ref callGarbageCollect );
				if ( callGarbageCollect == true )
				{
					GC.Collect();
				}
				// Returns true once shutdown is signalled, ending the loop; otherwise it wakes
				// every 60 seconds to run another pass.
				exitHeatBeatThread = EventStore.SystemShutdownEvent.WaitOne(60*1000 /*1 minute*/,false);
			}
		}


		#region IFactory

		public object NewObject
		{
			// 101 matches the smallest bucket count from HashtableHelper.EstimatedBucketCount.
			get { return New(101); }
		}

		public object ReturnObject
		{
			set 
			{ 
				// A non-Hashtable value becomes null and is ignored by Return.
				Hashtable ht = value as Hashtable;
				Return( ref ht ); 
			}
		}

		#endregion
	}
}
