/*
 * Asks for a barcode to be scanned or typed a second time and accepts it only when it matches the
 * previous entry held in Ultimo. On a match the trimmed code goes into Confirmado and the window
 * closes. On a mismatch the new entry becomes Ultimo and the box is cleared for another try.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Coletor.Base;
using Coletor.MV;
using System.Windows.Input;
using Utility.Extensions;

namespace Coletor.View
{

    public partial class ConfirmarProdutoView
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

        public String Ultimo { get; set; }
        public String Confirmado { get; set; }

        public ConfirmarProdutoView()
        {
            Win = new BaseWindow();
            InitializeComponent();
            viewModel = new LiberarTentativasViewModel();
            DataContext = viewModel;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ValidarAssincrono();
        }

        public void ValidarAssincrono()
        {
            // The dispatcher is captured on the calling thread before the work is handed to
            // AssincronoMetodo, so Validar can post back to the thread that owns txtConfirm.
            var dispatcher = Dispatcher.CurrentDispatcher;
            Win.AssincronoMetodo(openPopUp, () => { Validar(dispatcher); });
        }

        private void openPopUp()
        {
        }

        private void Validar(Dispatcher d)
        {
            d.BeginInvoke(new Action(() =>
            {
                string text = txtConfirm.Text;

                if (!string.IsNullOrEmpty(text) && text.ValidacaoCompleta())
                {
                    // Both sides are trimmed. With Ultimo "123" and the input " 123 ", the codes
                    // match and Confirmado becomes "123".
                    if (text.Trim() == Ultimo.Trim())
                    {
                        Confirmado = text.Trim();
                        this.Close();
                    }
                    else
                    {
                        Ultimo = text.Trim();
                        txtConfirm.Text = "";
                        MessageBox.Show("Código de barra não coincide com a última. Tente novamente.");
                    }
                }
                else
                {
                    MessageBox.Show("Código de barra inválido.");
                }
            }));
        }

        private void txtConfirm_KeyUp(object sender, KeyEventArgs e)
        {
            // Pressing Enter on an empty box does nothing. The button still runs the check and
            // reports an empty entry as invalid.
            if (e.Key == Key.Return && !string.IsNullOrEmpty(this.txtConfirm.Text))
            {
                this.ValidarAssincrono();
            }
        }
    }

}
