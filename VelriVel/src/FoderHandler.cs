using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.Globalization;

using System.IO;

using Microsoft.Win32;
using System.Security.Permissions;
using System.Security;

using System.Threading;
using System.Diagnostics;


using PrireFen.DynamicInvoker;
using PrireFen.Tools;
using Log = PrireFen.Tools.Log;

namespace VelriVel
{
    /// <summary>
    /// Entry class that picks the job from the first argument and then walks, checks and transfers
    /// the named paths.
    /// </summary>
    public class FoderHandler
    {
        public static void OpenLogOverwrite(string FileName, string Description){
            // The description gets the current date in "dd MMM yyyy" form and is written as an
            // ASCII entry under the "__SYSTEMLOG__" tag.
            string desLogContent = string.Format("{0} - System log {1}", Description, DateTime.Now.ToString("dd MMM yyyy"));
            Log.LogFileHelper.OpenOverwrite(
                Log.LogFileHelper.LogFileType.StandardLogFile,
                FileName,
                "__SYSTEMLOG__",
                desLogContent,
                Encoding.ASCII, false, false);
        }

        [STAThread]
        static void Main(string[] args)
        {
            DynamicInvoker.Run(args);
        }

        [Run]
        public static void Run(string[] args)
        {
            // An empty culture name gives the invariant culture, so the time stamp does not depend
            // on the machine's regional settings.
            IFormatProvider culture = new CultureInfo(string.Empty, false);
            string timeStamp = DateTime.Now.ToString("yyyy-MM-dd.HH.mm.ss", culture);
            string systemRoot = Environment.GetEnvironmentVariable("SystemRoot");

            /*sub modeless*/
            if (args[0] == "-r")
            {
                OpenLogOverwrite(systemRoot + "\\ros.log", "FoderHandler -a Log Begin");
                Log.LogFileHelper.FlushAll();
                NewXingDrive form = new NewXingDrive(args[1]);
                // Refresh mode has no visible window. Application.Run() with no form keeps the
                // message loop alive after the form is hidden.
                form.Visible = false;
                form.RefreshXingFolder();
                form.Hide();
                Application.Run();
            }
            /*add file, arg count = 2*/
            else if (args[0] == "-a")
            {
                OpenLogOverwrite(systemRoot + "\\ros.log", "FoderHandler -a Log Begin");
                Log.LogFileHelper.FlushAll();
                NewXingDrive form = new NewXingDrive(args[1]);
                Application.Run(form);
            }
            /*send files and folders, args.length > 1*/
            else if (args[0] == "-s")
            {
                OpenLogOverwrite(systemRoot + "\\ros.log", "FoderHandler -s Log Begin");
                Log.LogFileHelper.FlushAll();
                ArrayList arrayFiles = new ArrayList();
                ArrayList arrayDirs = new ArrayList();
                for (int i = 1; i < args.Length; i++)
                {
                    FileInfo file = new FileInfo(args[i]);
                    if (file.Exists)
                    {
                        int headindex = 0;
                        // ".IxraVowork" is 11 characters long. An index equal to Length - 11
                        // means the path ends with it, for example "a.IxraVowork" gives 12 - 11 =
                        // 1.
                        headindex = args[i].LastIndexOf(".IxraVowork");
                        Log.LogEntryManager.Add(new Log.InfoLogEntry("__SYSTEMLOG__", "FoderHandler.cs:Run",
                            "args[i] length = " + args[i].Length + ".IxraVowork index=" + headindex + " -1 means not sending .IxraVowork files", ""));
                        Log.LogFileHelper.FlushAll();
                        if (headindex > 0 && headindex == (args[i].Length - 11)){
                            // The file is left out and the rest goes on to the window. No message
                            // loop runs yet, so Application.Exit here ended nothing on Windows, but
                            // under Mono it ended the window's Application.Run at once and left
                            // the connection thread waiting for good.
                            MessageBox.Show("Error: *.IxraVowork file can not be sent!", "Error!");
                        }
                        else{
                            arrayFiles.Add(args[i]);
                        }
                    }
                    else
                    {                     
                        // Any argument that is not an existing file is treated as a directory and
                        // expanded into its files and subfolders.
                        WalkDirectory(args[i], arrayFiles, arrayDirs);
                    }
                }
                XingDataRequestHandler xd = new XingDataRequestHandler(XingDataRequestHandler.ActionType.SendFiles);
                Log.LogEntryManager.Add(new Log.InfoLogEntry("__SYSTEMLOG__", "FoderHandler.cs:Run",
                            "finished called  new XingDataRequestHandler", ""));               
                Log.LogFileHelper.FlushAll();
                QuerySizeTransferred qt = new QuerySizeTransferred(arrayFiles, arrayDirs, xd);
                Log.LogEntryManager.Add(new Log.InfoLogEntry("__SYSTEMLOG__", "FoderHandler.cs:Run",
                            "finished called  new QuerySizeTransferred",""));
                Log.LogFileHelper.FlushAll();
                // The connection thread starts before the progress window's message loop, so the
                // connection is set up while the window is shown.
                Thread socketThread = new Thread(new ThreadStart(xd.InitSocket));
                socketThread.Start();
                Log.LogEntryManager.Add(new Log.InfoLogEntry("__SYSTEMLOG__", "FoderHandler.cs:Run",
                            "finished xd.InitSocket loop , Application.Run next", ""));
                Log.LogFileHelper.FlushAll();
                Application.Run(qt);
            }
            /*get files and folders, args.length > 1*/
            else if (args[0] == "-g")
            {
                OpenLogOverwrite(systemRoot + "\\ros.log", "FoderHandler -g Log Begin");
                Log.LogFileHelper.FlushAll();
                ArrayList arrayFiles = new ArrayList();
                ArrayList arrayDirs = new ArrayList();

                for (int i = 1; i < args.Length; i++)
                {
                    FileInfo file = new FileInfo(args[i]);
                    if (file.Exists)
                    {
                        arrayFiles.Add(args[i]);
                    }
                    else
                    {
                        WalkDirectory(args[i], arrayFiles, arrayDirs);
                    }
                }

                bool bArrayErr = false;
                for (int i = 0; i < arrayFiles.Count; i++)
                {
                    FileInfo xingFile = new FileInfo((string)arrayFiles[i]);
                    // Every collected file, including those found by walking folders, must have
                    // "@IxraVowork" in its full path. The first one that does not stops the
                    // check, and nothing is fetched.
                    if (xingFile.FullName.IndexOf("@IxraVowork") < 0)
                    {
                        ZensafenMessageBox.ShowMessage(null, "Error: " + "You have to select the files and directories under XingFolder!", "Error", false);
                        bArrayErr = true;
                        break;
                    }
                }
                if (!bArrayErr)
                {
                    XingDataRequestHandler xdGet = new XingDataRequestHandler(XingDataRequestHandler.ActionType.GetFiles);
                    QuerySizeTransferred qtGet = new QuerySizeTransferred(arrayFiles, arrayDirs, xdGet);
                    Thread getSocketThread = new Thread(new ThreadStart(xdGet.InitSocket));
                    getSocketThread.Start();
                    Application.Run(qtGet);
                }
            }
            /*delete file*/
            else
            {
                OpenLogOverwrite(systemRoot + "\\ros.log", "FoderHandler -d Log Begin");
                Log.LogFileHelper.FlushAll();
                XingDataRequestHandler xdDelete = new XingDataRequestHandler(XingDataRequestHandler.ActionType.DeleteFiles);
                // The connection thread starts before the selection is walked, so it can connect
                // while the paths are collected.
                Thread deleteSocketThread = new Thread(new ThreadStart(xdDelete.InitSocket));
                deleteSocketThread.Start();
                ArrayList arrayFiles = new ArrayList();
                ArrayList arrayDirs = new ArrayList();

                for (int i = 1; i < args.Length; i++)
                {
                    FileInfo file = new FileInfo(args[i]);
                    if (file.Exists)
                    {
                        arrayFiles.Add(args[i]);
                    }
                    else
                    {
                        WalkDirectory(args[i], arrayFiles, arrayDirs);
                    }
                }
                xdDelete.Process(arrayFiles, arrayDirs);
                // The wait is 300000 ms, which is five minutes. The thread is then aborted whether
                // or not it finished.
                deleteSocketThread.Join(300000);
                deleteSocketThread.Abort();
                Application.Exit();
            }
        }

        /// <summary>
        /// Appends every file under the directory to files and every folder, the root included, to
        /// dirs. Folders are listed parent before child.
        /// </summary>
        public static void WalkDirectory( string directory, ArrayList files, ArrayList dirs)
        { 
            WalkDirectory( new DirectoryInfo(directory), files, dirs);
        }
        private static void WalkDirectory(DirectoryInfo directory, ArrayList files, ArrayList dirs)
        {
			try{
				foreach (FileInfo file in directory.GetFiles())
					{
						files.Add( file.FullName );
					}
			
				DirectoryInfo[] dirInfo = directory.GetDirectories();
				// The root is added only if it is not already listed, so passing the same folder
				// twice does not duplicate it.
				if( !dirs.Contains( directory.FullName ) )				
					dirs.Add( directory.FullName );		
				foreach (DirectoryInfo subDir in dirInfo)
				{
					// Each subfolder is added before recursing into it, so a parent always comes
					// before its children in dirs.
					dirs.Add( subDir.FullName );		
					WalkDirectory(subDir, files, dirs);
				}
			}
			catch(Exception)
			{
				MessageBox.Show("Error: directory or file is not exist!");
			}
		}
		
    }
}
