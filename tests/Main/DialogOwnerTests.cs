using CyleNia.MiscSupport;
using Xunit;

namespace Tests.Main
{
    /// <summary>
    /// The dialogs that the broker parts show from their own threads (UiThread.Ask and Tell, the
    /// IB connect form among them) are owned by the main window, not by its hidden window, which
    /// opens first and lies off the screen.
    /// </summary>
    [Collection("Windows")]
    public class DialogOwnerTests : IClassFixture<SignedInProgram>
    {
        private readonly MainProgram _program;

        public DialogOwnerTests(SignedInProgram fixture)
        {
            _program = fixture.Program;
        }

        [Fact]
        public void AnAskedDialogIsOwnedByTheMainWindow()
        {
            Assert.Same(_program.Form, UiThread.Ask(owner => owner));
        }
    }
}
