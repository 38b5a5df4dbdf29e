// Stand-in for the local drive service, another program that VelriVel.exe talks to and that can't
// be had. It listens on 127.0.0.1 (3247 for attach, refresh and delete; 3245 for send and get),
// reads one UTF-8 XML request per connection (no length prefix, possibly in several reads),
// does the work the root element names and answers once with one element whose text is
// "Successful" or what failed; then it waits for the client to close.
// Each account keeps its files in a store folder of its own: <store>/<account>; the folder an
// account is mapped to is kept in <store>/<account>.folder. An account's password is the one its
// first attach gave (kept while the stand-in runs); a later attach with another one is refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace DriveService
{
    public class DriveService
    {
        public static readonly string DefaultStore = Path.Combine(Path.GetTempPath(), "DriveServiceStore");

        private readonly string m_store;
        private readonly int[] m_ports;
        private readonly List<TcpListener> m_listeners = new List<TcpListener>();
        private readonly Dictionary<string, string> m_passwords = new Dictionary<string, string>();

        public DriveService(string store_, int attachPort_, int filesPort_)
        {
            m_store = Path.GetFullPath(Local(store_));
            m_ports = attachPort_ == filesPort_ ? new int[] { attachPort_ } : new int[] { attachPort_, filesPort_ };
        }

        public string Store { get { return m_store; } }

        public void Start()
        {
            Directory.CreateDirectory(m_store);
            foreach (int port in m_ports)
            {
                TcpListener listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                m_listeners.Add(listener);
                Thread accept = new Thread(delegate() { AcceptLoop(listener); });
                accept.IsBackground = true;
                accept.Start();
            }
        }

        public void Stop()
        {
            foreach (TcpListener listener in m_listeners)
                listener.Stop();
            m_listeners.Clear();
        }

        private void AcceptLoop(TcpListener listener_)
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener_.AcceptTcpClient();
                    Thread worker = new Thread(delegate() { Serve(client); });
                    worker.IsBackground = true;
                    worker.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client_)
        {
            using (client_)
            {
                try
                {
                    NetworkStream stream = client_.GetStream();
                    MemoryStream received = new MemoryStream();
                    byte[] buf = new byte[8192];
                    XmlDocument request = null;
                    while (request == null)
                    {
                        int n = stream.Read(buf, 0, buf.Length);
                        if (n <= 0)
                            return;
                        received.Write(buf, 0, n);
                        request = TryParse(Encoding.UTF8.GetString(received.ToArray()));
                    }
                    string reply = Handle(request);
                    Console.WriteLine("{0} -> {1}", request.DocumentElement.Name, reply);
                    byte[] bytes = Encoding.UTF8.GetBytes(reply);
                    stream.Write(bytes, 0, bytes.Length);
                    // Lets the client close first; gives up after a while.
                    client_.ReceiveTimeout = 30000;
                    while (stream.Read(buf, 0, buf.Length) > 0) { }
                }
                catch (IOException) { }
                catch (SocketException) { }
            }
        }

        private static XmlDocument TryParse(string text_)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(text_);
                return doc;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        /// <summary>Does the work of one request and gives the one reply element.</summary>
        public string Handle(XmlDocument request_)
        {
            XmlElement root = request_.DocumentElement;
            switch (root.Name)
            {
                case "AttachFolderRequest":
                    return Reply("AttachNewGMailAccountResponse", AttachFolder(root));
                case "SendFilesRequest":
                case "GetFilesRequest":
                case "DeleteFilesRequest":
                    return Reply("SendFilesResponse", Files(root));
                default:
                    return Reply("ErrorResponse", "Unknown request: " + root.Name);
            }
        }

        private static string Reply(string element_, string text_)
        {
            return "<" + element_ + ">" + SecurityElement.Escape(text_) + "</" + element_ + ">";
        }

        private string AttachFolder(XmlElement request_)
        {
            string account = Text(request_, "AccountName");
            string folder = Text(request_, "FolderName");
            if (account.Length == 0 || Text(request_, "AccountPwd").Length == 0)
                return "Account name and password are required";
            if (!ValidAccount(account))
                return "Invalid account name: " + account;
            if (folder.Length == 0)
                return "Folder name is required";
            lock (m_passwords)
            {
                string known;
                if (m_passwords.TryGetValue(account, out known) && known != Text(request_, "AccountPwd"))
                    return "Wrong password for " + account;
                m_passwords[account] = Text(request_, "AccountPwd");
            }
            try
            {
                Directory.CreateDirectory(Local(folder));
                Directory.CreateDirectory(Path.Combine(m_store, account));
                File.WriteAllText(Path.Combine(m_store, account + ".folder"), Path.GetFullPath(Local(folder)));
                return "Successful";
            }
            catch (Exception e)
            {
                return "Can not attach " + folder + ": " + e.Message;
            }
        }

        private string Files(XmlElement request_)
        {
            string account = Text(request_, "AccountName");
            if (!ValidAccount(account) || !File.Exists(Path.Combine(m_store, account + ".folder")))
                return "Unknown account: " + account;
            string accountStore = Path.Combine(m_store, account);
            string xing = Text(request_, "XingFolder");
            xing = xing.Length == 0 ? null : Path.GetFullPath(Local(xing));
            List<string> dirs = List(request_, "FolderNames/FolderName");
            List<string> files = List(request_, "FileNames/FileName");
            List<string> failed = new List<string>();
            foreach (string dir in dirs)
            {
                string stored = Path.Combine(accountStore, Relative(dir, dirs, xing));
                try
                {
                    if (request_.Name == "SendFilesRequest")
                        Directory.CreateDirectory(stored);
                    else if (!Directory.Exists(stored))
                        failed.Add("not in store: " + dir);
                    else if (request_.Name == "GetFilesRequest")
                        CopyTree(stored, dir);
                }
                catch (Exception e) { failed.Add(dir + ": " + e.Message); }
            }
            foreach (string file in files)
            {
                string stored = Path.Combine(accountStore, Relative(file, dirs, xing));
                try
                {
                    if (request_.Name == "SendFilesRequest")
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(stored));
                        File.Copy(file, stored, true);
                    }
                    else if (!File.Exists(stored))
                        failed.Add("not in store: " + file);
                    else if (request_.Name == "GetFilesRequest")
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        File.Copy(stored, file, true);
                    }
                    else
                        File.Delete(stored);
                }
                catch (Exception e) { failed.Add(file + ": " + e.Message); }
            }
            if (request_.Name == "DeleteFilesRequest")
            {
                foreach (string dir in dirs)
                {
                    string stored = Path.Combine(accountStore, Relative(dir, dirs, xing));
                    if (Directory.Exists(stored))
                        Directory.Delete(stored, true);
                }
            }
            return failed.Count == 0 ? "Successful" : "Failed: " + string.Join("; ", failed.ToArray());
        }

        /// <summary>
        /// Where a path stands in an account's store: below the Xing folder as below it; else below
        /// the parent of the outermost named folder that holds it; else by its name alone.
        /// </summary>
        private static string Relative(string path_, List<string> dirs_, string xing_)
        {
            if (xing_ != null && Under(path_, xing_))
                return path_.Substring(xing_.Length).TrimStart(Path.DirectorySeparatorChar);
            string outer = null;
            foreach (string dir in dirs_)
            {
                if (Under(path_, dir) && (outer == null || dir.Length < outer.Length))
                    outer = dir;
            }
            if (outer == null)
                return Path.GetFileName(path_);
            string parent = Path.GetDirectoryName(outer);
            return parent == null ? path_.TrimStart(Path.DirectorySeparatorChar) : path_.Substring(parent.Length).TrimStart(Path.DirectorySeparatorChar);
        }

        private static bool Under(string path_, string dir_)
        {
            string root = dir_.TrimEnd(Path.DirectorySeparatorChar);
            return path_ == root || path_.StartsWith(root + Path.DirectorySeparatorChar);
        }

        private static void CopyTree(string from_, string to_)
        {
            Directory.CreateDirectory(to_);
            foreach (string file in Directory.GetFiles(from_))
                File.Copy(file, Path.Combine(to_, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(from_))
                CopyTree(dir, Path.Combine(to_, Path.GetFileName(dir)));
        }

        private static bool ValidAccount(string account_)
        {
            return account_.Length > 0 && account_ != "." && account_ != ".."
                && account_.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && account_.IndexOf('\\') < 0;
        }

        private static string Text(XmlElement request_, string name_)
        {
            XmlNode node = request_.SelectSingleNode(name_);
            return node == null ? "" : node.InnerText.Trim();
        }

        private static List<string> List(XmlElement request_, string path_)
        {
            List<string> list = new List<string>();
            foreach (XmlNode node in request_.SelectNodes(path_))
            {
                if (node.InnerText.Trim().Length > 0)
                    list.Add(Path.GetFullPath(Local(node.InnerText.Trim())));
            }
            return list;
        }

        /// <summary>The program sends Windows paths; here they are made local ones.</summary>
        private static string Local(string path_)
        {
            return path_.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
