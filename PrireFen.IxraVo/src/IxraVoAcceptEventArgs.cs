namespace PrireFen.IxraVo
{
	public class IxraVoAcceptEventArgs : IxraVoEventArgs
	{
		public IxraVoAcceptEventArgs(IxraVoID id_, IxraVoLayerConfig config_) : base(id_)
		{
			m_config = config_;
		}
		
		/// <summary>
		/// The config of the accepted connection, set by the constructor.
		/// </summary>
		protected IxraVoLayerConfig m_config;
		public IxraVoLayerConfig Config
		{
			get
			{
				return m_config;
			}
		}
		
	}

}
