using System;
using System.Runtime.InteropServices;

namespace PrireFen.Tools.Basic
{
	/// <summary>
	/// This is the generic Factory interface used to implement the
	/// ObjectFactory object.
	/// </summary>
	[Guid("6298EDFC-D7A1-4304-89EC-1DBCE52B1EC9")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IFactory
	{
		//*************************************
		/// <summary>
		/// Command to create a new object
		/// </summary>
		object NewObject{get;}
		//*************************************
		/// <summary>
		/// Command to return the object, so that it can be re-used.
		/// </summary>
		object ReturnObject{set;}
	}
}
