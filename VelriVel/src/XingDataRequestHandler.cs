/*
 * Reads saved drive settings from isolated storage, builds one XML request for a folder or file
 * action, and sends it over TCP to a service on the local machine. The constructor fixes the
 * action, connects synchronously to a port chosen by that action, and loads the stored folder list
 * and the credentials of an active entry. Process records the folders and files, then builds and
 * sends the request. InitSocket runs the event loop, and Receive stops that loop and closes the
 * connection after it parses the first reply.
 */
namespace VelriVel
{

	using System;
	using System.Data;
	using System.IO;
	using System.Collections;
	using System.Diagnostics;

	using System.Text;
	using System.Xml;
	using System.Xml.Xsl;
	using System.Xml.XPath;

	using System.IO.IsolatedStorage;
	using System.Runtime.Serialization;
	using System.Runtime.Serialization.Formatters.Binary;

	using PrireFen.IxraVo;
	using PrireFen.Tools.Log;
 
	using System.Threading;
	
	/// <summary>
	/// Sends folder and file requests as XML messages to the local drive service over TCP.
	/// </summary>
	public class XingDataRequestHandler
	{
		/// <summary>
		/// Each value selects the root element name that Send writes, and DeleteFiles also selects
		/// a different local port in the constructor.
		/// </summary>
		public enum 
		ActionType 
		{
			AttachFolder,
			GetFiles, 
			SendFiles ,
			DeleteFiles
		}
		
		// data members
		private ArrayList dirs; 
		/// <summary>
		/// Folder and file paths passed to Process, which Send writes as FolderName and FileName
		/// elements.
		/// </summary>
		private ArrayList files;

		/// <summary>
		/// Copy of action made in Process; Send reads this field, not action.
		/// </summary>
		private ActionType actionType;

		/// <summary>
		/// Filled by ReadIsoStore from an entry whose status is "Active"; if several are active,
		/// the last one wins, and if none is, these stay null.
		/// </summary>
		public string XingServer;
		public string XingUserID;
		public string XingPasswd;
		public string XingFolder;
		public string SelectedXingFolder;

		private ActionType action;
		 
		// xing load 
		private PrireFen.IxraVo.IIxraVoLoop m_loop = null;
		private PrireFen.IxraVo.IxraVoTCPConnection m_conn = null;
		 
		// active xing drives
		public GMFolders Folders=null;
	
		/// <summary>
		/// The handlers are registered before SyncConnect so that the connect event of this call
		/// already reaches Connect.
		/// </summary>
		public XingDataRequestHandler(ActionType action_)
		{	 
			LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", 
				"XingDataRequestHandler.InitSocket",  "set Disconnect event", "" ));
			LogFileHelper.FlushAll();
			 
 
			action = action_ ; 
			// sync connect
			m_loop = IxraVoLoopPoolImpl.Instance();
			// DeleteFiles connects to port 3247; every other action uses 3245.
			if(action_ == ActionType.DeleteFiles) 
				 m_conn = new IxraVoTCPConnection(m_loop, new IxraVoInetAddress("127.0.0.1:3247"),new IxraVoID("XingDataRequestHandler") ,true);
			else
				m_conn = new IxraVoTCPConnection(m_loop, new IxraVoInetAddress("127.0.0.1:3245"), new IxraVoID("XingDataRequestHandler") ,true);

			
			m_conn.OnConnect += new IxraVoConnectDelegate(this.Connect);
			m_conn.OnDisconnect += new IxraVoDisconnectDelegate(this.Disconnect);
			m_conn.OnRead += new IxraVoReadDelegate(Receive);
			m_conn.SyncConnect();

			// Runs after connecting, so a failure to read settings still leaves an open
			// connection, with Folders reset to an empty list.
			ReadIsoStore();
		}

		/// <summary>
		/// Runs the shared event loop on the calling thread until Receive or Cleanup calls Quit.
		/// </summary>
		public void InitSocket()
		{
			m_loop.Loop();
		}
 
		private void Connect(object sender_, IxraVoConnectEventArgs args_)
		{
			 
			LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", 
				"XingDataRequestHandler.Connected",  "server connected", "" ));
			LogFileHelper.FlushAll();
		}

		private void Disconnect(object sender_, IxraVoDisconnectEventArgs args_)
		{
		 
			LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", 
				"XingDataRequestHandler.Disconnected",  "server disconnected", "" ));
			LogFileHelper.FlushAll();
		}


		
 
		/// <summary>
		/// Loads GMFolders from stmXingFolders.xml, drops entries whose directory no longer exists,
		/// and copies the active entry into the public settings fields.
		/// </summary>
		public void ReadIsoStore()
		{
			IsolatedStorageFile isoStore=null;
			System.IO.Stream streamFolders=null;

			try
			{
				LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", 
					"XingDataRequestHandler.ReadIsoStore",  "begin", "" ));
				LogFileHelper.FlushAll();

				// User and assembly scope is the same store that GetUserStoreForAssembly returns
				// in AddXingDrive, so both methods use the same file.
				isoStore = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);
				streamFolders=new IsolatedStorageFileStream("stmXingFolders.xml",FileMode.Open,FileAccess.Read,isoStore);
				
				IFormatter formatter = new BinaryFormatter();

				LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", 
					"XingDataRequestHandler.ReadIsoStore",  "IsolatedStorageFileStream Length="
					+streamFolders.Length, "" ));
				LogFileHelper.FlushAll();

				// An empty file is replaced by a serialized empty GMFolders, so later reads and
				// AddXingDrive find valid content.
				if( streamFolders.Length == 0 )
				{   
					streamFolders.Close();
					Stream streamWrFld=new IsolatedStorageFileStream("stmXingFolders.xml",FileMode.Create,FileAccess.Write,isoStore);
					
					Folders = new GMFolders();
					 
					formatter.Serialize(streamWrFld, Folders);
					streamWrFld.Close();
				}
				else
				{
					Folders=(GMFolders)formatter.Deserialize(streamFolders);

					LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", 
						"XingDataRequestHandler.ReadIsoStore",  
						"Folders' Count="+Folders.FolderFullNames.Count , "" ));
					LogFileHelper.FlushAll();
 
					// Iterates over a copy because matches are removed from FolderFullNames inside
					// the loop.
					ArrayList tmpList=new ArrayList();
					for( int k=0;k<Folders.FolderFullNames.Count;k++)
									tmpList.Add(Folders.FolderFullNames[k]); 
						
					for( int k=0;k<tmpList.Count;k++)
					{ 
						DirectoryInfo dir=new DirectoryInfo((string)tmpList[k]);
						// Removal happens only when the stored string equals
						// DirectoryInfo.FullName; for example, with [A, B, C] and B missing, index
						// 1 is removed from all five lists, leaving [A, C].
						if( ! dir.Exists 
							&& Folders.FolderFullNames.Contains(dir.FullName)) 
						{
							LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", 
								"XingDataRequestHandler.ReadIsoStore",  
								"Remove GMFolder :("+dir.FullName +")", "" ));
							LogFileHelper.FlushAll();

							int ind=Folders.FolderFullNames.IndexOf(dir.FullName);
							
							Folders.FolderFullNames.RemoveAt(ind);
							Folders.UserNames.RemoveAt(ind);
							Folders.Passwords.RemoveAt(ind);
							Folders.ServerNames.RemoveAt(ind);
							Folders.Status.RemoveAt(ind);
						}//
					} // for 
 
					// fill the settings of the active drive
					for( int i=0;i<Folders.UserNames.Count;i++)
					{ 
						// The status string is compared by value, so only the exact text "Active"
						// selects an entry.
						if((String)Folders.Status[i]=="Active") 
						{
							XingServer =(String)Folders.ServerNames[i];
							XingUserID =(String)Folders.UserNames[i];    
							XingPasswd =GMFolders.UnprotectPassword((String)Folders.Passwords[i]); 
							XingFolder =(String)Folders.FolderFullNames[i]; 

				 
							LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", 
								"XingDataRequestHandler.ReadIsoStore",  
								"Read from Iso store: (GMFolder, UserId, Password) = ("
							 +(String)Folders.FolderFullNames[i]+","
							 +XingUserID + "," + "***"+ ")" , "" ));
							LogFileHelper.FlushAll();
						 
						}
					}
			} 

				if(streamFolders!=null)
					streamFolders.Close();
			}
			catch(FileNotFoundException)
			{ 
				// With no settings file yet, one is created holding an empty GMFolders so that
				// AddXingDrive can later open it.
				LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", 
					"XingDataRequestHandler.ReadIsoStore",  "FileNotFoundException", "" ));
				
 
				if(streamFolders!=null)
					streamFolders.Close();

				Stream streamWrFld=new IsolatedStorageFileStream("stmXingFolders.xml",FileMode.Create,FileAccess.Write,isoStore);					
				Folders = new GMFolders();
				IFormatter formatter = new BinaryFormatter();
				formatter.Serialize(streamWrFld, Folders);
				streamWrFld.Close(); 
			 
			}
			catch( Exception  ex)
			{ 
				// Any other error leaves an empty in-memory list without writing it back to
				// storage.
				LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", 
					"XingDataRequestHandler.ReadIsoStore",  ex.Message, "" ));				


				if(streamFolders!=null)
					streamFolders.Close();

				Folders = new GMFolders();

			}
			finally
			{
				// Closes the store on every path; the streams are closed separately in each branch
				// above.
				if(isoStore!=null)
					isoStore.Close(); 
			}
		}


		/// <summary>
		/// Builds the request for actionType, serializes it as UTF-8 and queues it with AsyncSend;
		/// dirs and files must be set first by Process.
		/// </summary>
		private void Send()
		{	
 

			XmlDocument requestDoc = new XmlDocument();
			XmlElement filesRequest =null;
			if(this.actionType == ActionType.SendFiles)
			{ 
				filesRequest = requestDoc.CreateElement("SendFilesRequest");
			}
			else if(this.actionType == ActionType.DeleteFiles)
			{ 
				filesRequest = requestDoc.CreateElement("DeleteFilesRequest");
			}
			else if(this.actionType == ActionType.GetFiles)
			{ 
				filesRequest = requestDoc.CreateElement("GetFilesRequest");
			}
			else if(this.actionType == ActionType.AttachFolder)
			{ 
				filesRequest = requestDoc.CreateElement("AttachFolderRequest");
			}
			// If actionType matched none of the four branches, filesRequest would still be null
			// here.
			filesRequest.SetAttribute("MessageLayoutVersion", "0.1.0");
			 
			// connect server 
			XmlElement eleServer = requestDoc.CreateElement("ServerName");
			
			eleServer.InnerText = this.XingServer;
			filesRequest.AppendChild(eleServer);
			// login account
			XmlElement eleUser = requestDoc.CreateElement("AccountName");
			eleUser.InnerText = this.XingUserID; 
			filesRequest.AppendChild(eleUser);

			XmlElement elePwd = requestDoc.CreateElement("AccountPwd");
			elePwd.InnerText = this.XingPasswd; 
			filesRequest.AppendChild(elePwd);

			// An AttachFolder request carries only the first entry of dirs; other actions carry
			// XingFolder plus every folder and file.
			if(this.actionType == ActionType.AttachFolder)
			{
				XmlElement folders = requestDoc.CreateElement("FolderNames");
					XmlElement folder = requestDoc.CreateElement("FolderName");
					folder.InnerText = (string)(dirs[0]);
					folders.AppendChild(folder); 
				filesRequest.AppendChild(folders);
			}
			else
			{ 
				XmlElement beginFolder = requestDoc.CreateElement("XingFolder");
				
				beginFolder.InnerText = XingFolder;
				filesRequest.AppendChild(beginFolder);

				XmlElement folders = requestDoc.CreateElement("FolderNames");
				for(int i=0;i<dirs.Count;i++)
				{
				XmlElement folder = requestDoc.CreateElement("FolderName");
				folder.InnerText = (string)(dirs[i]);
				folders.AppendChild(folder); 
				}
				filesRequest.AppendChild(folders);
			 
				XmlElement eleFiles = requestDoc.CreateElement("FileNames");
				for(int i=0;i<files.Count;i++)
				{
				XmlElement eleFile = requestDoc.CreateElement("FileName");
				eleFile.InnerText = (string)(files[i]);
				eleFiles.AppendChild(eleFile); 
				}
				filesRequest.AppendChild(eleFiles);
			} 
			requestDoc.AppendChild(filesRequest);
			// InnerXml has no XML declaration, e.g. <GetFilesRequest
			// MessageLayoutVersion="0.1.0"><ServerName>...</ServerName>...</GetFilesRequest>.
			byte[] bytes= System.Text.Encoding.UTF8.GetBytes(requestDoc.InnerXml);
			m_conn.AsyncSend(bytes, bytes.Length, null);
		}


		/// <summary>
		/// Handles the reply; after one read it quits the loop and closes the connection, so each
		/// instance serves a single request and response.
		/// </summary>
		private void Receive(object sender_, IxraVoReadEventArgs args_)
		{ 
			// Writes the thread hash code when the thread name equals the empty string, otherwise
			// the user ID, to the console.
			if(Thread.CurrentThread.Name == "")
				Console.WriteLine("XingDataRequestHandler Thread code: " + Thread.CurrentThread.GetHashCode());
			else
				Console.WriteLine("Thread name: " + XingUserID);
		
			byte[] data;
			int start, length;
			((PrireFen.IxraVo.IxraVoByteMessage)(args_.Message)).GetBytes(out data, out start, out length);

			// The ASCII text is used only for the log entry; the XML below is parsed from the raw
			// bytes.
			string dataChunk = Encoding.ASCII.GetString(data, start, length);

			LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", 
				"XingDataRequestHandler.Receive",  "dataChunk=("+ 
				XingUserID+":"+dataChunk+")", "" ));
			LogFileHelper.FlushAll();

			// Wraps only the valid slice from start for length bytes of the message buffer.
			MemoryStream responseStream = new MemoryStream( data, start, length);
			XPathDocument responseDoc = new XPathDocument(responseStream);
			XPathNavigator responseNavigator = responseDoc.CreateNavigator();

			XPathNodeIterator responseNodes =
				responseNavigator.Select("//SendFilesResponse");

			XPathNavigator responseNode = responseNodes.Current;

			string strResult = responseNode.Value;

			m_loop.Quit(); 
			m_conn.Close();
		}

		/// <summary>
		/// Adds an entry only if the folder path is not already listed, then rewrites the whole
		/// list to storage, including when nothing was added.
		/// </summary>
		public void AddXingDrive( string XingFolder, string XingServer,
			string XingUserID, string XingPasswd, string status  )
		{
			if(Folders!=null)
			{

				IsolatedStorageFile isoStore = null;
				try
				{ 

					if(!Folders.FolderFullNames.Contains(XingFolder))
					{
					Folders.FolderFullNames.Add(XingFolder);
					Folders.ServerNames.Add(XingServer);
					Folders.UserNames.Add(XingUserID);
					// The password is stored in protected form; ReadIsoStore reverses it with
					// UnprotectPassword.
					Folders.Passwords.Add(GMFolders.ProtectPassword(XingPasswd)); 
					Folders.Status.Add(status);
					}

					// create a Iso storage stream for writing 
					isoStore = 
						IsolatedStorageFile.GetUserStoreForAssembly();
 
					// FileMode.Open needs the file to exist already, which ReadIsoStore ensures on
					// its empty and not-found paths.
					System.IO.Stream stmWrFolders=
						new IsolatedStorageFileStream("stmXingFolders.xml",FileMode.Open,FileAccess.Write,isoStore);
					IFormatter formatter = new BinaryFormatter();
					 

					formatter.Serialize(stmWrFolders, Folders);
					stmWrFolders.Close(); 

				}
				catch(Exception ex)
				{ 
					// Any failure, including a missing file, is only shown to the user, and the
					// in-memory list keeps the added entry.
					System.Windows.Forms.MessageBox.Show("Error: "+ex.Message); 
				}
				finally
				{
					if(isoStore!=null)
						isoStore.Close();
				}
			}
		}

		public void OnCreated(object source, FileSystemEventArgs e)
		{
			System.Windows.Forms.MessageBox.Show(
				e.FullPath   + " OnCreated  "
				+ e.ChangeType.ToString("G") );
			// Replaces the first folder, which is the one Send uses for AttachFolder; dirs must
			// already hold at least one entry from Process.
			dirs[0]=e.FullPath;
		}

		/// <summary>
		/// The checks allow calling this whether or not Receive has already closed the connection
		/// and stopped the loop.
		/// </summary>
		public void Cleanup()
		{
			if ( m_conn.IsConnected )
			{
				// Reading is turned off before closing so that no further reads reach Receive.
				m_conn.DisableReading();
				m_conn.Close();
			}

			if ( m_loop.IsRunning )
			{
				m_loop.Quit();
			}
		}
		 
		public void OnDeleted(object source, FileSystemEventArgs e)
		{
			System.Windows.Forms.MessageBox.Show(
				e.FullPath   + "  OnDeleted " + 
				e.ChangeType.ToString("G") );
		}

		// Define the event handlers.
		public void OnChanged(object source, FileSystemEventArgs e)
		{
			System.Windows.Forms.MessageBox.Show(
				e.FullPath   + "  OnChanged " + 
				e.ChangeType.ToString("G") );
		}

		public void OnRenamed(object source, RenamedEventArgs e)
		{
			// Specify what is done when a file is renamed.
			System.Windows.Forms.MessageBox.Show(
				e.OldFullPath  + " OnRenamed  " + e.FullPath  );

		}
		#region beta version file operations functions
		/// <summary>
		/// Stores the argument lists by reference and sends at once; errors from building or
		/// queuing the request are shown in a message box and not rethrown.
		/// </summary>
		public void Process(ArrayList files_, ArrayList dirs_)
		{
			dirs=dirs_;
			files=files_;
			actionType=action;
			try
			{
				Send();
			}
			catch(Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("Error: "
				 +ex.Message +"\n"+ex.StackTrace);
			}
		}

		#endregion

	} // class
 
	/// <summary>
	/// A delegate type for methods that take no arguments and return nothing.
	/// </summary>
	public delegate void SimpleFunction(); 
} // namespace
