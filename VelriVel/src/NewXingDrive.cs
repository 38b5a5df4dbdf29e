using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Security.Principal;
using System.Threading;
using System.Xml;
using System.Xml.XPath;

using PrireFen.Tools.Helper;
using PrireFen.Tools.Log.Interfaces;
using PrireFen.Tools.Log;
using PrireFen.IxraVo;

namespace VelriVel
{
	/// <summary>
	/// Dialog form that also owns the network loop and connection; both are stopped in the Closing
	/// handler.
	/// </summary>
	public class NewXingDrive : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label labelUserName;
		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.TextBox txtboxPassword;
		private System.Windows.Forms.TextBox txtboxFolderName;
		private System.Windows.Forms.Label labelCreatedAt;
		private System.Windows.Forms.Button btnCreate;
		/// <summary>
		/// Path the dialog was opened for; a new folder is created as CurrentSelection plus a
		/// backslash plus the account name.
		/// </summary>
		public string CurrentSelection;
		private DirectoryInfo CurrentGMFolderParent;
		/// <summary>
		/// Folder the current or last request targets; Receive uses it after a successful reply, so
		/// SendAttachFolderRequest must set it first.
		/// </summary>
		private DirectoryInfo CurrentGMFolder;
		private System.Windows.Forms.Label labelFolderPath;
		private System.Windows.Forms.CheckBox checkBoxRemeber;
		private System.Windows.Forms.TextBox txtboxGMailID;
    /// <summary>
    /// Passed to FireAndForget by the constructor rather than called on the constructor's own path.
    /// </summary>
    private void Init()
    {
      LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", "VelriVel.Init", "m_loop, m_conn in fire and forget", ""));
      LogFileHelper.FlushAll();
      m_loop.Loop();
    }

    /// <summary>
    /// Copies every entry whose Status is Active into the fields, so if several are Active the last
    /// one wins. It needs ReadIsoStore to have set Folders and InitializeComponent to have created
    /// the controls.
    /// </summary>
    private void InitComboxGMailIDs()
    {
      if (Folders != null)
      {
        for (int i = 0; i < Folders.UserNames.Count; ++i)
        {
          if (string.Equals((String)Folders.Status[i], "Active"))
          {
            // Setting this text fires txtboxGMailID_TextChanged, which overwrites labelFolderPath,
            // so the stored path must be assigned after it.
            this.txtboxGMailID.Text = (String)Folders.UserNames[i];
            this.txtboxPassword.Text = GMFolders.UnprotectPassword((String)Folders.Passwords[i]);
            this.labelFolderPath.Text = (string)Folders.FolderFullNames[i];
          }
        }

      }
    }

    private System.ComponentModel.Container components = null;

		// IxraVowork Related Stuff
		private IIxraVoLoop          m_loop = null;
    private IxraVoTCPConnection  m_conn = null;
    public string                 XingUserID = "";
    public string                 XingPasswd = "";
    public string                 XingServer = "";
    /// <summary>
    /// Set by btnCreate_Click before a request goes out and cleared only when that send throws; the
    /// Cancel and Create handlers ask before interrupting while it is set.
    /// </summary>
    private bool                  Connecting = false;
    private GMFolders             Folders = null;
    /// <summary>
    /// When true, the request reuses CurrentGMFolder's name and path instead of the typed account
    /// name; editing the account name sets it back to false.
    /// </summary>
    private bool                  UseExistAccount = false;

		public NewXingDrive(string  selection)
		{
			LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", "VelriVel.NewXingDrive", "constructor, events", ""));
			LogFileHelper.FlushAll();

			// Runs before the controls exist because it only sets fields and may show a message
			// box.
			initCurrentGMFolderParent(selection);
			InitializeComponent();
			
      // Folders must be loaded before InitComboxGMailIDs reads it.
      ReadIsoStore();
      InitComboxGMailIDs();

      m_loop = IxraVoLoopPoolImpl.Instance();

      m_conn = new IxraVoTCPConnection(m_loop, new IxraVoInetAddress("127.0.0.1:3247"), new IxraVoID("NewXingDrive"), true);

      // Handlers are attached before SyncConnect so the connect event is not missed.
      m_conn.OnConnect        += new IxraVoConnectDelegate(this.Connect);
      m_conn.OnDisconnect     += new IxraVoDisconnectDelegate(this.Disconnect);
      m_conn.OnRead           += new IxraVoReadDelegate(this.Receive);

      m_conn.SyncConnect();

      AsyncDelegateHelper.FireAndForget(new SimpleFunction(Init));
		}

		/// <summary>
		/// An existing file gives its containing directory, e.g. an existing C:\x\a.txt gives C:\x;
		/// anything else is taken as a directory path as given.
		/// </summary>
		public void	initCurrentGMFolderParent(string selection)
		{
			CurrentSelection	= selection;

			try
			{
				LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", "VelriVel.initSelectedDir", "(args," + selection + ")", ""));
				LogFileHelper.FlushAll();
				FileInfo	fi	= new FileInfo(CurrentSelection);
				if (fi.Exists)
				{
					CurrentGMFolderParent	= fi.Directory;
				}
				else
				{
					CurrentGMFolderParent	= new DirectoryInfo(CurrentSelection);
				}
			}
			catch (Exception)
			{
				MessageBox.Show("Error: CurrentSelection has to be a file or dir: " + CurrentSelection);
			}
		}

		private void Connect(Object sender_, IxraVoConnectEventArgs args_)
		{
			LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", "NewXingDrive.Connect", "server Connected", ""));
			LogFileHelper.FlushAll();

		}

		private void Disconnect(Object sender_, IxraVoDisconnectEventArgs args_)
		{
			LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", "NewXingDrive.Disconnect", "server disconnected", ""));
			LogFileHelper.FlushAll();
		}

		private	void SendAttachFolderRequest()
		{
			try
			{
				LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", "VelriVel.SendAttachFolderRequest", "", ""));
				LogFileHelper.FlushAll();
				XmlDocument doc 						= new XmlDocument();
				XmlElement root	= doc.CreateElement("AttachFolderRequest");
				root.SetAttribute("MessageLayoutVersion", "0.1.0");
				XmlElement	el_ServerName 	= doc.CreateElement("ServerName");
				el_ServerName.InnerText 				= this.XingServer;
				root.AppendChild(el_ServerName);
				XmlElement	el_AccountName 	= doc.CreateElement("AccountName");
				if (UseExistAccount)
				{
					// In refresh mode the account name is the stored folder's own name, not the
					// text box.
					XingUserID = CurrentGMFolder.Name;
				}
				else
				{
					XingUserID = this.txtboxGMailID.Text;
				}
				String		str_AccountName 	= this.XingUserID;
				el_AccountName.InnerText 				= str_AccountName;
				root.AppendChild(el_AccountName);
				// Only asterisks are logged; the password itself never reaches the log.
				LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", "VelriVel.SendAttachFolderRequest.txtboxPassword", "********", ""));
				LogFileHelper.FlushAll();
				XmlElement	el_AccountPwd 	= doc.CreateElement("AccountPwd");
				this.XingPasswd =	txtboxPassword.Text;
				el_AccountPwd.InnerText 				= this.XingPasswd;
				root.AppendChild(el_AccountPwd);
				LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", "VelriVel.SendAttachFolderRequest.txtboxPassword", "********", ""));
				LogFileHelper.FlushAll();
				XmlElement	el_FolderName 	= doc.CreateElement("FolderName");
				String		str_FolderName 	= "";
				if (UseExistAccount)
				{
					str_FolderName	= CurrentGMFolder.FullName;
				}
				else
				{
					str_FolderName 	= CurrentSelection + "\\" + str_AccountName;
				}
				el_FolderName.InnerText 			= str_FolderName;
				// Stored so that Receive acts on the same folder this request named.
				CurrentGMFolder	= new DirectoryInfo(str_FolderName);
				root.AppendChild(el_FolderName);
				doc.AppendChild(root);
				byte[]		bytesSend		= System.Text.Encoding.UTF8.GetBytes(doc.InnerXml);
				m_conn.AsyncSend(bytesSend, bytesSend.Length);
			}
			catch (Exception ex)
			{
				// Exceptions are handled here, so callers' own catch blocks do not see failures
				// from building or sending.
				MessageBox.Show("Error: " + ex.Message + ex.StackTrace.ToString());
				// A refresh (-r) has no window that the user could close to end the run.
				if (!Visible)
					Application.Exit();
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Designer-generated layout; it also wires the Click, TextChanged, CheckedChanged, Closing
		/// and Closed handlers the rest of the form depends on.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(NewXingDrive));
			this.btnCancel = new System.Windows.Forms.Button();
			this.labelUserName = new System.Windows.Forms.Label();
			this.labelPassword = new System.Windows.Forms.Label();
			this.txtboxPassword = new System.Windows.Forms.TextBox();
			this.txtboxFolderName = new System.Windows.Forms.TextBox();
			this.labelCreatedAt = new System.Windows.Forms.Label();
			this.btnCreate = new System.Windows.Forms.Button();
			this.labelFolderPath = new System.Windows.Forms.Label();
			this.checkBoxRemeber = new System.Windows.Forms.CheckBox();
			this.txtboxGMailID = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(296, 176);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "Canel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// labelUserName
			// 
			this.labelUserName.Location = new System.Drawing.Point(16, 32);
			this.labelUserName.Name = "labelUserName";
			this.labelUserName.Size = new System.Drawing.Size(168, 16);
			this.labelUserName.TabIndex = 2;
			this.labelUserName.Text = "Your IxraVowork User Name :";
			this.labelUserName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// labelPassword
			// 
			this.labelPassword.Location = new System.Drawing.Point(16, 72);
			this.labelPassword.Name = "labelPassword";
			this.labelPassword.Size = new System.Drawing.Size(160, 16);
			this.labelPassword.TabIndex = 4;
			this.labelPassword.Text = "Your IxraVowork Password :";
			this.labelPassword.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtboxPassword
			// 
			this.txtboxPassword.Location = new System.Drawing.Point(184, 72);
			this.txtboxPassword.Name = "txtboxPassword";
			this.txtboxPassword.PasswordChar = '*';
			this.txtboxPassword.Size = new System.Drawing.Size(224, 20);
			this.txtboxPassword.TabIndex = 5;
			this.txtboxPassword.Text = "";
			// 
			// txtboxFolderName
			// 
			this.txtboxFolderName.Location = new System.Drawing.Point(280, 240);
			this.txtboxFolderName.Name = "txtboxFolderName";
			this.txtboxFolderName.Size = new System.Drawing.Size(120, 20);
			this.txtboxFolderName.TabIndex = 7;
			this.txtboxFolderName.Text = "";
			this.txtboxFolderName.Visible = false;
			// 
			// labelCreatedAt
			// 
			this.labelCreatedAt.Location = new System.Drawing.Point(16, 120);
			this.labelCreatedAt.Name = "labelCreatedAt";
			this.labelCreatedAt.Size = new System.Drawing.Size(168, 23);
			this.labelCreatedAt.TabIndex = 8;
			this.labelCreatedAt.Text = "Xing Folder will be created at : ";
			// 
			// btnCreate
			// 
			this.btnCreate.Location = new System.Drawing.Point(120, 176);
			this.btnCreate.Name = "btnCreate";
			this.btnCreate.Size = new System.Drawing.Size(80, 23);
			this.btnCreate.TabIndex = 9;
			this.btnCreate.Text = "Create Now";
			this.btnCreate.Click += new System.EventHandler(this.btnCreate_Click);
			// 
			// labelFolderPath
			// 
			this.labelFolderPath.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelFolderPath.Location = new System.Drawing.Point(184, 112);
			this.labelFolderPath.Name = "labelFolderPath";
			this.labelFolderPath.Size = new System.Drawing.Size(280, 24);
			this.labelFolderPath.TabIndex = 10;
			// 
			// checkBoxRemeber
			// 
			this.checkBoxRemeber.Location = new System.Drawing.Point(184, 144);
			this.checkBoxRemeber.Name = "checkBoxRemeber";
			this.checkBoxRemeber.Size = new System.Drawing.Size(160, 24);
			this.checkBoxRemeber.TabIndex = 12;
			this.checkBoxRemeber.Text = "Remember this folder";
			this.checkBoxRemeber.CheckedChanged += new System.EventHandler(this.checkBoxRemeber_CheckedChanged);
			// 
			// txtboxGMailID
			// 
			this.txtboxGMailID.Location = new System.Drawing.Point(184, 32);
			this.txtboxGMailID.Name = "txtboxGMailID";
			this.txtboxGMailID.Size = new System.Drawing.Size(224, 20);
			this.txtboxGMailID.TabIndex = 15;
			this.txtboxGMailID.Text = "";
			this.txtboxGMailID.TextChanged += new System.EventHandler(this.txtboxGMailID_TextChanged);
			// 
			// NewXingDrive
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(496, 222);
			this.Controls.Add(this.txtboxGMailID);
			this.Controls.Add(this.txtboxFolderName);
			this.Controls.Add(this.txtboxPassword);
			this.Controls.Add(this.checkBoxRemeber);
			this.Controls.Add(this.labelFolderPath);
			this.Controls.Add(this.btnCreate);
			this.Controls.Add(this.labelCreatedAt);
			this.Controls.Add(this.labelPassword);
			this.Controls.Add(this.labelUserName);
			this.Controls.Add(this.btnCancel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "NewXingDrive";
			this.Text = "Create a Local XingFolder & Map to IxraVowork ";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.NewXingDrive_Closing);
			this.Closed += new System.EventHandler(this.NewXingDrive_Closed);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Read handler for the connection. It decodes the reply bytes and takes the value of the
		/// AttachNewGMailAccountResponse selection as the result text.
		/// </summary>
		private void Receive(Object sender_, IxraVoReadEventArgs args_)
		{
			if ("" == Thread.CurrentThread.Name)
			{
				Console.WriteLine("Thread code: " + Thread.CurrentThread.GetHashCode());
			}
			else
			{
				Console.WriteLine("Thread name: " + XingUserID);
			}

			byte[]	buf;
			int			start;
			int			len;
			((IxraVoByteMessage)args_.Message).GetBytes(out buf, out start, out len);
			string	strToParse	= System.Text.Encoding.ASCII.GetString(buf, start, len);

			// The XML is parsed straight from the received slice of the buffer, using start and
			// len.
			MemoryStream	msXmlResponse 	= new MemoryStream(buf, start, len);
			XPathDocument	docXmlResponse 	= new XPathDocument(msXmlResponse);
			XPathNavigator	nav 						= docXmlResponse.CreateNavigator();
			XPathNodeIterator	nodes 			= nav.Select("//AttachNewGMailAccountResponse");
			XPathNavigator	nav_Value			= nodes.Current;
			string	attachResult					= nav_Value.Value;
      LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", "VelriVel.Receive", this.XingUserID + ":" + attachResult, ""));
			LogFileHelper.FlushAll();
			// Only the exact text Successful counts as success; anything else is shown to the user
			// as the result.
			if (attachResult.Equals("Successful"))
			{
				if (checkBoxRemeber.Checked)
				{
					// Add this Folder path to the FileStore
					AddXingDrive(this.CurrentGMFolder.FullName, XingServer, XingUserID, XingPasswd, "Active");
				}
				FolderIcon	folderIcon	= new FolderIcon(this.CurrentGMFolder.FullName);
				// The icon file is looked up in the directory named by the windir environment
				// variable.
				string	iconpath	= System.Environment.GetEnvironmentVariable("windir") + "\\folder.ico";
				folderIcon.CreateFolderIcon(iconpath, "IxraVowork");

				MessageBox.Show("Attach Result: " + attachResult);
				Application.Exit();
			}
			else
			{
				MessageBox.Show("Attach Result: " + attachResult);
				// A refresh (-r) has no window that the user could close to end the run.
				if (!Visible)
					Application.Exit();
			}
		}

		/// <summary>
		/// Same reset as txtboxGMailID_TextChanged, but it also clears the password.
		/// </summary>
		private void comboBoxGMailID_TextChanged(object sender, System.EventArgs e)
		{
			checkBoxRemeber.Checked	= false;
			labelCreatedAt.Text					= "Xing Folder will be created at : ";
			this.labelFolderPath.Text			= CurrentSelection + "\\" + txtboxGMailID.Text;
			this.txtboxPassword.Text	= "";
			this.UseExistAccount	= false;
		}

    private void btnCancel_Click(object sender, System.EventArgs e)
    {
      // Closing while a request is outstanding needs confirmation; answering no keeps the dialog
      // open.
      if (Connecting)
      {
        if (!ZensafenMessageBox.ShowQuestion(this, "IxraVowork is connecting to GMail, are you sure to exit?", "Interrupt Operation and Exit"))
        {
          return;
        }
      }
      Close();
    }

		private void btnCreate_Click(object sender, System.EventArgs e)
		{
                  // If a request is already outstanding, Yes exits the whole application and No
                  // sends another request.
                  if (Connecting)
                  {
                    if (ZensafenMessageBox.ShowQuestion(this, "IxraVowork might be still working, are you sure to exit?, click \"No\" to continue.", "Interrupt Operation and exit"))
                    {
                      System.Windows.Forms.Application.Exit();
                    }
                  }
                  
                  Connecting = true;
        
			LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", "VelriVel.btnCreate_Click", "", ""));
			LogFileHelper.FlushAll();

					try
					{
						// Send the GMail ID and Password to the Service
						LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", "VelriVel.btnCreate_Click", this.XingServer, ""));
						LogFileHelper.FlushAll();
						SendAttachFolderRequest();

					}
					catch (Exception ex)
					{
						MessageBox.Show("Error: " + ex.Message + "\n" + ex.StackTrace);
                                                Connecting = false;
					}
		}
		private void NewXingDrive_Closed(object sender, System.EventArgs e)
		{
		}

		private void checkBoxRemeber_CheckedChanged(object sender, System.EventArgs e)
		{
			if (checkBoxRemeber.Checked)
			{
			}
		}

		/// <summary>
		/// Shuts the connection first and then the loop, each only if it is still active.
		/// </summary>
		private void NewXingDrive_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (m_conn.IsConnected)
			{
				m_conn.Close();
			}
			if (m_loop.IsRunning)
			{
				m_loop.Quit();
			}
		}

    /// <summary>
    /// Loads the serialized GMFolders from isolated storage scoped to the user and assembly. An
    /// empty or missing file is replaced by an empty list written back to storage. Any other
    /// failure leaves an empty list in memory and writes nothing.
    /// </summary>
    public void ReadIsoStore()
    {
      IsolatedStorageFile isoStore = null;
      Stream stm = null;
      try
      {
        LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", "XingDataRequestHandler.Init", "", ""));
        LogFileHelper.FlushAll();
        isoStore = IsolatedStorageFile.GetStore(IsolatedStorageScope.User |
          IsolatedStorageScope.Assembly,
          null, null);
        stm = new IsolatedStorageFileStream("stmXingFolders.xml",
            FileMode.Open,
            FileAccess.Read,
            isoStore);
        BinaryFormatter formatter = new BinaryFormatter();
        LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", "XingDataRequestHandler.Init", "IsolatedStorageFileStream Length=" + stm.Length, ""));
        LogFileHelper.FlushAll();
        if (stm.Length == 0)
        {
          stm.Close();
          Stream oStreamWrite = new IsolatedStorageFileStream("stmXingFolders.xml",
              FileMode.Create,
              FileAccess.Write,
              isoStore);
          Folders = new GMFolders();
          formatter.Serialize(oStreamWrite, Folders);
          oStreamWrite.Close();
        }
        else
        {
          this.Folders = (GMFolders)formatter.Deserialize(stm);
          LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", "XingDataRequestHandler.Init", "Folders' Count=" + Folders.FolderFullNames.Count, ""));
          LogFileHelper.FlushAll();
          // Names are copied first so that removing entries inside the loop does not shift the
          // indices being walked.
          ArrayList folderNames = new ArrayList();
          for (int i = 0; i < Folders.FolderFullNames.Count; ++i)
          {
            folderNames.Add(Folders.FolderFullNames[i]);
          }
          for (int i = 0; i < folderNames.Count; ++i)
          {
            DirectoryInfo di = new DirectoryInfo((string)folderNames[i]);
            if (!di.Exists)
            {
              if (Folders.FolderFullNames.Contains(di.FullName))
              {
                LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", "XingDataRequestHandler.Init", "Remove GMFolder :(" + di.FullName + ")", ""));
                LogFileHelper.FlushAll();
                // The same index is removed from all five lists so they stay aligned.
                int k = Folders.FolderFullNames.IndexOf(di.FullName);
                Folders.FolderFullNames.RemoveAt(k);
                Folders.UserNames.RemoveAt(k);
                Folders.Passwords.RemoveAt(k);
                Folders.ServerNames.RemoveAt(k);
                Folders.Status.RemoveAt(k);
              }
            }
            else
            {
				// Each folder that still exists overwrites this, so the last surviving entry
				// becomes the current folder.
				this.CurrentGMFolder = new DirectoryInfo((string)folderNames[i]);
            }
          }
        }
        if (stm != null)
        {
          stm.Close();
        }
      }
      catch (FileNotFoundException)
      {
        LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", "XingDataRequestHandler.Init", "FileNotFoundException", ""));
        if (stm != null)
        {
          stm.Close();
        }

        Stream oStreamWrite = new IsolatedStorageFileStream("stmXingFolders.xml",
            FileMode.Create,
            FileAccess.Write,
            isoStore);
        Folders = new GMFolders();
        BinaryFormatter formatter = new BinaryFormatter();
        formatter.Serialize(oStreamWrite, Folders);
        oStreamWrite.Close();
      }
      catch (Exception ex)
      {
        LogEntryManager.Add(new InfoLogEntry("__SYSTEMLOG__", "XingDataRequestHandler.Init", ex.Message, ""));
        if (stm != null)
        {
          stm.Close();
        }
        Folders = new GMFolders();
      }
      finally
      {
        if (isoStore != null)
        {
          isoStore.Close();
        }
      }
    }

		/// <summary>
		/// Marks the matching entry Active and all others Inactive, using a case-insensitive
		/// comparison. It appends a new Active entry when the exact path is absent, then serializes
		/// the whole list back to the store. It does nothing if Folders is null.
		/// </summary>
		public void AddXingDrive(string XingFolder, string XingServer, string XingUserID, string XingPasswd, string status)
		{
			if (this.Folders != null)
			{
				IsolatedStorageFile isoStore = null;
				try
				{
					int i;
					string	lstFilename;
					for (i = 0; i < this.Folders.FolderFullNames.Count; i ++)
					{
						lstFilename	= (string)this.Folders.FolderFullNames[i];
						if (string.Compare(lstFilename, XingFolder, true) == 0)
						{
							this.Folders.Status[i]	= "Active";
						}
						else
						{
							this.Folders.Status[i]	= "Inactive";
						}
					}
					// This check is case-sensitive, unlike the Status loop above, so a path that
					// differs only in case is appended as a second entry.
					if (!this.Folders.FolderFullNames.Contains(XingFolder))
					{
						this.Folders.FolderFullNames.Add(XingFolder);
						this.Folders.ServerNames.Add(XingServer);
						this.Folders.UserNames.Add(XingUserID);
						// Only the protected form of the password is kept in the list.
						this.Folders.Passwords.Add(GMFolders.ProtectPassword(XingPasswd));
						this.Folders.Status.Add("Active");
					}
					isoStore	= IsolatedStorageFile.GetStore(IsolatedStorageScope.User |
						IsolatedStorageScope.Assembly,
						null, null);
					Stream oStreamWrite = new IsolatedStorageFileStream("stmXingFolders.xml",
						FileMode.Open,
						FileAccess.Write,
						isoStore);
					BinaryFormatter formatter = new BinaryFormatter();
					formatter.Serialize(oStreamWrite, this.Folders);
					oStreamWrite.Close();
				}
				catch (Exception ex)
				{
					MessageBox.Show("Error: " + ex.Message);
				}
				finally
				{
					if (isoStore != null)
					{
						isoStore.Close();
					}
				}
			}
		}

		/// <summary>
		/// Any edit to the account name drops refresh mode, unticks Remember and previews the
		/// folder path that Create would use.
		/// </summary>
		private void txtboxGMailID_TextChanged(object sender, System.EventArgs e)
		{
			checkBoxRemeber.Checked	= false;
			labelCreatedAt.Text					= "Xing Folder will be created at : ";
			this.labelFolderPath.Text			= CurrentSelection + "\\" + txtboxGMailID.Text;
			this.UseExistAccount	= false;
		}

		// Refresh GMail Folder
		private void btnRefresh_Click(object sender, System.EventArgs e)
		{
			try
			{
				UseExistAccount	= true;
				SendAttachFolderRequest();
			}
			catch (Exception ex_re)
			{
				MessageBox.Show("Error: " + ex_re.Message + "\n" + ex_re.StackTrace);
                                Connecting = false;
			}
		}

		/// <summary>
		/// Same as btnRefresh_Click but callable from outside the form, including when it is not
		/// shown; SendAttachFolderRequest then exits the application on failure.
		/// </summary>
		public void	RefreshXingFolder()
		{
			try
			{
				UseExistAccount	= true;
				SendAttachFolderRequest();
			}
			catch (Exception ex_re)
			{
				MessageBox.Show("Error: " + ex_re.Message + "\n" + ex_re.StackTrace);
                                Connecting = false;
			}
		}
	}
}
