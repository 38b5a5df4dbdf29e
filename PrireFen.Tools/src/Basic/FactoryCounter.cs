/*
 * Counts how many objects had to be created and keeps the largest pool size reported. It is a
 * mutable struct, so its counts last only when methods are called on a stored field, as with
 * HashtableFactory's static _Monitor.
 */
namespace PrireFen.Tools.Basic 
{
	/// <summary>
	/// Internal container class to track objects being created/destroyed
	/// </summary>
	public struct FactoryCounter
	{
		private int _QHighWater;
		private int _Obtains;
		private int _LogThreshold;
		private string _Name;

		public FactoryCounter(string inName, int inLogThreshold)
		{
			_Name = inName;
			_QHighWater=0;
			_Obtains=0;
			_LogThreshold=inLogThreshold;
		}

		public void New()
		{
			_Obtains++;
		}

		public void Return(int QCount )
		{
			if ( QCount > _QHighWater )
			{
				_QHighWater = QCount;
			}
		}
	}
}
