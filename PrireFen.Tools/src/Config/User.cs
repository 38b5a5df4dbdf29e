/*
 * Pairs an identifier with an optional description. SetDescription returns a new copy, so the
 * original value is left unchanged.
 */
namespace PrireFen.Tools.Config
{
	/// <summary>
	/// Summary description for User.
	/// </summary>
	public struct User
	{
		public string NBKID;
		string _Description;
		public User(string inNBKID)
		{
			NBKID=inNBKID;
			_Description=string.Empty;
		}
		public User(string inNBKID,string inDescription)
		{
			NBKID=inNBKID;
			_Description=inDescription;
		}
		public User SetDescription(string inDescription)
		{
			return new User(NBKID,inDescription);
		}
		public string Description
		{
			// Falls back to NBKID only for an empty description; a default User has a null one and
			// returns null.
			get {return _Description==string.Empty ? NBKID : _Description; }
		}
	}
}
