using System;
using System.IO;
using System.Text;

namespace VelriVel
{
	/// <summary>
	/// Gives a folder its own icon and tip the way Windows does: a hidden system desktop.ini in the
	/// folder names them, and the folder is marked as a system folder so that the shell reads it.
	/// </summary>
	public class FolderIcon
	{
		private string m_folder;

		public FolderIcon(string folder_)
		{
			m_folder = folder_;
		}

		public void CreateFolderIcon(string iconPath_, string infoTip_)
		{
			DirectoryInfo folder = new DirectoryInfo(m_folder);
			if (!folder.Exists)
			{
				folder.Create();
			}
			string iniPath = Path.Combine(folder.FullName, "desktop.ini");
			// A hidden system file can not be overwritten on Windows; its attributes are cleared first.
			if (File.Exists(iniPath))
			{
				File.SetAttributes(iniPath, FileAttributes.Normal);
			}
			StringBuilder ini = new StringBuilder();
			ini.Append("[.ShellClassInfo]\r\n");
			ini.Append("IconFile=" + iconPath_ + "\r\n");
			ini.Append("IconIndex=0\r\n");
			ini.Append("InfoTip=" + infoTip_ + "\r\n");
			File.WriteAllText(iniPath, ini.ToString(), Encoding.Unicode);
			File.SetAttributes(iniPath, FileAttributes.Hidden | FileAttributes.System);
			folder.Attributes = folder.Attributes | FileAttributes.System;
		}
	}
}
