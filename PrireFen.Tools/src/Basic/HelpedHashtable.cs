using System.Collections;

namespace PrireFen.Tools.Basic
{
	/// <summary>
	/// Summary description for HelpedHashtable.
	/// </summary>
	public class HelpedHashtable : Hashtable
	{
		/*
		 * Members
		 * Contains all members as well as type and default values.
		 */
		protected int _InitialSize;

		/// <summary>
		/// The capacity is passed on to the base Hashtable and kept so callers can read it back.
		/// </summary>
		public HelpedHashtable(int inInitialSize) : base(inInitialSize)
		{
			_InitialSize = inInitialSize;
		}

		public int InitialSize
		{			
			get {return _InitialSize;}
		}
	}
}
