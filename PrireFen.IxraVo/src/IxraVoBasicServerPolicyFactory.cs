/*
 * Builds layer chains for a server from one exemplar chain. The constructor counts the exemplar's
 * layers once, and that depth sizes every later clone and layer array. Create reuses the oldest
 * chain handed back through Dispose when one is queued, reconfiguring its existing layers in
 * place; otherwise it clones the exemplar. Create and Dispose lock the instance, so they take
 * turns on the reuse queue.
 */
using System.Collections;

namespace PrireFen.IxraVo
{
public class IxraVoBasicServerPolicyFactory : IIxraVoServerPolicyFactory
{
	public IxraVoBasicServerPolicyFactory(IIxraVoLoop loop_, IIxraVoLayer exemplar_)
	{
		m_exemplar          = exemplar_;
		m_connectionsToReUse = new Queue();

		IIxraVoLayer pointer = m_exemplar;
		// Starts at 1 to count the exemplar itself: an exemplar followed by two more layers gives
		// a depth of 3.
		m_layerDepth          = 1;
		for (; pointer.NextLayer != null; pointer = pointer.NextLayer)
			m_layerDepth++;

		// Give the new layers a way of finding the current context
		m_config              = new IxraVoLayerConfig();
	}

	public IIxraVoLayer[] CalculateLayers(IIxraVoLayer layer_)
	{
		IIxraVoLayer pointer       = layer_;
		// The array has the exemplar's depth, so a shorter chain leaves trailing null slots.
		IIxraVoLayer[] layers      = new IIxraVoLayer[m_layerDepth];
		int idx                  = 0;
		for (; pointer != null; pointer = pointer.NextLayer)
		{
			layers[idx++] = pointer;
		}
		return layers;
	}

#region IIxraVoServerPolicyFactory Members

	IIxraVoLayer IIxraVoServerPolicyFactory.Create(IxraVoLayerConfig config_, IxraVoID name_, object userContext_)
	{
		lock (this)
		{
			// Setup prototype with a set of values passed in constructor
			// plus current arguments
			IxraVoLayerConfig protoConfig = (IxraVoLayerConfig) config_.Clone();
			// Entries from the factory's own config overwrite caller entries with the same key.
			foreach (DictionaryEntry entry in m_config.UnderlyingTable)
			{
				protoConfig.UnderlyingTable[entry.Key] = entry.Value;
			}
			protoConfig.ID          = name_;
			protoConfig.UserContext = userContext_;
			if (m_connectionsToReUse.Count != 0)
			{
				IIxraVoLayer previousConnection = (IIxraVoLayer) m_connectionsToReUse.Dequeue();
				IIxraVoLayer[] layers = CalculateLayers(previousConnection);
				// A reused chain keeps its layer objects, and only its configuration is reapplied,
				// with itself as head.
				protoConfig.HeadOfChain = previousConnection;
				IxraVoLayerUtils.ConfigureChain(protoConfig, layers);
				return previousConnection;
			}

			return IxraVoLayerUtils.CloneChain(m_exemplar, protoConfig, m_layerDepth);
		}
	}

	public void Dispose(IIxraVoLayer layer_)
	{
		lock (this)
		{
			// Queued chains are handed out first-in, first-out by later Create calls.
			m_connectionsToReUse.Enqueue(layer_);
		}
	}

#endregion

	protected IIxraVoLayer m_exemplar          = null;
	protected Queue       m_connectionsToReUse = null;
	protected int         m_layerDepth         = 0;
	protected IxraVoLayerConfig m_config             = null;
}
}
