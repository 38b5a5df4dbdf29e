#region Using Serction

#endregion

namespace PrireFen.Tools.General
{
	#region Interface Declarations
	/// <summary>
	/// Defines an Instance with a name
	/// </summary>
	public interface INamedInstance
	{
		#region Name Property
		//*************************************
		/// <summary>
		/// Gets or sets Name value of Agent
		/// </summary>
		string Name{get; set;}
		#endregion
	}
	#endregion
}
