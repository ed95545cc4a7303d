using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CyleNia.TIProGUI;
using Tests.Main;
using Xunit;

namespace Tests.MainCrash
{
    /// <summary>
    /// A crash on the UI thread closes the main program, in a process of its own (the close
    /// ends the program's message loop).
    /// </summary>
    [Collection("Windows")]
    public class CrashTests
    {
        [Fact]
        public void ACrashOnTheUiThreadSavesTheExceptionLayoutAndClosesTheProgramItself()
        {
            using (MainProgram program = new MainProgram())
            {
                program.SignedIn();
                List<CloseReason> reasons = new List<CloseReason>();
                program.Form.FormClosing += (sender, e) => reasons.Add(e.CloseReason);
                program.Run(() => program.Form.UnhandledThreadExceptionHandler(program.Form, new ThreadExceptionEventArgs(new InvalidOperationException("crash"))));

                Assert.True(program.Form.IsDisposed || !program.Form.Visible);
                Assert.True(File.Exists(Path.Combine(program.DataDirectory, "EXCEPTION_LAYOUT.LTI")));
                // The program closes itself as a user's close without the question, not from
                // within Application.Exit (under Mono the closing path's Environment.Exit then
                // never returns).
                Assert.Contains(CloseReason.UserClosing, reasons);
            }
        }
    }
}
