using System;
using System.IO;
using System.Net.Sockets;
using System.Text;


using PrireFen.Tools;
using PrireFen.Tools.Exceptions;
using PrireFen.Tools.Xml;
using PrireFen.IxraVo;

namespace PrireFen.IxraVo
{
	/// <summary>
	/// Abstract IxraVoStream that all inherit from.  It is also a standard IxraVoLayer
	/// which is useful for testing and verifying allow to create a stream, inherit from
	/// IxraVoAbstractStream, and fill in its methods.
	/// </summary>
	public abstract class IxraVoAbstractStream : Stream, IIxraVoLayer, ICloneable
	{

		/// <summary>
		/// The configuration with associated properties.
		/// </summary>
		protected IxraVoLayerConfig m_config;

		/// <summary>
		/// The next layer in the chain.
		/// </summary>
		protected IIxraVoLayer m_next;

		/// <summary>
		/// Object which we are to call on notifications.
		/// </summary>
		protected object m_callAs;

		/// <summary>
		/// ID of this particular layer.
		/// </summary>
		protected IxraVoID m_id;

		/// <summary>
		/// Constructor
		/// </summary>
        public IxraVoAbstractStream() : base()
		{
		}

		#region ICloneable Members
		/// <summary>
		/// Clone the IxraVoAbstractLayer, used by configurator in Clone DOM members and Factories.
		/// </summary>
		/// <returns>Deep copy of this object</returns>
		public virtual object Clone()
		{
			// Cloning is not supported unless a subclass overrides this.
			throw new NotSupportedException();
		}
		#endregion

		#region IIxraVoLayer Members

		/// <summary>
		/// This method is called with a pre-configured and created IIxraVoLayer.  Use this method instead
		/// of Clone when attempting to create targeted instances of any particular layer.
		/// </summary>
		/// <param name="src_">IIxraVoLayer of same type to copy values from</param>
		public void Assign(IIxraVoLayer src_)
		{
			AssignLayer(src_);
		}

		/// <summary>
		/// Subclasses should implement this method to look at the properties
		/// of src_, cast src_ to correct type, and copy the member variables in, so that
		/// we are a full clone.
		/// </summary>
		/// <param name="src_">Layer which we are cloning properties from</param>
		protected virtual void AssignLayer( IIxraVoLayer   src_ )
		{
			throw new NotSupportedException();
		}

        /// <summary>
		/// Configure the layer with the config...
		/// </summary>
		/// <param name="config_"></param>
		public void Configure(IxraVoLayerConfig config_)
		{
			// The base setup runs first so that m_callAs, m_id and dependency injection are
			// already in place when a subclass's ConfigureLayer runs.
			ConfigureAbstractLayer(config_);
			ConfigureLayer(config_);
		}

		/// <summary>
		/// Configures IxraVoAbstractStream
		/// </summary>
		/// <param name="config_">Configuration Info</param>
		protected virtual void ConfigureAbstractLayer( IxraVoLayerConfig config_ )
		{
			m_config = config_;
			// Notifications are raised as this stream unless the configuration names another
			// sender.
			m_callAs = (m_config.CallAs == null) ? this : m_config.CallAs;
			m_id = m_config.ID;
			// Dependency properties are resolved while configuring, so they are unset before
			// Configure is called.
			IxraVoLayerUtils.ConfigureDependencies(this);
		}


		/// <summary>
		/// Called to configure a stream.  Subclasses override this method to take their settings
		/// from the configuration.
		/// </summary>
		/// <param name="config_">Configuration Info</param>
		protected virtual void ConfigureLayer( IxraVoLayerConfig config_ )
		{
		}

		/// <summary>
		/// FindFirstImplementation searches the next layer to see if there is an instance of the given type
		/// </summary>
		/// <param name="type_"></param>
		/// <returns></returns>
		public IIxraVoLayer FindFirstImplementation(System.Type type_)
		{
			return IxraVoLayerUtils.FindFirstImplementationInChain(this, type_);
		}

		/// <summary>
		/// Returns the next layer in the chain
		/// </summary>
		public IIxraVoLayer NextLayer
		{
			get
			{
				return m_next;
			}
			set 
			{
				m_next = value;
			}

		}

		#endregion

		#region Read_Write_Timeout_Methods
		/// <summary>
		/// Number of milliseconds to allow for when trying to read something...
		/// </summary>
		protected int m_readTimeout = -1;

		/// <summary>
		/// Number of milliseconds to allow for when trying to write something...
		/// </summary>
		protected int m_writeTimeout = -1;

		/// <summary>
		/// Read/Write timeout's defaults to -1. Protocol layer could use them to determine when
		/// to blow off a client.
		/// </summary>
		public virtual int ReadTimeout  
		{
			get
			{
                return m_readTimeout;
            }
			set 
			{
                m_readTimeout = value;
            }
		}

		/// <summary>
		/// Writing defaults to -1. Protocol layer could use them to determine when
		/// to blow off a client.
		/// </summary>
		public virtual int WriteTimeout
		{
			get
			{
                return m_writeTimeout;
            }
			set
			{
                m_writeTimeout = value;
            }
        }
        #endregion

        #region Stream_overridden
        public abstract override IAsyncResult BeginWrite(Byte[] buffer_, Int32 offset_, Int32 count_, System.AsyncCallback cb_, System.Object state_);
        public abstract override void EndWrite( IAsyncResult res_);

        /// <summary>
        /// Code to READ from network asynchronously
        /// </summary>
        public abstract override IAsyncResult BeginRead(Byte[] buffer_, Int32 offset_, Int32 count_, AsyncCallback cb_, System.Object state_);
        /// <summary>
        /// Code to END READ from network after callback is invoked.
        /// </summary>
        public abstract override int EndRead(IAsyncResult res_);

        public abstract override void Write(byte[] buffer_, Int32 offset_, Int32 size_);
        public abstract override int Read(byte[] buffer_, Int32 offset_, Int32 size_);

        /// <summary>
        /// Reading and writing are always reported as available, and seeking never is; the length
        /// and position members below throw.
        /// </summary>
        public override bool CanRead { get { return true; } }
        public override bool CanWrite { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override void Flush() { }
        public override Int64 Length
        {
            get
            {
                throw new NotSupportedException("Length property is not supported on IxraVoAbstractStream");
            }
        }
        public override Int64 Position
        {
            get
            {
                throw new NotSupportedException("Position property is not supported on IxraVoAbstractStream");
            }
            set
            {
                throw new NotSupportedException("Position property is not supported on IxraVoAbstractStream");
            }
        }


        /// <summary>
        /// Currently no Seeking / Backup / FastForwarding.
        /// </summary>
        /// <param name="offset_"></param>
        /// <param name="origin_"></param>
        /// <returns></returns>
        public override Int64 Seek(Int64 offset_, SeekOrigin origin_)
        {
            throw new NotSupportedException("Seek method is not supported on IxraVoAbstractStream");
        }
        public override void SetLength(Int64 length_)
        {
            throw new NotSupportedException("SetLength method is not supported on IxraVoAbstractStream");
        }
        #endregion
        #region Log_Methods
        /// <summary>
        /// All these are placeholders for a logger interface
        /// </summary>
        /// <param name="type_"></param>
        /// <param name="method_"></param>
        /// <param name="messages_"></param>
        protected void LogError(string type_, string method_, params string[] messages_)
        { }
        protected void LogDebug(string type_, string method_, params string[] messages_)
        { }
        protected void LogInfo(string type_, string method_, params string[] messages_)
        { }
        protected void LogWarning(string type_, string method_, params string[] messages_)
        { }
        protected void LogEmergency(string type_, string method_, params string[] messages_)
        { }
        protected void LogAlert(string type_, string method_, params string[] messages_)
        { }
        protected void LogCritical(string type_, string method_, params string[] messages_)
        { }
        protected void LogNotice(string type_, string method_, params string[] messages_)
        { }
        /// <summary>
        /// Used by Log() methods. Constructs StringBuilder out of an array of strings...
        /// </summary>
        /// <param name="messages_"></param>
        /// <returns></returns>
        protected string ConstructMessage(params string[] messages_)
        {
            StringBuilder builder = new StringBuilder();
            // Each message is prefixed with this layer's ID in parentheses, so messages from
            // different layers can be told apart.
            builder.Append("(" + m_id + ") ");
            for (int i = 0; i < messages_.Length; i++)
                builder.Append(messages_[i]);
            return builder.ToString();
        }
        #endregion
     }
}
