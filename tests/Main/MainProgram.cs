using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.HostLogging;
using DataServer;
using EldeLio;

namespace Tests.Main
{
    /// <summary>
    /// The main program as Program.Main starts it, against the data-server stand-in (on a copy of
    /// its data): the product identity, the default files, then the main form. Its data folder
    /// (under Documents) is the test's own; the program finds there the user's configuration
    /// (Custom4.xml, with CONNECTION pointed at the stand-in's port), the kept login and the user
    /// settings.
    /// </summary>
    public sealed class MainProgram : IDisposable
    {
        public const int WAIT_MS = 20000;

        private readonly ProductIdentity _identity;
        private readonly string _dataDirectory = GuiEnvironment.DataDirectory;
        private CyleNia.TIProData.Interfaces.IConnectionMaster _master;
        private readonly List<IRowDataExtension> _rowDataExtensions = GuiEnvironment.RowDataExtensions.ToList();
        private readonly string _serverFolder = Path.Combine(Path.GetTempPath(), "MainProgram." + Guid.NewGuid().ToString("N"));

        public MainProgram(string user = "trader", string password = "trader")
        {
            Directory.CreateDirectory(_serverFolder);
            ServerFolder.CopyTo(_serverFolder);
            Data = new ServerData(_serverFolder);
            Server = new Server(Data, 0);
            Server.Start();

            // The product as Common.xml names it, with a data folder of the test's own (as the
            // PRODUCT node's DATA_FOLDER gives it), so that the user's own folder is left alone.
            Check(ProductIdentity.Initialize() == null, "the product identity");
            _identity = ProductIdentity.Current;
            string folder = "EldeLio.Tests." + Guid.NewGuid().ToString("N");
            XmlDocument common = new XmlDocument();
            common.Load(_identity.ConfigFilePath("Common.xml"));
            XmlElement product = (XmlElement)common.DocumentElement.SelectSingleNode("PRODUCT");
            product.SetAttribute("DATA_FOLDER", folder);
            SetIdentity((ProductIdentity)Activator.CreateInstance(typeof(ProductIdentity), BindingFlags.NonPublic | BindingFlags.Instance,
                null, new object[] { _identity.ProgramFolder, product }, null));
            DataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), folder);
            Directory.CreateDirectory(DataDirectory);

            // The program skips the product file when an argument names an .xml file (the test
            // runner's -xml report does); the user's Custom4.xml then carries the product file.
            XmlDocument custom = new XmlDocument();
            custom.Load(_identity.ConfigFilePath(_identity.XmlName));
            if (!Environment.GetCommandLineArgs().Any(argument => argument.ToUpperInvariant().Contains(".XML")))
            {
                XmlNode connection = custom.DocumentElement.SelectSingleNode("CONNECTION");
                custom.DocumentElement.RemoveAll();
                custom.DocumentElement.AppendChild(connection);
            }
            ((XmlElement)custom.DocumentElement.SelectSingleNode("CONNECTION/*")).SetAttribute("PORT", Server.Port.ToString());
            custom.Save(Path.Combine(DataDirectory, "Custom4.xml"));

            // The settings are kept under the vendor id: the product file's APP_NAME, or the
            // default one when the product file is skipped.
            foreach (string vendor in new[] { "EldeLio", "CyleNia" })
            {
                ConfigSettings kept = new ConfigSettings(vendor, DataDirectory);
                kept.Username = user;
                kept.SavePassword = true;
                kept.Password = LoginWindow.Encrypt(password);
                kept.Layouts = 0;
                kept.Save();
            }
            string dataDirectory = GuiEnvironment.DataDirectory;
            GuiEnvironment.DataDirectory = DataDirectory;
            new LoginSettings { Login = Logins.TIPRO }.Save();
            GuiEnvironment.DataDirectory = dataDirectory;
        }

        public ServerData Data { get; }
        public Server Server { get; }
        public string DataDirectory { get; }
        public MainForm Form { get; private set; }

        public MenuStrip Menu
        {
            get { return Form.MainMenuStrip; }
        }

        /// <summary>Program.Main's steps up to the main form.</summary>
        public MainForm Start()
        {
            DefaultFilesSeeder.SeedFor(ProductIdentity.Current);
            Form = new MainForm();
            _master = GuiEnvironment.FindConnectionMaster("");
            return Form;
        }

        /// <summary>
        /// Starts the program, shows its main form and runs the steps. The main form is not
        /// closed afterwards: closing it ends the program (Application.Exit, or Environment.Exit
        /// outside a message loop), and Mono's Application.Exit from within the main form's
        /// FormClosing can bring the process down; Dispose throws the form away instead.
        /// </summary>
        public void Run(Action steps)
        {
            if (Form == null)
                Start();
            Exception failure = null;
            bool done = false;
            // The steps run in a message loop of their own, as the program's windows expect
            // (or in the loop of a window that opens modally while the main form is shown).
            using (ApplicationContext loop = new ApplicationContext())
            {
                Form.Show();
                Form.BeginInvoke((MethodInvoker)(() =>
                {
                    try
                    {
                        steps();
                    }
                    catch (Exception e)
                    {
                        failure = e;
                    }
                    finally
                    {
                        done = true;
                        loop.ExitThread();
                    }
                }));
                if (!done)
                    Application.Run(loop);
            }
            if (failure != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
        }

        /// <summary>Starts the program, shows its main form and waits until it is signed in.</summary>
        public MainProgram SignedIn()
        {
            Start().Show();
            ToolStripMenuItem status = Item("accountStatusToolStripMenuItem");
            Check(PumpUntil(() => status.ForeColor == System.Drawing.Color.Green), "signed in: " + status.Text);
            return this;
        }

        /// <summary>The menu item of this name, wherever it is in the menus.</summary>
        public ToolStripMenuItem Item(string name)
        {
            return Find(Menu.Items, item => item.Name == name) ?? throw new InvalidOperationException("no menu item " + name);
        }

        /// <summary>The menu item with this text, wherever it is in the menus.</summary>
        public ToolStripMenuItem ItemWithText(string text)
        {
            return Find(Menu.Items, item => item.Text == text) ?? throw new InvalidOperationException("no menu item " + text);
        }

        private static ToolStripMenuItem Find(ToolStripItemCollection items, Func<ToolStripMenuItem, bool> match)
        {
            foreach (ToolStripMenuItem item in items.OfType<ToolStripMenuItem>())
            {
                ToolStripMenuItem found = match(item) ? item : Find(item.DropDownItems, match);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Clicks a menu item as the user does. A window that the click opens modally is handed
        /// to whileOpen and then closed (as with Cancel) unless whileOpen closed it. Returns
        /// every window the click opened, modal or not, in the order they appeared.
        /// </summary>
        public List<Form> Click(string itemName, Action<Form> whileOpen = null)
        {
            return Click(Item(itemName), whileOpen);
        }

        public static List<Form> Click(ToolStripItem item, Action<Form> whileOpen = null)
        {
            List<Form> before = Application.OpenForms.Cast<Form>().ToList();
            List<Form> opened = new List<Form>();
            Exception failure = null;
            bool busy = false;
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, args) =>
                {
                    if (busy)
                        return;
                    busy = true;
                    try
                    {
                        foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && !before.Contains(f) && !opened.Contains(f)).ToList())
                        {
                            opened.Add(form);
                            try
                            {
                                whileOpen?.Invoke(form);
                            }
                            catch (Exception e)
                            {
                                failure = failure ?? e;
                            }
                            if (!form.IsDisposed && form.Visible)
                                form.Close();
                        }
                    }
                    finally
                    {
                        busy = false;
                    }
                };
                timer.Start();
                item.PerformClick();
                PumpUntil(() => false, 300);
            }
            if (failure != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
            opened.AddRange(Application.OpenForms.Cast<Form>().Where(f => !before.Contains(f) && !opened.Contains(f)));
            return opened;
        }

        /// <summary>
        /// In an open file dialog (Mono's own): types the file name and presses Open or Save.
        /// </summary>
        public static void ChooseFile(Form dialogForm, string fileName)
        {
            object dialog = dialogForm.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Select(field => field.GetValue(dialogForm)).OfType<FileDialog>().First();
            Func<string, object> field = name => typeof(FileDialog).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
            ((ComboBox)field("fileNameComboBox")).Text = fileName;
            ((Button)field("openSaveButton")).PerformClick();
        }

        /// <summary>Runs the message loop until the condition holds; false when it timed out.</summary>
        public static bool PumpUntil(Func<bool> condition, int ms = WAIT_MS)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > ms)
                    return false;
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }

        private static void Unhook(object source, object target)
        {
            foreach (FieldInfo field in source.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
            {
                Delegate handlers = (Delegate)field.GetValue(source);
                foreach (Delegate handler in handlers?.GetInvocationList().Where(h => h.Target == target) ?? Enumerable.Empty<Delegate>())
                    handlers = Delegate.Remove(handlers, handler);
                field.SetValue(source, handlers);
            }
        }

        private static void SetIdentity(ProductIdentity identity)
        {
            typeof(ProductIdentity).GetProperty("Current").SetValue(null, identity);
        }

        private static void Check(bool condition, string what)
        {
            if (!condition)
                throw new InvalidOperationException("failed: " + what);
        }

        public void Dispose()
        {
            try
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(form => form != Form).ToList())
                    form.Close();
                if (Form != null)
                {
                    Form.Dispose();
                    // A process runs one main form; the layout manager, one a process too, keeps
                    // its handlers, which are taken off here for the next test's program.
                    Unhook(LayoutManager.Instance(), Form);
                    // As its closing does: the index strip stops listening and lets go of the form.
                    IndexManager.Instance.UnsubscribeToUpdates();
                    Unhook(IndexManager.Instance, Form);
                    // The extensions it loaded leave with it.
                    foreach (IRowDataExtension extension in GuiEnvironment.RowDataExtensions.Except(_rowDataExtensions).ToList())
                        GuiEnvironment.RowDataExtensions.Remove(extension);
                }
                // The price alerts' manager, one a process, is made by the main form on its
                // connection: it goes too, so that the next test's program makes its own.
                GuiEnvironment.LimitAlertsMessageManager?.StopListening();
                GuiEnvironment.LimitAlertsMessageManager = null;
                (_master as CyleNia.TIProData.ConnectionMaster)?.ConnectionBase.Reset();
                // The quotes go through the process's first connection: the next program's is.
                typeof(CyleNia.TIProData.ConnectionMaster).GetField("_first", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            }
            finally
            {
                Server.Stop();
                SetIdentity(_identity);
                GuiEnvironment.DataDirectory = _dataDirectory;
                DeleteFolder(DataDirectory);
                DeleteFolder(_serverFolder);
            }
        }

        /// <summary>
        /// Deletes a folder and what it holds. An earlier test's main form that is gone still asks
        /// its lost connection for the global settings and logs each empty answer, so a log file
        /// can come back while the folder is being deleted: it is tried again.
        /// </summary>
        private static void DeleteFolder(string folder)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    Directory.Delete(folder, true);
                    return;
                }
                catch (IOException) when (attempt < 10)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }
    }
}
