using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.HostLogging;

namespace EldeLio
{
    static class Program
    {
        // Holding a reference to the mutex prevents the garbage collector
        // from disposing it, which would release the lock.
        private static Mutex mutex;

        [STAThread]
        static void Main()
        {
            // Handle Velopack install/update lifecycle hooks before anything else.
            Velopack.VelopackApp.Build()
                .OnFirstRun(_ => { /* silent — no action on first run */ })
                .Run();

            // Set up the product identity before anything logs or reads a path.
            string productError = ProductIdentity.Initialize();
            // A non-null string is the error to show; startup stops here, before the mutex is
            // taken.
            if (productError != null)
            {
                MessageBox.Show(productError, "CyleNia",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Non-classic products start in their program folder.
            try
            {
                if (!ProductIdentity.Current.IsClassic)
                    Environment.CurrentDirectory = ProductIdentity.Current.ProgramFolder;
            }
            catch { /* best effort */ }

            // Use a named Mutex so only one instance runs at a time. A launch with
            // SKIP_INSTANCE_CHECK on the command line opts out of the instance check.
            string mutexName = ProductIdentity.Current.MutexName;
            bool singleInstanceCheckOn = true;
            string[] startupArgs = Environment.GetCommandLineArgs();
            if (startupArgs.Length > 0)
            {
                // Matches any argument that merely contains the text, so a longer argument holding
                // SKIP_INSTANCE_CHECK also turns the check off.
                List<string> commands = startupArgs.Where(x => x.Contains("SKIP_INSTANCE_CHECK")).ToList();
                if (commands.Count > 0)
                    singleInstanceCheckOn = false;
            }
            // If creating the mutex throws, the empty catch lets startup continue with no instance
            // check.
            if (singleInstanceCheckOn)
            {
                try
                {
                    // initiallyOwned is true, so a first instance holds the mutex until the
                    // process exits; a later launch gets owned false and returns before any window
                    // appears.
                    mutex = new Mutex(true, mutexName, out bool owned);
                    if (!owned)
                        return; // Another instance is already running.
                }
                catch
                {
                }
            }

            // Apply the persisted DPI mode before any WinForms window is created.
            StartupDpi.ApplyAtStart(ProductIdentity.Current, startupArgs, "NorthAmerica.xml");

            Application.EnableVisualStyles();
            // Must be set before any window is created; WinForms throws if it is called later.
            Application.SetCompatibleTextRenderingDefault(false);

            // Check for updates before showing any windows so the update window has it all to itself
            if (AppUpdates.UpdateBeforeStart(Environment.GetCommandLineArgs().Skip(1).ToArray()))
                return;

            // First-run setup: copy default files. Must run before MainForm loads them.
            int seeded = DefaultFilesSeeder.SeedFor(ProductIdentity.Current);
            // Runs after seeding and before MainForm is constructed.
            StartupJit.Start();
            SupportUploadLogger.Log("Program.Main — product: " + ProductIdentity.Current.Summary
                + (seeded > 0 ? "; copied " + seeded + " default file(s)" : ""));
            SupportUploadLogger.Log("Program.Main — " + StartupDpi.AtStart.Report);
            SupportUploadLogger.Log("Program.Main — creating MainForm...");
            MainForm mainForm = new MainForm();

            // Register crash handlers after MainForm is constructed.
            SupportUploadLogger.Log("Program.Main — MainForm created, registering exception handlers");
            HostLoggingService.Start();
            // ThreadException covers exceptions on the WinForms UI thread; UnhandledException
            // covers other threads. Both need mainForm, so they can only be attached once it
            // exists.
            Application.ThreadException += new ThreadExceptionEventHandler(mainForm.UnhandledThreadExceptionHandler);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(mainForm.UnhandledxceptionHandler);

            // Watch the UI thread so a hung UI can be detected.
            UiThreadWatchdog.Start(mainForm);

            SupportUploadLogger.Log("Program.Main — calling Application.Run...");
            // Blocks until the main form closes; the watchdog, logging service and browser
            // shutdown below run only after the message loop ends.
            Application.Run(mainForm);
            // Stopped before shutting down Chromium so the watchdog does not see the closing UI as
            // hung.
            UiThreadWatchdog.Stop();
            HostLoggingService.Stop();
            SupportUploadLogger.Log("Program.Main — Application.Run returned, shutting down Chromium");

            // Main form has closed, so Chromium no longer needed.
            BrowserManager.CloseChromium();
            SupportUploadLogger.Log("Program.Main — Chromium shutdown complete, exiting");
        }
    }
}
