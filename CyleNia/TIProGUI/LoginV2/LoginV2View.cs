/*
 * Builds the v2 login window as a WPF dialog in code and feeds it from a LoginV2Model. The fields
 * start from the model's values. Show opens the window modally, over a WinForms owner when one has
 * a handle. On submit, the typed values are copied into the model and the model decides. If it
 * accepts, the dialog closes; otherwise its error is shown and the window stays open.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using WinForms = System.Windows.Forms;

namespace CyleNia.TIProGUI.LoginV2
{
    /// <summary>
    /// The drawn part of the v2 login window, built in code: the title, the error, user name,
    /// password, keep-password, the login button and the links. All decisions are the model's.
    /// </summary>
    internal sealed class LoginV2View : Window
    {
        private readonly LoginV2Model _model;
        private readonly TextBox _userName = new TextBox { Margin = new Thickness(0, 2, 0, 8) };
        private readonly PasswordBox _password = new PasswordBox { Margin = new Thickness(0, 2, 0, 8) };
        private readonly CheckBox _keep = new CheckBox { Margin = new Thickness(0, 0, 0, 12) };
        private readonly TextBlock _error = new TextBlock { Foreground = Brushes.Firebrick, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };

        /// <summary>
        /// Private, so Show is the only way in. The fields are filled from the model only after the
        /// panel is built.
        /// </summary>
        private LoginV2View(LoginV2Model model)
        {
            _model = model;
            Title = model.Text("TITLE", "Log in");
            Width = 360;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            StackPanel panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(new TextBlock { Text = Title, FontSize = 18, Margin = new Thickness(0, 0, 0, 12) });
            panel.Children.Add(_error);
            panel.Children.Add(new TextBlock { Text = model.Text("USERNAME", "User name") });
            panel.Children.Add(_userName);
            panel.Children.Add(new TextBlock { Text = model.Text("PASSWORD", "Password") });
            panel.Children.Add(_password);
            _keep.Content = model.Text("REMEMBER_PASSWORD", "Remember my password");
            panel.Children.Add(_keep);
            Button login = new Button { Content = model.Text("LOGIN", "Log in"), IsDefault = true, Padding = new Thickness(12, 4, 12, 4) };
            login.Click += (s, e) => Submit();
            panel.Children.Add(login);
            // A link name the world returns null for gets no button, so the window may show zero,
            // one or two links.
            foreach (string name in new[] { "CREATE_ACCOUNT", "FORGOT_PASSWORD" })
            {
                LoginLink link = model.World.Link(name);
                if (link == null)
                {
                    continue;
                }
                Button button = new Button { Content = link.Text, Margin = new Thickness(0, 8, 0, 0), Background = Brushes.Transparent, BorderThickness = new Thickness(0), Foreground = Brushes.RoyalBlue, HorizontalAlignment = HorizontalAlignment.Left };
                // The link is declared inside the loop, so each button opens the address of its
                // own link.
                button.Click += (s, e) => model.World.OpenAddress(link.Action);
                panel.Children.Add(button);
            }
            Content = panel;

            _userName.Text = model.UserName ?? "";
            _password.Password = model.Password ?? "";
            _keep.IsChecked = model.KeepPassword;
            ShowError();
        }

        public static void Show(LoginV2Model model, WinForms.IWin32Window owner)
        {
            LoginV2View view = new LoginV2View(model);
            // The interop owner keeps this WPF dialog above the WinForms window and lets it centre
            // on it. An owner without a handle leaves the window centred on the screen.
            if (owner != null && owner.Handle != System.IntPtr.Zero)
            {
                new WindowInteropHelper(view).Owner = owner.Handle;
                view.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            view.ShowDialog();
        }

        private void Submit()
        {
            _model.UserName = _userName.Text;
            _model.Password = _password.Password;
            // IsChecked is a nullable bool, so the indeterminate state counts as not keeping the
            // password.
            _model.KeepPassword = _keep.IsChecked == true;
            if (_model.Submit())
            {
                // Setting DialogResult on a window shown with ShowDialog closes it, and this
                // happens only once the model has accepted.
                DialogResult = true;
            }
            else
            {
                // With a blank or all-space user name, the model's ENTER_USERNAME text (or its
                // fallback) appears here.
                ShowError();
            }
        }

        private void ShowError()
        {
            _error.Text = _model.ErrorMessage;
            // Collapsed rather than Hidden, so an empty error takes up no room above the fields.
            _error.Visibility = string.IsNullOrEmpty(_model.ErrorMessage) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
