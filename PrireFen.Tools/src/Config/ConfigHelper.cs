using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PrireFen.Tools.General;
using PrireFen.Tools.Basic;

namespace PrireFen.Tools.Config
{
	/// <summary>
	/// Global access point for the application config data.
	/// </summary>
	public class ConfigHelper
	{
		#region internals
		/// <summary>reference to the config nodes</summary>
		protected Key2ValueMap Nodes = null;

		/// <summary> sync. obj for Book Overiddes </summary>
		protected const string OverriddenBookListSync = "SYNC";
		/// <summary> list with books (extended book names) that are overridden </summary>
		protected static Hashtable OverriddenBookList = null;
		/// <summary> list with books (extended book names) that are overridden </summary>
		protected static Hashtable OverriddenBookPricingList = null;
		/// <summary> List with user name overrides</summary>
		protected static Hashtable UserList = null;

		#endregion

		#region Construct./Destruct.
		/// <summary>
		/// Singleton 
		/// </summary>
		public static ConfigHelper Config = null;
		/// <summary>
		/// Region databases
		/// </summary>
		public static Hashtable RegionDatabases = null;
		/// <summary>
		/// Singleton - Main initialization
		/// </summary>
		static ConfigHelper()
		{
			// The static constructor runs before any static member is used, so Config, UserList
			// and RegionDatabases are never null afterwards. OverriddenBookList and
			// OverriddenBookPricingList are not created here and stay null until something else
			// assigns them.
			Config			= new ConfigHelper();
			Config.Nodes	= new Key2ValueMap(1000);
			UserList		= HashtableFactory.New(HashtableHelper.EstimatedBucketCount(100));
			RegionDatabases = HashtableFactory.New(HashtableHelper.EstimatedBucketCount(100));
		}
		#endregion  

		#region Title, Mutex ID, Log file paths (and statics to initialise this global stuff)
		/// <summary> Top bar title, if set </summary>
		private static string   appTitle		= String.Empty;
		/// <summary> sublog file path </summary>
		private static string   subLogFilePath	= String.Empty;
		/// <summary> complete log file path </summary>
		private static string   logFilePath	= String.Empty;
		/// <summary> config file input path </summary>
		private static string   configInputPath	= String.Empty;
		/// <summary> transaction log path </summary>
		private static string   transactionOutputPath	= String.Empty;
		/// <summary> user config file input path </summary>
		private static string   userConfigInputPath	= String.Empty;
		/// <summary> closingbookname if any </summary>
		private static string   closingBookName		= String.Empty;
		/// <summary> researchbookname if any </summary>
		private static string   researchBookName		= String.Empty;

		/// <summary>
		/// returns the closingbookname for my application instance
		/// </summary>
		public static string MyClosingBookName
		{
			// getter
			get { return closingBookName; }
			// setter
			set { closingBookName = value; }
		}

		/// <summary>
		/// returns true when BookName is the pricing book of this application instance
		/// </summary>
		/// <param name="BookName">book to be checked</param>
		public static bool IsMyClosingBook(string BookName)
		{
			// An empty name never counts as this instance's closing book, even while
			// closingBookName is still empty. Without this check every unnamed book would match
			// the unset default.
			if (BookName == String.Empty)
				return false;
			else if (BookName == closingBookName)
				return true;
			else return false;
		}
		/// <summary>
		/// returns true when BookName is (or has been) selected as pricing book of some other application instance
		/// </summary>
		/// <param name="BookName">book to be checked</param>
		public static bool IsOtherClosingBook(string BookName)
		{
			// This instance's own closing book is never reported as "other", even though
			// SetClosingBook may also have stored it under CLOSINGBOOKNAMES.
			if (BookName == closingBookName)
				return false;

			// The indexer reads without taking the Nodes lock and does not insert a default, so an
			// unknown book leaves the store unchanged.
			object stored = Config["CONFIG", "USER SETTINGS", 
					  "CLOSINGBOOKNAMES", BookName];
			// Only a stored boolean true counts. A string such as "true" read from a file fails
			// true.Equals and returns false.
			if (stored == null)
				return false;
			else
				return true.Equals(stored);
		}

		/// <summary>
		/// sets book with BookName to selected as pricing book for this application instance
		/// </summary>
		public static void SetClosingBook(string BookName)
		{
			// Entries are only ever set to true here, never cleared, so a book stays marked for
			// the life of the store.
			Config["CONFIG", "USER SETTINGS", "CLOSINGBOOKNAMES", BookName] = 
				true;
		}


		/// <summary>
		/// returns the researchbookname for my application instance
		/// </summary>
		public static string MyResearchBookName
		{
			// getter
			get { return researchBookName; }
			// setter
			set { researchBookName = value; }
		}

		/// <summary>
		/// returns true when BookName is the research book of this application instance
		/// </summary>
		/// <param name="BookName">book to be checked</param>
		public static bool IsMyResearchBook(string BookName)
		{
			// Same empty-name rule as IsMyClosingBook, so an unset researchBookName matches
			// nothing.
			if (BookName == String.Empty)
				return false;
			else if (BookName == researchBookName)
				return true;
			else return false;
		}
		/// <summary>
		/// returns true when BookName is (or has been) selected as research book of some other application instance
		/// </summary>
		/// <param name="BookName">book to be checked</param>
		public static bool IsOtherResearchBook(string BookName)
		{
			if (BookName == researchBookName)
				return false;
			// A missing entry gives null, and true.Equals(null) is false, so no separate null
			// check is needed here.
			return true.Equals(Config["CONFIG", "USER SETTINGS", 
										"RESEARCHBOOKNAMES", BookName]);
		}
		/// <summary>
		/// sets book with BookName to selected as research book for this application instance
		/// </summary>
		public static void SetResearchBook(string BookName)
		{
			// The indexer setter writes without taking Nodes.SyncRoot.
			Config["CONFIG", "USER SETTINGS", "RESEARCHBOOKNAMES", 
					BookName] = true;
		}


		/// <summary>
		/// Get current owner (ntlogin+appid concatenated) as a suitable string
		/// </summary>
		/// <param name="ISIN">ISIN</param>
		/// <returns>current owner as string</returns>
		public static string GetCurrentClosingOwner(string ISIN)
		{
			// GetString writes "" into the store when the ISIN has no owner yet, so even a read
			// creates the entry.
			return Config.GetString("",
				"CONFIG", "USER SETTINGS", "CURRENTCLOSINGOWNER", ISIN);
		}

		/// <summary>
		/// Set current owner (ntlogin+appid concatenated) 
		/// if it isn't already set
		/// </summary>
		/// <param name="ISIN">ISIN</param>
		/// <param name="newOwner">new owner</param>
		/// <returns>true: current owner was different and newOwner set</returns>
		public static bool SetCurrentClosingOwner(string ISIN, string newOwner)
		{
			// The read-compare-write must run under one lock so two instances cannot both see a
			// different owner and both return true. The key must match the one used by the Remove
			// and Get methods.
			lock (Config.Nodes.SyncRoot)
			{
				string CurrentOwner = Config.GetString("",
					"CONFIG", "USER SETTINGS", "CURRENTCLOSINGOWNER", ISIN);
				// Setting the same owner again returns false. An empty current owner counts as
				// "different", so any non-empty newOwner takes over.
				if (CurrentOwner != newOwner)
				{
					Config["CONFIG", "USER SETTINGS", "CURRENTCLOSINGOWNER", ISIN] =
						newOwner;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Remove the current owner
		/// if it already set and equals a given value
		/// </summary>
		/// <param name="ISIN">ISIN</param>
		/// <param name="OldOwner">old owner</param>
		/// <returns>true: current owner was equals so removed from config repository</returns>
		public static bool RemoveCurrentClosingOwner(string ISIN, string OldOwner)
		{
			// Holding the lock makes the compare and the clear atomic with SetCurrentClosingOwner.
			lock (Config.Nodes.SyncRoot)
			{
				string CurrentOwner = Config.GetString("",
					"CONFIG", "USER SETTINGS", "CURRENTCLOSINGOWNER", ISIN);
				if (CurrentOwner == OldOwner)
				{
					// The entry is cleared to "" rather than removed. Get then returns "" and a
					// later Set sees it as different.
					Config["CONFIG", "USER SETTINGS", "CURRENTCLOSINGOWNER", ISIN] =	"";
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Get current owner (ntlogin+appid concatenated) as a suitable string
		/// </summary>
		/// <param name="ISIN">ISIN</param>
		/// <returns>current owner as string</returns>
		public static string GetCurrentResearchOwner(string ISIN)
		{
			return Config.GetString("",
				"CONFIG", "USER SETTINGS", "CURRENTRESEARCHOWNER", ISIN);
		}

		/// <summary>
		/// Set current owner (ntlogin+appid concatenated) 
		/// if it isn't already set
		/// </summary>
		/// <param name="ISIN">ISIN</param>
		/// <param name="newOwner">new owner</param>
		/// <returns>true: current owner was different and newOwner set</returns>
		public static bool SetCurrentResearchOwner(string ISIN, string newOwner)
		{
			// Same atomic check-and-set as the closing owner, but under the CURRENTRESEARCHOWNER
			// key.
			lock (Config.Nodes.SyncRoot)
			{
				string CurrentOwner = Config.GetString("",
					"CONFIG", "USER SETTINGS", "CURRENTRESEARCHOWNER", ISIN);
				if (CurrentOwner != newOwner)
				{
					Config["CONFIG", "USER SETTINGS", "CURRENTRESEARCHOWNER", ISIN] =
						newOwner;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Remove the current owner
		/// if it already set and equals a given value
		/// </summary>
		/// <param name="ISIN">ISIN</param>
		/// <param name="OldOwner">old owner</param>
		/// <returns>true: current owner was equals so removed from config repository</returns>
		public static bool RemoveCurrentResearchOwner(string ISIN, string OldOwner)
		{
			// Only the matching owner may clear the entry. Passing "" as OldOwner also "succeeds"
			// on an empty or missing entry, because GetString defaults to "".
			lock (Config.Nodes.SyncRoot)
			{
				string CurrentOwner = Config.GetString("",
					"CONFIG", "USER SETTINGS", "CURRENTRESEARCHOWNER", ISIN);
				if (CurrentOwner == OldOwner)
				{
					Config["CONFIG", "USER SETTINGS", "CURRENTRESEARCHOWNER", ISIN] = "";
					return true;
				}
			}
			return false;
		}


		/// <summary> Setter for the lable title for the top bar</summary>
		public static string AppTitle
		{
			get { return appTitle; }
			set
			{
				// The first non-empty assignment wins and later sets are ignored. Assigning ""
				// leaves it open for a later value.
				if (appTitle == String.Empty)
					// set only once at all
					appTitle = value;
			}
		}

		/// <summary>
		/// Return the SubLogFile folder path (will be created)
		/// </summary>
		public static String SubLogFilePath
		{
			get 
			{
				// Lazily creates the fixed log root on first use; LogFilePath adds its timestamped
				// subfolder below it.
				if (subLogFilePath == String.Empty)
				{
					String DebugPath = @"C:\Payhub\LOGS\";
					Directory.CreateDirectory(DebugPath);
					subLogFilePath = DebugPath;
				}

				Trace.WriteLine("SubLogfile path: "+subLogFilePath);
				return subLogFilePath;
			}
		}

		public const string FILE_DATE_FORMAT = "yyyy-MM-dd HH.mm.ss";

		/// <summary>
		/// Return the actual LogFile folder path (will be created)
		/// </summary>
		public static String LogFilePath
		{
			get 
			{
				// Evaluated once per process. The folder name is the timestamp at first access,
				// e.g. C:\Payhub\LOGS\2007-03-05 08.59.00\, so all logs of one run share it.
				if (logFilePath == String.Empty)
				{
					// e.g. 2007-03-05 08.59.00
					String sTimeStamp = DateTime.Now.ToString(FILE_DATE_FORMAT);

					String NTLogin = Config.GetString("", "UserDetails", "NTLOGIN");
				
					// Absolute Logs path including SubLogFilePath
					String DebugPath = SubLogFilePath;

			        // SubLogFilePath always ends with a backslash, so plain concatenation gives a
			        // valid child folder.
			        DebugPath += sTimeStamp;
        	        DebugPath += @"\";

					// create the folder if it doesn't exist
					Directory.CreateDirectory(DebugPath);

					logFilePath = DebugPath;
				}
				Trace.WriteLine("Logfile path: "+logFilePath);
				return logFilePath;
			}
		}

		/// <summary>
		/// Get the selected overridden book for my ISIN (as switched out by the execution agent) 
		/// (we might overwrite this at start up?!, lets try first)
		/// </summary>
		/// <param name="TransactionID">TransactionID</param>
		/// <returns>bookname</returns>
		public static string GetSelectedReconTransferBook(string TransactionID)
		{
			// we have a specific TransactionID on the command line, which
			// could/should be used to closeout the single transaction
			if (TransactionID != null) 
			{
				return Config.GetString("", "CONFIG", "USER SETTINGS", "RECONTRANSFERTRANSACTION", TransactionID);
			} 
			else
			{
				// get the full database(book) name for this user
				return Config.GetString("",
					"UserDetails", "DATABASES", "Transfer.Book.FullProcessingBook");
			}
        }


		/// <summary>
		/// Return the transaction log folder path 
		/// </summary>
		private static string TransactionOutputPath
		{
			get 
			{
				if (transactionOutputPath == String.Empty)
				{
					// The path is relative to the executable's folder, e.g.
					// bin\..\TransactionLogs\, and is created on first access.
					String outputPath = String.Empty;
					// use the application path from running Payhub
					outputPath = Path.Combine(
						Path.GetDirectoryName(Application.ExecutablePath), @"..\TransactionLogs\");
					Directory.CreateDirectory(outputPath);
					transactionOutputPath = outputPath;
				}
				Trace.WriteLine("Transaction Output Path: "+transactionOutputPath);
				return transactionOutputPath;
			}
		}


		/// <summary>
		/// Return the actual config input folder
		/// </summary>
		public static String ConfigInputPath
		{
			get 
			{
				// Only an empty value triggers the default. A path set through the setter is
				// returned as-is and is not created.
				if (configInputPath == String.Empty)
				{
					String ConfigPath = String.Empty;
					// use the application path from running Payhub
					ConfigPath = Path.Combine(
						Path.GetDirectoryName(Application.ExecutablePath), @"..\Config\");
					Directory.CreateDirectory(ConfigPath);
					configInputPath = ConfigPath;
				}
				Trace.WriteLine("Config Input path: "+configInputPath);
				return configInputPath;
			}
			set
			{
				configInputPath = value;
			}
		}

		/// <summary>
		/// Return the actual user config input folder
		/// </summary>
		public static String UserConfigInputPath
		{
			get 
			{
				if (userConfigInputPath == String.Empty)
				{
					// NTLOGIN must be loaded before the first read. Otherwise GetString stores and
					// returns "", and the user folder collapses to the shared Config folder.
					String NTLogin = Config.GetString("", "UserDetails", "NTLOGIN");
					String ConfigPath;
					// use the application path from running Payhub
					ConfigPath = Path.Combine(
						Path.GetDirectoryName(Application.ExecutablePath), @"..\Config\");

					Directory.CreateDirectory(ConfigPath);
					
					// The per-user folder is created after its parent, giving for example
					// ..\Config\jdoe\.
					ConfigPath += NTLogin;
					ConfigPath += @"\";
				
					Directory.CreateDirectory(ConfigPath);

					userConfigInputPath = ConfigPath;
				}
				Trace.WriteLine("User Config Input Path: "+userConfigInputPath);
                return userConfigInputPath;
			}
			set
			{
				userConfigInputPath = value;

                String NTLogin = Config.GetString("", "UserDetails", "NTLOGIN");
                // The login is appended to whatever value is assigned, so assigning a path that
                // already contains the login nests it twice.
                userConfigInputPath = userConfigInputPath + @"\" + NTLogin + @"\";

				Directory.CreateDirectory(userConfigInputPath);
				Trace.WriteLine("User Config Input Path: " + userConfigInputPath);
			}
		}

		

		
		/// <summary>
		/// Return the log output file to write into...
		/// </summary>
		/// <param name="Filename">Filename without path</param>
		/// <returns>fullpath with </returns>
		public static string GetLogOutputFile(String Filename)
		{
			string result = LogFilePath;
			// The path properties already end with a backslash, but a ConfigInputPath set through
			// its setter may not.
			if (!result.EndsWith(@"\"))
				result = result + @"\";

			result += Filename;

			// A relative path starting with ".." is resolved against the executable folder rather
			// than the current directory.
			if (result.StartsWith(".."))
				result = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), result);

			Trace.WriteLine("LogFile: "+result);
			return result;
		}

		/// <summary>
		/// Return the xml output file in the current log folder
		/// </summary>
		/// <param name="Filename">Filename without path</param>
		/// <returns>fullpath with </returns>
		public static string GetXMLChannelOutputFile(String Filename)
		{
			string result = LogFilePath;
			if (!result.EndsWith(@"\"))
				result = result + @"\";

			result += Filename;

			if (result.StartsWith(".."))
				result = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), result);

			Trace.WriteLine("ChannelOutput: "+result);
			return result;
		}

		/// <summary>
		/// Return the xml input file in the current config node
		/// </summary>
		/// <param name="Filename">Filename without path</param>
		/// <returns>fullpath with </returns>
		public static string GetXMLChannelInputFile(String Filename)
		{
			string result = ConfigInputPath;
			if (!result.EndsWith(@"\"))
				result = result + @"\";

			result += Filename;

			if (result.StartsWith(".."))
				result = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), result);

			Trace.WriteLine("ChannelInput: "+result);
			return result;
		}
	
		/// <summary>
		/// Return the transactionlog file in the TransactionOutputPath
		/// </summary>
		/// <param name="Filename">Filename without path</param>
		/// <returns>fullpath</returns>
		public static string GetTransactionLogFile(String Filename)
		{
			string result = TransactionOutputPath;
			if (!result.EndsWith(@"\"))
				result = result + @"\";

			result += Filename;

			if (result.StartsWith(".."))
				result = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), result);

			Trace.WriteLine("TransactionLogFile: "+result);
			return result;
		}
	
		/// <summary>
		/// Return the full Config Filename 
		/// </summary>
		public static String ConfigFullFilename
		{
			get 
			{
				string result = ConfigInputPath;
				if (!result.EndsWith(@"\"))
					result = result + @"\";
				result += "Payhub.Config.xml";

				if (result.StartsWith(".."))
					result = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), result);
				Trace.WriteLine("Config: "+result);
				return result;
			}
		}

		/// <summary>
		/// Returns the full default DockLayout Config Filename 
		/// </summary>
		public static String DefaultDocklayoutFullFilename
		{
			get 
			{
				string result = ConfigInputPath;
				if (!result.EndsWith(@"\"))
					result = result + @"\";
				result += "Payhub.DefaultDockLayout.xml";

				if (result.StartsWith(".."))
					result = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), result);
				Trace.WriteLine("DefaultDocklayout: "+result);
				return result;
			}
		}

		/// <summary>
		/// Return the full DockLayout Config Filename 
		/// </summary>
		public static String DocklayoutFullFilename
		{
			get 
			{
				string result = UserConfigInputPath;
				if (!result.EndsWith(@"\"))
					result = result+@"\";
				result += "Payhub.DockLayout.xml";

				if (result.StartsWith(".."))
					result = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), result);
				Trace.WriteLine("Docklayout: "+result);
				return result;
			}
		}

		/// <summary>
		/// Return the a timestamped version of the DockLayout to be used on Plugins/Extensions for Compatibility layout
		/// </summary>
		public static string DocklayoutBackupFilename
		{
			get 
			{
				// Each read produces a new name with the current second, so two reads within one
				// second return the same file name.
				string timeStamp = DateTime.Now.ToString(FILE_DATE_FORMAT);

				string result = UserConfigInputPath;
				if (!result.EndsWith(@"\"))
					result = result+@"\";
				result += "Payhub.DockLayout." + timeStamp + ".xml";

				if (result.StartsWith(".."))
					result = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), result);
				Trace.WriteLine("DockLayout(backup): "+result);
				return result;
			}
		}

		#endregion

		#region Settings Details
		/// <summary>Retrieve setting as bool, default if setting not found</summary>
		/// <param name="Default">returned value if setting not found or conversion failed</param>
		/// <param name="args">parameters specifying the location of the setting value</param>
		/// <returns>(bool) value from the config repository </returns>
		public bool GetBool(bool Default, params string[] args)
		{
			// A missing or unconvertible value is overwritten with Default. From then on the store
			// holds the default, and later reads return it even if callers pass a different
			// default.
			lock (Config.Nodes.SyncRoot)
			{
				object stored = Config.Nodes.GetValue(args);
				bool result = Default;
				if (stored == null || !StringHelper.ConvertToBool(stored, out result))
				{
					Config.Nodes.AddValue(args, Default);
					return Default;
				}
				return result;
			}
		}

		/// <summary>
		/// Retrieve setting as int, default if setting not found
		/// </summary>
		/// <param name="Default">returned value if setting not found or conversion failed</param>
		/// <param name="args">parameters specifying the location of the setting value</param>
		/// <returns>(int) value from the config repository </returns>
		public int GetInt(int Default, params string[] args)
		{
			lock (Config.Nodes.SyncRoot)
			{
				object stored = Config.Nodes.GetValue(args);
				int result = Default;
				if (stored == null || !StringHelper.ConvertToInt(stored, out result))
				{
					Config.Nodes.AddValue(args, Default);
					return Default;
				}
				return result;
			}
		}

		/// <summary>
		/// Retrieve setting as double, default if setting not found
		/// </summary>
		/// <param name="Default">returned value if setting not found or conversion failed</param>
		/// <param name="args">parameters specifying the location of the setting value</param>
		/// <returns>(double) value from the config repository </returns>
		public double GetDouble(double Default, params string[] args)
		{
			lock (Config.Nodes.SyncRoot)
			{
				object stored = Config.Nodes.GetValue(args);
				double result = Default;
				if (stored == null || !StringHelper.ConvertToDouble(stored, out result))
				{
					Config.Nodes.AddValue(args, Default);
					return Default;
				}
				return result;
			}
		}

		/// <summary>
		/// Retrieve setting as DateTime, default if setting not found
		/// </summary>
		/// <param name="Default">returned value if setting not found or conversion failed</param>
		/// <param name="args">parameters specifying the location of the setting value</param>
		/// <returns>(DateTime) value from the config repository </returns>
		public DateTime GetDateTime(DateTime Default, params string[] args)
		{
			lock (Config.Nodes.SyncRoot)
			{
				object stored = Config.Nodes.GetValue(args);
				DateTime result = Default;
				if (stored == null || !StringHelper.ConvertToDateTime(stored, out result))
				{
					Config.Nodes.AddValue(args, Default);
					return Default;
				}
				return result;
			}
		}

		/// <summary>
		/// Retrieve setting as string, default if setting not found
		/// </summary>
		/// <param name="Default">returned value if setting not found or conversion failed</param>
		/// <param name="args">parameters specifying the location of the setting value</param>
		/// <returns>(string) value from the config repository </returns>
		public string GetString(string Default, params string[] args)
		{
			lock (Config.Nodes.SyncRoot)
			{
				// Unlike the typed getters, any non-null value is accepted via ToString, so no
				// conversion can fail here.
				object stored = Config.Nodes.GetValue(args);
				if (stored == null )
				{
					Config.Nodes.AddValue(args, Default);
					return Default;
				}
				return stored.ToString();
			}
		}
		
		/// <summary>
		/// Retrieve setting as user defined class (without default/conversion)
		/// </summary>
		/// <param name="args">parameters specifying the location of the setting value</param>
		/// <returns>(object) value from the config repository but user-specific</returns>
		public object this[params string[] args]
		{
			get
			{
				// Neither get nor set locks Nodes.SyncRoot. Compound updates must lock it
				// themselves, as the owner methods do.
				return Config.Nodes.GetValue(args);
			} 
			set
			{
				Config.Nodes.AddValue(args, value);				
			}
		}

		/// <summary>
		/// Returns PrireFen.Tools.Config.User Class from the config repository with their username and description.
		/// </summary>
		/// <param name="User"></param>
		/// <returns></returns>
		public static User GetUser(string User)
		{
			lock (UserList.SyncRoot)
			{
				// Users are created on first request and cached for the process lifetime, so each
				// name maps to one shared User instance.
				if (!UserList.ContainsKey(User))
					UserList[User] = new User(User);

				return (User)UserList[User];
			}
		}


		/// <summary>
		/// Returns the description of the PrireFen.Tools.Config.User from the config repository.
		/// </summary>
		/// <param name="User"></param>
		/// <returns></returns>
		public static string GetUserDesc(string User)
		{
			lock (UserList.SyncRoot)
			{
				if (!UserList.ContainsKey(User))
					UserList[User] = new User(User);

				User objUser = (User)UserList[User];

				return objUser.Description;
			}
		}

		/// <summary>
		/// Returns True if BookName is in the configuration
		/// and the the book is overridden
		/// </summary>
		/// <param name="BookName">BookName</param>
		public static bool IsBookOverridden(string BookName)
		{
			// Locking on a string constant locks the interned string object, which any code using
			// the same literal also locks.
			lock (OverriddenBookListSync)
			{
				// The list may never have been created, and a null list counts as "no overrides".
				if (OverriddenBookList == null)
					return false;

				if (!OverriddenBookList.ContainsKey(BookName))
					return false;

				return true;
			}
		}

        #endregion
	}
}
