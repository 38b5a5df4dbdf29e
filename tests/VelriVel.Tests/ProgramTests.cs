using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace VelriVel.Tests
{
    /// <summary>
    /// The program's commands (jobs P2-P6) through FoderHandler.Run and its windows, against the
    /// drive service stand-in started in-process on 127.0.0.1:3247 and :3245. Windows are answered
    /// the way a user would: fields filled, buttons clicked, message boxes read and closed.
    /// </summary>
    public class ProgramTests : IClassFixture<ProgramTests.Service>
    {
        public class Service : IDisposable
        {
            public readonly string Root = Path.Combine(Path.GetTempPath(), "VelriVel.Tests-" + Guid.NewGuid().ToString("N"));
            public readonly DriveService.DriveService Drive;

            public Service()
            {
                Directory.CreateDirectory(Root);
                // The log goes to %SystemRoot%\ros.log, the icon is %windir%\folder.ico; the
                // isolated storage of the remembered folders is kept apart from the user's.
                Environment.SetEnvironmentVariable("SystemRoot", Root);
                Environment.SetEnvironmentVariable("windir", Root);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
                Drive = new DriveService.DriveService(Path.Combine(Root, "store"), 3247, 3245);
                Drive.Start();
            }

            public void Dispose()
            {
                Drive.Stop();
                try { Directory.Delete(Root, true); }
                catch (IOException) { }
            }
        }

        readonly Service m_service;

        public ProgramTests(Service service_)
        {
            m_service = service_;
        }

        string NewDir(string name_)
        {
            string dir = Path.Combine(m_service.Root, name_ + "-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Directory.CreateDirectory(dir);
            return dir;
        }

        string Stored(string account_, string path_)
        {
            return Path.Combine(m_service.Drive.Store, account_, path_);
        }

        static Control Find(Form form_, string name_)
        {
            return form_.Controls.Find(name_, true)[0];
        }

        // One UI thread runs every command, as the program's main thread does: under Mono,
        // Application.Exit called from another thread (the reply's) ends the loop of the first
        // UI thread only.
        static readonly BlockingCollection<ThreadStart> s_ui = StartUiThread();

        static BlockingCollection<ThreadStart> StartUiThread()
        {
            BlockingCollection<ThreadStart> work = new BlockingCollection<ThreadStart>();
            Thread ui = new Thread(delegate()
            {
                foreach (ThreadStart job in work.GetConsumingEnumerable())
                    job();
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            return work;
        }

        /// <summary>
        /// Runs a command on the UI thread until it ends. Message boxes are noted (their text) and
        /// closed; every other window goes to answer_ until it returns true. Gives the texts.
        /// </summary>
        static List<string> Run(string[] args_, Func<Form, List<string>, bool> answer_)
        {
            List<string> texts = new List<string>();
            Exception failure = null;
            ManualResetEvent ended = new ManualResetEvent(false);
            s_ui.Add(delegate()
            {
                try
                {
                    // Drops a quit message that an earlier command's Application.Exit left.
                    Application.DoEvents();
                    FoderHandler.Run(args_);
                }
                catch (Exception e) { failure = e; }
                finally { ended.Set(); }
            });
            HashSet<Form> answered = new HashSet<Form>();
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!ended.WaitOne(100))
            {
                Assert.True(DateTime.Now < end, "the command did not end; messages: " + string.Join(" | ", texts.ToArray()));
                Form[] forms;
                try
                {
                    forms = new Form[Application.OpenForms.Count];
                    ((System.Collections.ICollection)Application.OpenForms).CopyTo(forms, 0);
                }
                catch (Exception) { continue; }
                foreach (Form form in forms)
                {
                    if (form == null || answered.Contains(form) || !form.IsHandleCreated || !form.Visible)
                        continue;
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        answered.Add(form);
                        lock (texts)
                            texts.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                        form.BeginInvoke(new MethodInvoker(form.Close));
                    }
                    else if (answer_ != null && (bool)form.Invoke(new Func<bool>(delegate() { return answer_(form, texts); })))
                    {
                        answered.Add(form);
                    }
                }
            }
            if (failure != null)
                throw new Exception("the command failed", failure);
            return texts;
        }

        /// <summary>-a: fills the attach window and clicks Create Now.</summary>
        List<string> RunAttach(string parent_, string account_, string password_, bool remember_)
        {
            return Run(new string[] { "-a", parent_ }, delegate(Form form, List<string> texts)
            {
                if (texts.Count > 0)
                {
                    form.Close();
                    return true;
                }
                if (!(form is NewXingDrive) || !Find(form, "btnCreate").Enabled || form.Tag != null)
                    return false;
                form.Tag = "filled";
                Find(form, "txtboxGMailID").Text = account_;
                Find(form, "txtboxPassword").Text = password_;
                ((CheckBox)Find(form, "checkBoxRemeber")).Checked = remember_;
                ((Button)Find(form, "btnCreate")).PerformClick();
                return false;
            });
        }

        /// <summary>An attached and remembered account: its Xing folder.</summary>
        string Attach(string account_)
        {
            string parent = NewDir("drive");
            Assert.Contains("Attach Result: Successful", RunAttach(parent, account_, "secret", true));
            return Path.Combine(parent, account_);
        }

        /// <summary>
        /// Keeps one remembered folder, written as the program writes its store before passwords
        /// were protected.
        /// </summary>
        void Remember(string folder_, string account_, string password_)
        {
            GMFolders folders = new GMFolders();
            folders.ServerNames.Add("");
            folders.FolderFullNames.Add(folder_);
            folders.UserNames.Add(account_);
            folders.Passwords.Add(password_);
            folders.Status.Add("Active");
            string[] stores = Directory.GetFiles(Path.Combine(m_service.Root, "config"), "stmXingFolders.xml", SearchOption.AllDirectories);
            using (FileStream file = File.Create(stores[0]))
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(file, folders);
        }

        /// <summary>-s and -g: clicks Transfer in the transfer window, closes it once done_ holds.</summary>
        static List<string> RunTransfer(string[] args_, Func<bool> done_)
        {
            return Run(args_, delegate(Form form, List<string> texts)
            {
                if (!(form is QuerySizeTransferred))
                    return false;
                Button transfer = (Button)Find(form, "btnTransfer");
                if (transfer.Enabled)
                {
                    transfer.PerformClick();
                    return false;
                }
                if (!done_())
                    return false;
                form.Close();
                return true;
            });
        }

        [Fact]
        public void AttachMapsTheFolderGivesItsIconAndRemembersIt()
        {
            // A first run: no remembered folders yet.
            string isoStore = Path.Combine(m_service.Root, "config");
            if (Directory.Exists(isoStore))
                Directory.Delete(isoStore, true);

            string folder = Attach("alice@IxraVowork");

            Assert.True(Directory.Exists(folder));
            Assert.Equal(folder, File.ReadAllText(m_service.Drive.Store + "/alice@IxraVowork.folder"));
            string ini = File.ReadAllText(Path.Combine(folder, "desktop.ini"));
            Assert.Contains("IconFile=" + m_service.Root + "\\folder.ico", ini);
            Assert.Contains("InfoTip=IxraVowork", ini);
            XingDataRequestHandler remembered = new XingDataRequestHandler(XingDataRequestHandler.ActionType.SendFiles);
            remembered.Cleanup();
            Assert.Equal("alice@IxraVowork", remembered.XingUserID);
            Assert.Equal("secret", remembered.XingPasswd);
            Assert.Equal(folder, remembered.XingFolder);
            // The password is kept protected (DPAPI), not as its text.
            string[] stores = Directory.GetFiles(isoStore, "stmXingFolders.xml", SearchOption.AllDirectories);
            Assert.Single(stores);
            Assert.DoesNotContain("secret", File.ReadAllText(stores[0]));

            // A store kept before passwords were protected still gives its password.
            Remember(folder, "alice@IxraVowork", "secret");
            remembered = new XingDataRequestHandler(XingDataRequestHandler.ActionType.SendFiles);
            remembered.Cleanup();
            Assert.Equal("secret", remembered.XingPasswd);
        }

        [Fact]
        public void AttachWithoutPasswordShowsWhatFailedAndMapsNothing()
        {
            string parent = NewDir("nopass");
            List<string> texts = RunAttach(parent, "nopass@IxraVowork", "", true);
            Assert.Equal(new string[] { "Attach Result: Account name and password are required" }, texts.ToArray());
            Assert.False(Directory.Exists(Path.Combine(parent, "nopass@IxraVowork")));
            Assert.False(File.Exists(m_service.Drive.Store + "/nopass@IxraVowork.folder"));
        }

        [Fact]
        public void AttachSendsNonAsciiAccountAndFolderNamesIntact()
        {
            string parent = NewDir("drivé");
            Assert.Contains("Attach Result: Successful", RunAttach(parent, "zoë@IxraVowork", "sécret", false));
            Assert.Equal(Path.Combine(parent, "zoë@IxraVowork"), File.ReadAllText(m_service.Drive.Store + "/zoë@IxraVowork.folder"));
        }

        [Fact]
        public void CancelWhileConnectingAnsweredNoKeepsTheWindow()
        {
            const string question = "IxraVowork is connecting to GMail, are you sure to exit?";
            bool keptOpen = false;
            List<string> texts = Run(new string[] { "-a", NewDir("cancel") }, delegate(Form form, List<string> seen)
            {
                if (!(form is NewXingDrive))
                    return false;
                // Each step waits until the message boxes before it are closed.
                foreach (Form open in Application.OpenForms)
                {
                    if (open.GetType().Name == "MessageBoxForm")
                        return false;
                }
                if (form.Tag == null)
                {
                    if (!Find(form, "btnCreate").Enabled)
                        return false;
                    // An attach the service refuses: the window stays, still connecting.
                    form.Tag = "connecting";
                    Find(form, "txtboxGMailID").Text = "cancel@IxraVowork";
                    Find(form, "txtboxPassword").Text = "";
                    ((Button)Find(form, "btnCreate")).PerformClick();
                    return false;
                }
                lock (seen)
                {
                    if (seen.Count == 0)
                        return false;
                    if ((string)form.Tag == "connecting")
                    {
                        // The question is modal: the click is posted so that this call returns.
                        // Closing the question without a Yes answers No.
                        form.Tag = "cancelled";
                        form.BeginInvoke(new MethodInvoker(((Button)Find(form, "btnCancel")).PerformClick));
                        return false;
                    }
                    if (!seen.Contains(question))
                        return false;
                }
                keptOpen = form.Visible;
                form.Close();
                return true;
            });
            Assert.Contains(question, texts);
            Assert.True(keptOpen, "the window closed although the user answered No");
        }

        [Fact]
        public void RefreshAttachesTheRememberedFolderAgainWithoutAWindow()
        {
            string folder = Attach("refresh@IxraVowork");
            string mapping = m_service.Drive.Store + "/refresh@IxraVowork.folder";
            File.Delete(mapping);

            List<string> texts = Run(new string[] { "-r", folder }, delegate(Form form, List<string> seen)
            {
                throw new Exception("-r showed a window: " + form.Text);
            });

            Assert.Equal(new string[] { "Attach Result: Successful" }, texts.ToArray());
            Assert.Equal(folder, File.ReadAllText(mapping));
        }

        [Fact]
        public void RefreshThatCannotAttachShowsWhyAndEnds()
        {
            Func<Form, List<string>, bool> noWindow = delegate(Form form, List<string> seen)
            {
                throw new Exception("-r showed a window: " + form.Text);
            };
            // Nothing remembered: there is no folder to attach again.
            string isoStore = Path.Combine(m_service.Root, "config");
            if (Directory.Exists(isoStore))
                Directory.Delete(isoStore, true);
            string parent = NewDir("refused");
            List<string> texts = Run(new string[] { "-r", parent }, noWindow);
            Assert.Single(texts);
            Assert.StartsWith("Error: ", texts[0]);

            // A remembered folder whose password the service refuses.
            Assert.Contains("Attach Result: Successful", RunAttach(parent, "refused@IxraVowork", "other", false));
            string folder = Path.Combine(parent, "refused@IxraVowork");
            Remember(folder, "refused@IxraVowork", "wrong");
            Assert.Equal(new string[] { "Attach Result: Wrong password for refused@IxraVowork" }, Run(new string[] { "-r", folder }, noWindow).ToArray());
        }

        [Fact]
        public void SendPutsFilesAndFoldersIntoTheAccountsStore()
        {
            Attach("send@IxraVowork");
            string src = NewDir("send");
            File.WriteAllText(Path.Combine(src, "a.txt"), "A");
            File.WriteAllText(Path.Combine(src, "b.txt"), "BB");
            Directory.CreateDirectory(Path.Combine(src, "dir", "sub"));
            File.WriteAllText(Path.Combine(src, "dir", "sub", "c.txt"), "CCC");

            RunTransfer(new string[] { "-s", Path.Combine(src, "a.txt"), Path.Combine(src, "b.txt"), Path.Combine(src, "dir") },
                delegate() { return File.Exists(Stored("send@IxraVowork", "dir/sub/c.txt")); });

            Assert.Equal("A", File.ReadAllText(Stored("send@IxraVowork", "a.txt")));
            Assert.Equal("BB", File.ReadAllText(Stored("send@IxraVowork", "b.txt")));
            Assert.Equal("CCC", File.ReadAllText(Stored("send@IxraVowork", "dir/sub/c.txt")));
        }

        [Fact]
        public void SendKeepsNonAsciiFileAndFolderNames()
        {
            Attach("names@IxraVowork");
            string src = NewDir("names");
            Directory.CreateDirectory(Path.Combine(src, "dïr"));
            File.WriteAllText(Path.Combine(src, "dïr", "é.txt"), "E");

            RunTransfer(new string[] { "-s", Path.Combine(src, "dïr") },
                delegate() { return File.Exists(Stored("names@IxraVowork", "dïr/é.txt")); });

            Assert.Equal("E", File.ReadAllText(Stored("names@IxraVowork", "dïr/é.txt")));
        }

        [Fact]
        public void SendRefusesAnIxraVoworkFile()
        {
            Attach("work@IxraVowork");
            string src = NewDir("work");
            File.WriteAllText(Path.Combine(src, "a.IxraVowork"), "W");
            File.WriteAllText(Path.Combine(src, "b.txt"), "B");

            List<string> texts = RunTransfer(new string[] { "-s", Path.Combine(src, "a.IxraVowork"), Path.Combine(src, "b.txt") },
                delegate() { return File.Exists(Stored("work@IxraVowork", "b.txt")); });

            Assert.Contains("Error: *.IxraVowork file can not be sent!", texts);
            Assert.False(File.Exists(Stored("work@IxraVowork", "a.IxraVowork")));
        }

        [Fact]
        public void GetBringsTheStoredFilesIntoTheXingFolder()
        {
            string folder = Attach("get@IxraVowork");
            Directory.CreateDirectory(Stored("get@IxraVowork", "dir"));
            File.WriteAllText(Stored("get@IxraVowork", "a.txt"), "A");
            File.WriteAllText(Stored("get@IxraVowork", "dir/c.txt"), "C");

            RunTransfer(new string[] { "-g", folder },
                delegate() { return File.Exists(Path.Combine(folder, "dir", "c.txt")); });

            Assert.Equal("A", File.ReadAllText(Path.Combine(folder, "a.txt")));
            Assert.Equal("C", File.ReadAllText(Path.Combine(folder, "dir", "c.txt")));
        }

        [Fact]
        public void GetOfAPathOutsideTheXingFolderIsRefused()
        {
            Attach("outside@IxraVowork");
            File.WriteAllText(Stored("outside@IxraVowork", "a.txt"), "A");
            string outside = NewDir("outside");
            File.WriteAllText(Path.Combine(outside, "a.txt"), "local");

            List<string> texts = Run(new string[] { "-g", Path.Combine(outside, "a.txt") }, null);

            Assert.Equal(new string[] { "Error: You have to select the files and directories under XingFolder!" }, texts.ToArray());
            Assert.Equal("local", File.ReadAllText(Path.Combine(outside, "a.txt")));
        }

        [Fact]
        public void DeleteRemovesTheFilesAndFoldersFromTheStore()
        {
            string folder = Attach("delete@IxraVowork");
            Directory.CreateDirectory(Path.Combine(folder, "dir"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "A");
            File.WriteAllText(Path.Combine(folder, "dir", "c.txt"), "C");
            Directory.CreateDirectory(Stored("delete@IxraVowork", "dir"));
            File.WriteAllText(Stored("delete@IxraVowork", "a.txt"), "A");
            File.WriteAllText(Stored("delete@IxraVowork", "dir/c.txt"), "C");
            File.WriteAllText(Stored("delete@IxraVowork", "kept.txt"), "K");

            List<string> texts = Run(new string[] { "-d", Path.Combine(folder, "a.txt"), Path.Combine(folder, "dir") }, null);

            // The command waits for the reply on the IxraVo loop, which in this one process has
            // quit before (a quit loop does not wait again): the service may still be at work.
            SpinWait.SpinUntil(delegate() { return !Directory.Exists(Stored("delete@IxraVowork", "dir")); }, 10000);
            Assert.Empty(texts);
            Assert.False(File.Exists(Stored("delete@IxraVowork", "a.txt")));
            Assert.False(Directory.Exists(Stored("delete@IxraVowork", "dir")));
            Assert.True(File.Exists(Stored("delete@IxraVowork", "kept.txt")));
        }

        /// <summary>
        /// The program as its users start it: mono VelriVel.exe, whose Main goes through
        /// DynamicInvoker and the loader found through PrireFenLocation to the [Run] method.
        /// </summary>
        string StartProgram(string prireFenLocation_, string systemRoot_, params string[] args_)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VelriVel.exe") + "\" " + string.Join(" ", args_));
            start.UseShellExecute = false;
            start.RedirectStandardError = true;
            start.RedirectStandardOutput = true;
            start.EnvironmentVariables.Remove("PrireFenLocation");
            if (prireFenLocation_ != null)
                start.EnvironmentVariables["PrireFenLocation"] = prireFenLocation_;
            start.EnvironmentVariables["SystemRoot"] = systemRoot_;
            using (Process program = Process.Start(start))
            {
                program.StandardOutput.ReadToEndAsync();
                var errors = program.StandardError.ReadToEndAsync();
                bool ended = program.WaitForExit(60000);
                if (!ended)
                    program.Kill();
                Assert.True(ended, "the program did not end");
                return program.ExitCode + " " + errors.Result;
            }
        }

        [Fact]
        public void ProgramStartsThroughTheLoaderAndRunsItsCommand()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "build", "PrireFenLocation")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            string empty = NewDir("empty");
            string systemRoot = NewDir("windows");

            Assert.StartsWith("0 ", StartProgram(Path.Combine(dir, "build", "PrireFenLocation"), systemRoot, "-d", empty));
            Assert.Contains("FoderHandler -d Log Begin", File.ReadAllText(Path.Combine(systemRoot, "ros.log")));

            string failed = StartProgram(null, systemRoot, "-d", empty);
            Assert.False(failed.StartsWith("0 "));
            Assert.Contains("Couldn't find PrireFenLocation environment variable", failed);
        }
    }
}
