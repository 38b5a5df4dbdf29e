/*
 * Wraps another IIxraVoExecute so that one thread can run it while another blocks in
 * WaitUntilDone. Execute stores the return value, or the exception thrown, and then signals the
 * event. WaitUntilDone returns that value, or throws the stored exception wrapped in
 * IxraVoInvocationException.
 */
using System;
using System.Threading;

namespace PrireFen.IxraVo
{
	/// <summary>
	/// Summary description for IxraVoInvokeSynchronising.
	/// </summary>
	public class IxraVoInvokeSynchronising : IIxraVoExecute
	{
		// Private Members

		protected ManualResetEvent
			m_wait;
		protected IIxraVoExecute
			m_realFunction;
		protected object
			m_returnValue;
		protected Exception
			m_exception = null;

		// Construction

		public IxraVoInvokeSynchronising(IIxraVoExecute realFunction_)
		{
			m_realFunction = realFunction_;
			m_wait = new ManualResetEvent(false);
		}

		// Properties

		public object ReturnValue
		{
			get
			{
				return m_returnValue;
			}
		}

		// Public Methods

		public object WaitUntilDone()
		{
			m_wait.WaitOne();
			if (m_exception == null)
			{
				return m_returnValue;
			}
			else
			{
				throw new IxraVoInvocationException(m_exception);
			}
		}

		// IIxraVoExecute interface

		public object Execute()
		{
			try
			{
				m_returnValue = m_realFunction.Execute();
				return m_returnValue;
			}
			catch(Exception e)
			{
				m_exception = e;
				return null;
			}
			finally
			{
				// The event is set in finally so waiters wake on both success and failure. Because
				// it is a manual-reset event, later WaitUntilDone calls return at once.
				m_wait.Set();
			}
		}
	}
}
