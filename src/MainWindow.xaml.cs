/*
 * Runs the login screen and, after a successful login, the main menu. A login starts from the
 * button or the Enter key and goes through Win.AssincronoMetodo to LoginEventDispatcher. That
 * method calls the view model's Logar and swaps the login panels for the menu. The logged-in
 * result is kept in the application resources under "Login", where other windows can reach it.
 * Exiting from the menu, or closing this window, first closes every other open window of the
 * application.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Coletor.Base;
using Coletor.MV;
using Coletor.View;
using Proxy;
using System.Configuration;

namespace Coletor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Holds the view model for this window. The viewModel property below reads and writes
        /// through it, so Win must be created before viewModel is assigned.
        /// </summary>
        public BaseWindow Win { get; set; }

        public LoginViewModel viewModel
        {
            get
            {
                return (LoginViewModel)Win.viewModel;
            }
            set
            {
                Win.viewModel = value;
            }
        }

        public MainWindow()
        {
            Win = new BaseWindow();

            InitializeComponent();

            viewModel = new LoginViewModel();

            DataContext = viewModel;

            UsuarioClient client = new UsuarioClient();
            // The label joins the local Version entry from appSettings with the version that
            // UsuarioClient.GetVersion reports, separated by a backslash. The constructor reads
            // that call's Result before the window is shown.
            lblVersion.Content = "Versão: " + ConfigurationManager.AppSettings["Version"].ToString() + " \\ " + (client.GetVersion().Result);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            PacoteView pv = new PacoteView();
            pv.Show();
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            CloseOtherWindows();
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            LoginEventAssincrono();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // WPF does not let PasswordBox.Password be data-bound, so each change is copied into
            // the DataContext. The dynamic cast resolves Password at run time.
            if (DataContext != null)
                ((dynamic)DataContext).Password = ((PasswordBox)sender).Password;
        }

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // NotExecuting keeps the Enter key from starting a second login while one is still
            // running.
            if (e.Key == Key.Return && viewModel.NotExecuting)
            {
                LoginEventAssincrono();
            }

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            CloseOtherWindows();
        }

        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {
            var config = new EnderecoConfigView();
            config.Owner = this;
            config.Show();
        }

        private void CloseOtherWindows()
        {
            // Every window of the application except this one is closed, so nothing stays open
            // after the login window goes away.
            foreach (Window item in System.Windows.Application.Current.Windows)
            {
                if (item != this)
                {
                    item.Close();
                }
            }
        }

        private void LoginEvent()
        {
            var result = viewModel.Logar();

            if (!result.HasErrors() && result.Result != null)
            {

                MenuPrincipal.Visibility = Visibility.Visible;
                loginForm.Visibility = Visibility.Hidden;
                System.Windows.Application.Current.Resources["Login"] = result.Result;


                closePopUp();
            }
            else
            {
                closePopUp();
                // The error descriptions are shown one per line.
                MessageBox.Show(string.Join(Environment.NewLine, result.Exceptions.Select(c => c.Description)));
            }
        }

        public void openPopUp()
        {
        }

        public void closePopUp()
        {
        }

        private void LoginEventDispatcher()
        {
            var result = viewModel.Logar();

            if (!result.HasErrors() && result.Result != null)
            {

                // Each visibility change is posted through the control's Dispatcher, so it runs on
                // the UI thread whichever thread runs this method. The posted calls run later, in
                // the order they were queued.
                MenuPrincipal.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MenuPrincipal.Visibility = Visibility.Visible;
                }));
                borderForm.Dispatcher.BeginInvoke(new Action(() =>
                {
                    borderForm.Visibility = Visibility.Hidden;
                }));
                loginForm.Dispatcher.BeginInvoke(new Action(() =>
                {
                    loginForm.Visibility = Visibility.Hidden;
                }));

                logedForm.Dispatcher.BeginInvoke(new Action(() =>
                {
                    logedForm.Visibility = Visibility.Visible;
                }));
                System.Windows.Application.Current.Resources["Login"] = result.Result;

                popUp.Dispatcher.BeginInvoke(new Action(() =>
                {
                    closePopUp();
                }));
            }
            else
            {
                popUp.Dispatcher.BeginInvoke(new Action(() =>
                {
                    closePopUp();
                }));
                MessageBox.Show(string.Join(Environment.NewLine, result.Exceptions.Select(c => c.Description)));
            }
        }

        private void LoginEventAssincrono()
        {
            // openPopUp is passed as the first step and LoginEventDispatcher as the work.
            // BaseWindow.AssincronoMetodo decides how each one runs and on which thread.
            Win.AssincronoMetodo(openPopUp, LoginEventDispatcher);
        }
    }
}
