/*
 * Base for one layer in a chain of layers, each linked to the next through NextLayer. Configure
 * always runs ConfigureAbstractLayer first and then ConfigureLayer. The first stores the config,
 * picks the object to act as and records the ID before dependency setup runs, so a subclass's
 * ConfigureLayer already sees those fields. Clone and Assign throw NotSupportedException unless a
 * subclass overrides the protected hooks behind them.
 */
using System;
using System.Text;

namespace PrireFen.IxraVo
{
    public abstract class IxraVoAbstractLayer : IIxraVoLayer, ICloneable
    {
        protected IxraVoLayerConfig m_config;
        protected IIxraVoLayer      m_next;
        /// <summary>
        /// Set to this layer itself when the config gives no CallAs object.
        /// </summary>
        protected object             m_callAs;
        /// <summary>
        /// Printed as the prefix of every message built by ConstructMessage.
        /// </summary>
        protected IxraVoID          m_id;
        
        public IIxraVoLayer NextLayer
        {
            set { m_next = value; }
            get { return m_next; }
        }
        
        /// <summary>
        /// Routes through CloneAbstractLayer so that a subclass can supply the copy. Without an
        /// override, Clone throws.
        /// </summary>
        public object Clone()
        {
            return CloneAbstractLayer();
        }

        protected virtual IxraVoAbstractLayer CloneAbstractLayer()
        {
            throw new NotSupportedException();
        }

        public void Assign(IIxraVoLayer src_)
        {
            AssignLayer(src_);
        }

        protected virtual void AssignLayer(IIxraVoLayer src_)
        {
            throw new NotSupportedException();
        }

        public void Configure(IxraVoLayerConfig config_)
        {
            // Order matters: an override of ConfigureAbstractLayer that skips the base call leaves
            // m_config, m_callAs and m_id unset for ConfigureLayer.
            ConfigureAbstractLayer(config_);
            ConfigureLayer(config_);
        }

        protected virtual void ConfigureAbstractLayer(IxraVoLayerConfig config_)
        {
            m_config = config_;
            m_callAs = null == config_.CallAs ? this : config_.CallAs;
            m_id = config_.ID;
            
            // Runs last, after all three fields are assigned.
            IxraVoLayerUtils.ConfigureDependencies(this);
        }

        protected virtual void ConfigureLayer(IxraVoLayerConfig config_)
        {
            // Empty implementation. Concreate layers must override this member function
            // to configure themselves.
        }

        /// <summary>
        /// By default, the search starts at this layer and continues through the chain.
        /// </summary>
        public virtual IIxraVoLayer FindFirstImplementation(Type type_)
        {
            return IxraVoLayerUtils.FindFirstImplementationInChain(this, type_);
        }

        protected void LogError(string type_, string method_, params string[] messages_)
        {
        }

        protected void LogDebug(string type_, string method_, params string[] messages_)
        {
        }
        
        protected void LogInfo(string type_, string method_, params string[] messages_)
        {
        }
        
        protected void LogWarning(string type_, string method_, params string[] messages_)
        {
        }
        
        protected void LogEmergency(string type_, string method_, params string[] messages_)
        {
        }
        
        protected void LogAlert(string type_, string method_, params string[] messages_)
        {
        }
        
        protected void LogCritical(string type_, string method_, params string[] messages_)
        {
        }
        
        protected void LogNotice(string type_, string method_, params string[] messages_)
        {
        }

        /// <summary>
        /// Messages are joined with no separator after an "(id) " prefix. For example, with ID X,
        /// the inputs "a" and "b" give "(X) ab". A null m_id gives the prefix "() ", and no
        /// messages give the prefix alone.
        /// </summary>
        protected string ConstructMessage(params string[] messages_)
        {
            var sb = new StringBuilder();
            sb.Append("(" + m_id + ") ");
            for (var i=0; i<messages_.Length; i++)
            {
                sb.Append(messages_[i]);
            }

            return sb.ToString();
        }
    }
}
