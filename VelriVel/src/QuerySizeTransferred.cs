using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace VelriVel
{
	/// <summary>
	/// The -s / -g window: lists the files and their total size; Transfer hands the files and
	/// folders to the request handler, and closing the window cleans the handler up.
	/// </summary>
	public class QuerySizeTransferred : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelSize;
		private System.Windows.Forms.ListBox listFiles;
		private System.Windows.Forms.Button btnTransfer;
		private System.Windows.Forms.Button btnClose;

		private ArrayList m_files;
		private ArrayList m_dirs;
		private XingDataRequestHandler m_handler;

		public QuerySizeTransferred(ArrayList files_, ArrayList dirs_, XingDataRequestHandler handler_)
		{
			m_files = files_;
			m_dirs = dirs_;
			m_handler = handler_;
			InitializeComponent();

			long totalSize = 0;
			foreach (string file in m_files)
			{
				listFiles.Items.Add(file);
				totalSize += new FileInfo(file).Length;
			}
			labelSize.Text = m_files.Count + " file(s), " + totalSize + " bytes in all";
		}

		private void InitializeComponent()
		{
			this.labelSize = new System.Windows.Forms.Label();
			this.listFiles = new System.Windows.Forms.ListBox();
			this.btnTransfer = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelSize
			// 
			this.labelSize.Location = new System.Drawing.Point(16, 16);
			this.labelSize.Name = "labelSize";
			this.labelSize.Size = new System.Drawing.Size(464, 16);
			this.labelSize.TabIndex = 0;
			// 
			// listFiles
			// 
			this.listFiles.HorizontalScrollbar = true;
			this.listFiles.Location = new System.Drawing.Point(16, 40);
			this.listFiles.Name = "listFiles";
			this.listFiles.Size = new System.Drawing.Size(464, 134);
			this.listFiles.TabIndex = 1;
			// 
			// btnTransfer
			// 
			this.btnTransfer.Location = new System.Drawing.Point(120, 184);
			this.btnTransfer.Name = "btnTransfer";
			this.btnTransfer.Size = new System.Drawing.Size(80, 23);
			this.btnTransfer.TabIndex = 2;
			this.btnTransfer.Text = "Transfer";
			this.btnTransfer.Click += new System.EventHandler(this.btnTransfer_Click);
			// 
			// btnClose
			// 
			this.btnClose.Location = new System.Drawing.Point(296, 184);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(80, 23);
			this.btnClose.TabIndex = 3;
			this.btnClose.Text = "Cancel";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// QuerySizeTransferred
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(496, 222);
			this.Controls.Add(this.labelSize);
			this.Controls.Add(this.listFiles);
			this.Controls.Add(this.btnTransfer);
			this.Controls.Add(this.btnClose);
			this.Name = "QuerySizeTransferred";
			this.Text = "Files to transfer with IxraVowork";
			this.Closed += new System.EventHandler(this.QuerySizeTransferred_Closed);
			this.ResumeLayout(false);
		}

		private void btnTransfer_Click(object sender, System.EventArgs e)
		{
			btnTransfer.Enabled = false;
			m_handler.Process(m_files, m_dirs);
			labelSize.Text = labelSize.Text + " handed to the drive service";
			btnClose.Text = "Close";
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void QuerySizeTransferred_Closed(object sender, System.EventArgs e)
		{
			m_handler.Cleanup();
		}
	}
}
