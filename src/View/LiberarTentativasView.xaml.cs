/*
 * Shows a password prompt that checks the password through the view model's Logar and closes once
 * a result comes back. The second constructor lets the opener supply its own view model, so
 * whatever Logar leaves in that model can still be read after the window closes.
 */
using System.Windows;
using System.Windows.Threading;
using Coletor.Base;
using Coletor.MV;
using System.Windows.Controls;
using System.Windows.Input;

namespace Coletor.View
{
    public partial class LiberarTentativasView
    {
        public BaseWindow Win { get; set; }

        public LiberarTentativasViewModel viewModel
        {
            get
            {
                return (LiberarTentativasViewModel)Win.viewModel;
            }
            set
            {
                Win.viewModel = value;
            }
        }

        public LiberarTentativasView()
        {
            Win = new BaseWindow();
            InitializeComponent();
            viewModel = new LiberarTentativasViewModel();
            DataContext = viewModel;
        }

        public LiberarTentativasView(LiberarTentativasViewModel model)
        {
            Win = new BaseWindow();
            InitializeComponent();
            viewModel = model;
            DataContext = viewModel;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Validar();
        }

        private void Validar()
        {
            var res = viewModel.Logar();

            // Any null Result is reported as a wrong password, whatever the cause.
            if (res.Result != null)
                this.Close();
            else
                MessageBox.Show("Senha incorreta.");
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The password is copied into the DataContext on every change, because
            // PasswordBox.Password cannot be bound.
            if (DataContext != null)
                ((dynamic)DataContext).Password = ((PasswordBox)sender).Password;
        }

        private void pwdSenha_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter runs the same check as the button, with no guard against an empty password.
            if (e.Key == Key.Return)
            {
                this.Validar();
            }
        }
    }

}
