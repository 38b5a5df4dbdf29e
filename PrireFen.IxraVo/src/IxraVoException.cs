using System;

namespace PrireFen.IxraVo
{
	/// <summary>
	/// Root of the library's exceptions. It carries the ID of the connection it concerns, which
	/// may be null when no connection is involved.
	/// </summary>
	public class IxraVoException : Exception
	{
		protected IxraVoID m_id;

		public IxraVoException(string message_) : base(message_)
		{
		}

		public IxraVoException(IxraVoID id_, string message_) : base(message_)
		{
			m_id = id_;
		}

		public IxraVoException(IxraVoID id_, string message_, Exception inner_) : base(message_, inner_)
		{
			m_id = id_;
		}

		public IxraVoID ID
		{
			get
			{
				return m_id;
			}
		}
	}
}
