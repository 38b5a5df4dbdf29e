using System;

namespace PrireFen.Tools.General
{
	/// <summary>
	/// Defines a bounded producer-consumer queue.
	/// </summary>
	public interface IBoundedPCQueue
	{
		//*************************************
		/// <summary>
		/// Gets the number of elements in the queue
		/// </summary>
		int Count{get;}
		//*************************************
		/// <summary>
		/// Gets or sets the maximum number of items the queue can hold
		/// </summary>
		int Capacity {get; set;}
		//*************************************
		/// <summary>
		/// Enqueues an object
		/// </summary>
		/// <param name="obj_">Object to be enqueued</param>
		void Enqueue(object obj_);
		//*************************************
		/// <summary>
		/// Enqueues an object
		/// </summary>
		/// <param name="obj_">Object to be inserted into queue</param>
		/// <param name="timeout_">Maximum amount of time to wait for a success.</param>
		/// <returns>True if item was successfully enqueued, false if timed wait was exceeded.</returns>
		bool Enqueue(Object obj_, TimeSpan timeout_);
		//*************************************
		/// <summary>
		/// Dequeues an item
		/// </summary>
		/// <returns>Dequeued item. Null if queue is empty</returns>
		object Dequeue();
		//*************************************
		/// <summary>
		/// Dequeues an item
		/// </summary>
		/// <param name="timeout_">Maximum amount of time to wait for a success.</param>
		/// <returns>Dequeued item. Null if queue is empty</returns>
		object Dequeue(TimeSpan timeout_);
	}
}
