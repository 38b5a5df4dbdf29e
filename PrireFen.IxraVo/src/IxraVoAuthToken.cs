namespace PrireFen.IxraVo
{
	/// <summary>
	/// A token exchanged during authentication, held in its string form.
	/// </summary>
	public class IxraVoAuthToken
	{
		protected string m_string;

		public IxraVoAuthToken(string string_)
		{
			m_string = string_;
		}

		public string String
		{
			get
			{
				return m_string;
			}
		}
	}
}
