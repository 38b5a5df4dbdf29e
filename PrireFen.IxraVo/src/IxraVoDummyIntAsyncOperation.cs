/*
 * Adds a settable int Result to the dummy async operation. The callback and state go unchanged to
 * the base constructor, and Result is 0 until it is set.
 */
using System;

namespace PrireFen.IxraVo
{
	/// <summary>
	/// Summary description for IxraVoDummyIntAsyncOperation.
	/// </summary>
	public class IxraVoDummyIntAsyncOperation : IxraVoDummyAsyncOperation
	{
		// Members

		protected internal
			int
			m_result;

		// Construction
		public IxraVoDummyIntAsyncOperation(AsyncCallback cb_, object state_) : base(cb_, state_)
		{
		}

		// Properties

		public int Result
		{
			get
			{
 				return m_result;
			}
			set
			{
 				m_result = value;
			}
		}
	}
}
