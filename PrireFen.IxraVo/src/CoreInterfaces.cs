/*
 * Declares two callback shapes, one with no argument and one with an object, and the established
 * flag in a current and a backwards-compatible enum. It also defines contracts for chained,
 * cloneable layers, for layers with an init and cleanup step, and for factories that make contexts
 * and server policy layers.
 */
using System;
using System.Net.Sockets;

namespace PrireFen.IxraVo
{
	//------------------------------------------------------------------------------------------------------
	// Delegates
	//------------------------------------------------------------------------------------------------------
	public delegate void IxraVoVoidVoidDelegate();
	public delegate void IxraVoVoidObjectDelegate(object state_);

	//------------------------------------------------------------------------------------------------------
	// Enums
	//------------------------------------------------------------------------------------------------------
	public enum IxraVoEstablishedEnum
	{
		ESTABLISHED, NOTESTABLISHED
	}

	// For backwards compat
	public enum IxraVoEstablished
	{
		/// <summary>
		/// Each member is cast from IxraVoEstablishedEnum, so a value converts between the two
		/// enums with no change.
		/// </summary>
		ESTABLISHED = (int)IxraVoEstablishedEnum.ESTABLISHED,
		/// <summary>
		/// Both members take their numbers from IxraVoEstablishedEnum, so ESTABLISHED is 0 and
		/// NOT_ESTABLISHED is 1 in each enum.
		/// </summary>
		NOT_ESTABLISHED = (int)IxraVoEstablishedEnum.NOTESTABLISHED
	};

	//------------------------------------------------------------------------------------------------------
	// Interfaces begin
	//------------------------------------------------------------------------------------------------------
    public interface IIxraVoLayer : ICloneable
	{
		void Configure(IxraVoLayerConfig config_);
        IIxraVoLayer FindFirstImplementation(Type type_);
        IIxraVoLayer NextLayer { get;set; }
        void Assign(IIxraVoLayer src_);
	}

	public interface IIxraVoControllableLayer
	{
		void Initialize();
		void Cleanup();
	}

	public interface IIxraVoUserContextFactory
	{
		object Create();
	}

	public interface IIxraVoContextFactory
	{
		object Create();
	}

	public interface IIxraVoServerPolicyFactory
	{
		/// <summary>
		/// userContext_ is typed object, like the result of IIxraVoUserContextFactory.Create, so
		/// that result can be passed in without a cast; Dispose here is a plain method taking the
		/// layer, not IDisposable.
		/// </summary>
		IIxraVoLayer Create(IxraVoLayerConfig config_, IxraVoID name_, object userContext_);
		void Dispose(IIxraVoLayer layer_);
	}
	
}
