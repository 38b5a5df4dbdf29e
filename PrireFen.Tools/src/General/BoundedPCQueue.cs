using System;
using System.Threading;

namespace PrireFen.Tools.General
{
	/// <summary>
	/// BoundedPCQueue is an implementation of a bounded PCQueue (producer-consumer Queue).
	/// </summary>
	public class BoundedPCQueue : IBoundedPCQueue
	{
		#region fields

		/// <summary> default capacity of queue (must be between MIN_CAPACITY and MAX_CAPACITY)</summary>
		protected  static readonly int       DEFAULT_CAPACITY = 1000;

		/// <summary> maximum permitted capactiy of queue</summary>
		protected  static readonly int       MAX_CAPACITY     = 10240;

		/// <summary> minimum permitted capactiy of queue</summary>
		protected  static readonly int       MIN_CAPACITY     = 256;

		/// <summary>Underlying array of queue.</summary>
		protected object[] m_array;

		/// <summary>
		/// Number of entries not currently occupied by an object. This is used to track when
		/// an Enqueue should block on a full queue.
		/// </summary>
		protected int m_emptySlots;

		/// <summary>Index to fetch next object from queue.</summary>
		protected int m_takePtr      = 0;

		/// <summary> Index to store next object into queue.</summary>
		protected int m_putPtr       = 0;

		/// <summary>Count of slots in array that are occupied with valid data.</summary>
		protected int m_usedSlots    = 0;

		/// <summary>Object for thread synchronization.</summary>
		protected object m_putMonitorObj = new object();

		#endregion

		#region ctors

		/// <summary> 
		/// Constructs a new queue with the specified maximum size. Fails if passed 
		/// an initial size of 0 or less. 
		/// </summary>
		public BoundedPCQueue( int capacity_ )
		{
			if( capacity_ <= 0 )
			{
				throw new ArgumentOutOfRangeException( "capacity_", capacity_, "capcacity_ must be > 0" );
			}
			// The requested size is clamped to 256..10240, so new BoundedPCQueue(10) holds 256
			// items and 50000 holds 10240.
			int capacity = System.Math.Max( System.Math.Min( MAX_CAPACITY, capacity_ ), MIN_CAPACITY );
			m_array = new object[ capacity ];
			m_emptySlots = capacity;
		}

		/// <summary> Constructs a new queue with the default capacity. </summary>
		public BoundedPCQueue() : this( DEFAULT_CAPACITY )
		{
		}

		#endregion

		#region properties

		/// <summary> 
		/// Returns number of elements thus far enqueued.
		/// </summary>
		public int Count
		{
			get
			{
				int retval;
				lock( this )
				{
					retval = m_usedSlots;
				}
				return retval;
			}
		}

		/// <summary> 
		/// Returns maximum number of elements that can be held by this queue
		/// </summary>
		public int Capacity
		{
			get
			{
				return m_array.Length;
			}
			set
			{
				throw new NotSupportedException("BoundedPCQueue doesn't support changing the Capacity after creation");
			}
		}

		#endregion

		#region non-public methods

		/// <summary> 
		/// Increments number of empty slots and notifies to setter threads that an empty slot is available.
		/// </summary>
		protected void IncEmptySlots()
		{
			// The producer lock guards m_emptySlots and the consumer lock (this) guards
			// m_usedSlots, so a producer and a consumer never contend for the same lock.
			lock( m_putMonitorObj )
			{
				++m_emptySlots;
				Monitor.Pulse( m_putMonitorObj );
			}
		} // end of IncEmptySlots()

		/// <summary> 
		/// Increments number of used slots and notifies to getter threads that a new item is available.
		/// </summary>
		protected void IncUsedSlots()
		{
			lock( this )
			{
				++m_usedSlots;
				Monitor.Pulse( this );
			}
		} // end of IncUsedSlots()
 
		/// <summary> 
		/// Inserts an object into the queue in the 'to' slot
		/// </summary>
		protected void Insert( object obj_ )
		{
			// The caller must hold m_putMonitorObj and have seen m_emptySlots > 0. Only producers
			// move m_putPtr.
			--m_emptySlots;
			m_array[m_putPtr] = obj_;
			if( ++m_putPtr >= m_array.Length )
			{
				m_putPtr = 0;
			}
		} // end of Insert()

		/// <summary> 
		/// Gets an object out of the queue from the 'from' slot
		/// </summary>
		protected object Extract()
		{
			// The caller must hold the lock on this and have seen m_usedSlots > 0.
			--m_usedSlots;
			object retval = m_array[m_takePtr];
			// The slot is cleared so the queue does not keep the dequeued object reachable.
			m_array[m_takePtr] = null;
			if( ++m_takePtr >= m_array.Length )
			{
				m_takePtr = 0;
			}
			return retval;
		} // end of Extract()

		#endregion

		#region public methods

		/// <summary>Puts an item into the queue.</summary>
		/// <param name="obj_">A non-null object to be added to queue</param>
		public void Enqueue( object obj_ )
		{
			if( obj_ == null )
			{
				throw new ArgumentNullException( "obj_", "obj_ must be non-null" );
			}

			lock( m_putMonitorObj )
			{
				while( m_emptySlots <= 0 )
				{
					try
					{
						// The wait runs in a loop because a wakeup does not guarantee a free slot
						// once the lock is reacquired.
						Monitor.Wait( m_putMonitorObj );
					}
					catch( ThreadInterruptedException ex )
					{
						// A pulse received just before the interrupt would otherwise be lost, so
						// it is passed on to another waiting producer.
						Monitor.Pulse( m_putMonitorObj );
						throw ex;
					}
				}

				Insert( obj_ );
			} // end-lock

			// The consumer is signalled after releasing the producer lock, so only one lock is
			// ever held at a time.
			IncUsedSlots();
		} // end of Enqueue()

		/// <summary>
		/// Puts an item into the queue.
		/// </summary>
		/// <param name="obj_">Non-null object to be added to queue</param>
		/// <param name="timeout_">Maximum amount of time to wait for slot to be available.</param>
		/// <returns>True if item was successfully enqueued, false if timed wait was exceeded.</returns>
		public bool Enqueue( object obj_, TimeSpan timeout_ )
		{
			if( obj_ == null )
			{
				throw new ArgumentNullException( "obj_", "obj_ must be non-null" );
			}

			long start;

			lock( m_putMonitorObj )
			{
				// The timing starts after the lock is acquired, so time spent waiting for the lock
				// itself is not counted.
				start = DateTime.Now.Ticks;
				long countdown = timeout_.Ticks;

				while( m_emptySlots <= 0 )
				{
					// A zero or negative timeout returns false immediately on a full queue,
					// without waiting.
					if( countdown <= 0 )
					{
						return false;
					}
					try
					{
						Monitor.Wait( m_putMonitorObj, new TimeSpan( countdown ) );
						
					}
					catch( ThreadInterruptedException ex )
					{
						Monitor.Pulse( m_putMonitorObj );
						throw ex;
					}
					// The remaining time is recomputed after each wake, e.g. 500 ms timeout minus
					// 320 ms elapsed leaves 180 ms.
					countdown = timeout_.Ticks - ( DateTime.Now.Ticks - start );
				}

				Insert( obj_ );
			} // end-lock

			IncUsedSlots();

			return true;
		} // end of Enqueue()

		/// <summary> 
		/// Gets an item from the queue, waiting if there is not item available.
		/// </summary>
		/// <returns>Next available object in queue</returns>
		public object Dequeue()
		{
			object retval = null;
			lock( this )
			{
				while( m_usedSlots <= 0 )
				{
					try
					{
						Monitor.Wait( this );
					}
					catch( ThreadInterruptedException ex )
					{
						Monitor.Pulse( this );
						throw ex;
					}
				}
				retval = Extract();
			} // end-lock

			IncEmptySlots();

			return retval;
		} // end of Dequeue()

		/// <summary> 
		/// Gets an item from the queue, waiting if the specified time interval if there is not item available.
		/// </summary>
		/// <param name="timeout_">Maximum amount of time to wait for slot to be available.</param>
		/// <returns>Next available object in queue or null if timed wait was exceeded.</returns>
		public object Dequeue( TimeSpan timeout_ )
		{
			object retval = null;
			// Unlike Enqueue, a non-positive timeout throws instead of returning at once.
			if( timeout_.Ticks <= 0 )
			{
				throw new ArgumentOutOfRangeException( "timeout_", timeout_, "timeout_ must be non-zero & positive" );
			}
			DateTime start = DateTime.Now;
			long countdown = timeout_.Ticks;
			lock( this )
			{
				while( m_usedSlots <= 0 )
				{
					if( countdown <= 0 )
					{
						return null;
					}
					try
					{
						Monitor.Wait( this, new TimeSpan( countdown ) );
					}
					catch( ThreadInterruptedException ex )
					{
						Monitor.Pulse( this );
						throw ex;
					}
					// Here timing starts before the lock is taken, so lock contention counts
					// against the timeout.
					countdown = timeout_.Ticks - ( DateTime.Now - start ).Ticks;
				}
				retval = Extract();
			} // end-lock

			IncEmptySlots();

			return retval;
		} // end of Dequeue()

		#endregion

	} // end of class BoundedPCQueue
} // end of namespace 
