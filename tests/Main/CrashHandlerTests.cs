using System;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests.Main
{
    [Collection("Windows")]
    public class CrashHandlerTests
    {
        [Fact]
        public void ACrashOnAnotherThreadDoesNotWaitForAUiThreadThatWaitsForIt()
        {
            using (MainProgram program = new MainProgram())
            {
                program.SignedIn();
                // The UI thread waits for the crashed thread, as it waits for the finalizer
                // thread when the process exits.
                Thread crashed = new Thread(() => program.Form.UnhandledxceptionHandler(null, new UnhandledExceptionEventArgs(new InvalidOperationException("crash"), true))) { IsBackground = true };
                crashed.Start();
                Assert.True(crashed.Join(MainProgram.WAIT_MS), "the handler still waits for the UI thread");

                // The windows are saved once the UI thread runs again.
                Assert.True(MainProgram.PumpUntil(() => File.Exists(Path.Combine(program.DataDirectory, "EXCEPTION_LAYOUT.LTI"))));
            }
        }
    }
}
