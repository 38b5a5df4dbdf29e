namespace PrireFen.IxraVo
{
	public class IxraVoAcceptEventArgs : IxraVoEventArgs
	{
		
		/// <summary>
		/// Only derived classes can assign this field; Config returns null until one does.
		/// </summary>
		protected IxraVoLayerConfig m_config;
		public IxraVoLayerConfig Config
		{
			get
			{
				IxraVoLayerConfig res = m_config;
				return res;
			}
		}
		
	}

}
