using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CyleNia.Logging;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace EldeLio
{
    /// <summary>
    /// MainForm's start-up helpers, the crash handlers that Program.Main attaches, and the
    /// support upload.
    /// </summary>
    public partial class MainForm
    {
        [DllImport("shcore.dll")]
        private static extern int SetProcessDpiAwareness(_Process_DPI_Awareness value);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowRect(IntPtr window, out FrameRect rectangle);

        [DllImport("dwmapi.dll")]
        private static extern int DwmGetWindowAttribute(IntPtr window, int attribute, out FrameRect value, int size);

        /// <summary>
        /// Brings the user's settings file to this version's form: the file is kept under the
        /// vendor id, not the version, so what an earlier version saved is read as it stands, and
        /// writing it back adds the settings this version knows with their defaults. A user who
        /// has never saved settings has nothing to upgrade.
        /// </summary>
        private void UpgradeSettings()
        {
            if (!File.Exists(_userConfigSettings.FileName))
                return;
            try
            {
                _userConfigSettings.Save();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                SupportUploadLogger.LogError("MainForm.UpgradeSettings - the settings file could not be written", e);
            }
        }

        /// <summary>
        /// Checks the saved time zone against the zones this computer knows. An empty choice, or
        /// one this computer does not have, becomes the local zone, which the options then show
        /// as "local time".
        /// </summary>
        private void LoadTimeZone()
        {
            string saved = _userConfigSettings.TimeZone;
            if (!string.IsNullOrEmpty(saved))
            {
                try
                {
                    TimeZoneInfo.FindSystemTimeZoneById(saved);
                    return;
                }
                catch (Exception e) when (e is TimeZoneNotFoundException || e is InvalidTimeZoneException)
                {
                    SupportUploadLogger.Log("MainForm.LoadTimeZone — the saved time zone " + saved + " is not known here; using local time");
                }
            }
            _userConfigSettings.TimeZone = TimeZoneInfo.Local.Id;
        }

        /// <summary>
        /// How long a crash on another thread waits for the UI thread to save the windows: the UI
        /// thread may itself be stopped, or waiting on the crashed thread (the finalizer at exit).
        /// </summary>
        private static readonly TimeSpan ExceptionLayoutWait = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Crashes on the UI thread: logged, then the program closes as CloseApplication closes it
        /// (no question), and the closing path saves the windows to EXCEPTION_LAYOUT.LTI and ends
        /// the program. Not Application.Exit: under Mono the closing path then runs inside it, and
        /// its Environment.Exit never returns (the UI thread waits for a finalizer that waits on a
        /// lock the UI thread holds).
        /// </summary>
        public void UnhandledThreadExceptionHandler(object sender, ThreadExceptionEventArgs e)
        {
            SupportUploadLogger.LogError("MainForm - unhandled exception on the UI thread; closing", e.Exception);
            TILogger.Error("Unhandled exception on the UI thread: " + e.Exception?.Message, e.Exception);
            _exceptionCaught = true;
            CloseApplication(true);
        }

        /// <summary>
        /// Crashes on any other thread end the process, so the windows are saved to
        /// EXCEPTION_LAYOUT.LTI at once, on the UI thread, waiting for it no longer than
        /// ExceptionLayoutWait. A crash while the program is closing (the finalizer's, as the
        /// process exits) is only logged: the closing path has saved the windows.
        /// </summary>
        public void UnhandledxceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            Exception exception = e.ExceptionObject as Exception;
            SupportUploadLogger.LogError("MainForm - unhandled exception (terminating=" + e.IsTerminating + ")", exception);
            TILogger.Error("Unhandled exception: " + exception?.Message, exception);
            if (_exceptionCaught || formClosingNow || IsDisposed)
                return;
            _exceptionCaught = true;
            try
            {
                if (!MiscHelper.InvokeIfRequired(this, (MethodInvoker)SaveExceptionLayout, ExceptionLayoutWait))
                    SupportUploadLogger.Log("MainForm - the UI thread did not save the exception layout in time");
            }
            catch (Exception saveFailed)
            {
                SupportUploadLogger.LogError("MainForm - the exception layout could not be saved", saveFailed);
            }
        }

        /// <summary>
        /// Uploads the support files (the start-up trace, the logs and the saved layouts) to the
        /// address in SUPPORT_UPLOAD URL, and shows the server's answer.
        /// </summary>
        private void SendFilesToSupport()
        {
            string title = sendFilesToSupportToolStripMenuItem.Text;
            string address = XmlHelper.Property(XmlHelper.Node(_appConfig, "SUPPORT_UPLOAD"), "URL", "");
            if (string.IsNullOrWhiteSpace(address))
            {
                MessageBox.Show("No address to send the files to is configured.", title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var paths = new List<string> { SupportUploadLogger.LogFile };
            string dataDirectory = GetDataDirectory();
            paths.AddRange(FilesIn(dataDirectory, "*.LTI"));
            paths.AddRange(FilesIn(Path.Combine(dataDirectory, "Logs"), "*.log"));

            var streams = new List<Stream>();
            var files = new List<UploadFile>();
            try
            {
                foreach (string path in paths.Distinct().Where(File.Exists))
                {
                    try
                    {
                        // The logs may be open for writing by this program.
                        Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        streams.Add(stream);
                        files.Add(new UploadFile { Name = "file" + files.Count, Filename = Path.GetFileName(path), Stream = stream });
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {
                        SupportUploadLogger.LogError("MainForm.SendFilesToSupport - " + path + " could not be read", e);
                    }
                }

                var values = new NameValueCollection
                {
                    { "user_name", _connectionMaster.LoginManager.Username ?? "" },
                    { "product", ProductIdentity.Current.Summary },
                    { "version", Application.ProductVersion },
                };
                byte[] reply = UploadFiles(address, files, values);

                bool success = false;
                string message = "";
                try
                {
                    XmlDocument result = new XmlDocument();
                    result.LoadXml(Encoding.UTF8.GetString(reply));
                    success = string.Equals(result.DocumentElement?["Success"]?.InnerText, "true", StringComparison.OrdinalIgnoreCase);
                    message = result.DocumentElement?["Message"]?.InnerText ?? "";
                }
                catch (XmlException)
                {
                    message = "The server's answer could not be read.";
                }
                SupportUploadLogger.Log("MainForm.SendFilesToSupport — " + files.Count + " file(s) sent, success=" + success + " " + message);
                MessageBox.Show(success ? files.Count + " file(s) were sent to support. " + message : "The files could not be sent: " + message,
                    title, MessageBoxButtons.OK, success ? MessageBoxIcon.Information : MessageBoxIcon.Error);
            }
            finally
            {
                foreach (Stream stream in streams)
                    stream.Dispose();
            }
        }

        private static IEnumerable<string> FilesIn(string folder, string pattern)
        {
            try
            {
                return Directory.Exists(folder) ? Directory.GetFiles(folder, pattern) : new string[0];
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return new string[0];
            }
        }
    }
}
