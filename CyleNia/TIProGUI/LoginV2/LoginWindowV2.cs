using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace CyleNia.TIProGUI.LoginV2
{
    /// <summary>
    /// The v2 login window. This object holds the window's model; the window itself (WPF) is
    /// made only inside ShowDialog, so where WPF cannot run, ShowDialog throws and the caller
    /// falls back to the classic login window.
    /// </summary>
    public sealed class LoginWindowV2 : IDisposable
    {
        public LoginWindowV2(ILoginWorld world)
            : this(world, false, "", null, null)
        {
        }

        /// <param name="userName">Shown instead of the saved user name when not null.</param>
        /// <param name="password">Shown instead of the saved password when not null.</param>
        public LoginWindowV2(ILoginWorld world, bool badCredentials, string errorMessage, string userName, string password)
        {
            Model = new LoginV2Model(world, badCredentials, errorMessage, userName, password);
        }

        public LoginV2Model Model { get; }

        public DialogResult Result
        {
            get { return Model.Result; }
        }

        public bool BadCredentials
        {
            get { return Model.BadCredentials; }
        }

        public string ErrorMessage
        {
            get { return Model.ErrorMessage; }
        }

        /// <summary>
        /// Shows the window modally over owner and returns how it ended.
        /// </summary>
        public DialogResult ShowDialog(IWin32Window owner)
        {
            ShowView(owner);
            // Closing the window by its frame is a cancel.
            Model.Cancel();
            return Model.Result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowView(IWin32Window owner)
        {
            LoginV2View.Show(Model, owner);
        }

        public void Dispose()
        {
        }
    }
}
