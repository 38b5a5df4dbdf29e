/*
 * Async operation that carries an int result, zero until set. Each constructor forwards the
 * callback and state, and optionally a loop, to the base.
 */
using System;

namespace PrireFen.IxraVo
{

public class IxraVoIntAsyncOperation : IxraVoAsyncOperation
{
	public IxraVoIntAsyncOperation(IIxraVoLoop loop_, AsyncCallback cb_, object state_)
		: base(loop_, cb_, state_)
	{
	}

	public IxraVoIntAsyncOperation(AsyncCallback cb_, object state_)
		: base(cb_, state_)
	{
	}

	public int Result
	{
		get { int res = m_result;
	          return res;
	         }
		set { m_result = value; }
	}
	protected int m_result = 0;
}
}
