/*
 * Edits and saves a configuration held in the view model's ConferenciaConfig, chiefly its
 * packaging type. The view model loads the configuration when it is built and reports any load
 * error in Erro, which is shown while the window is being built. Saving copies the combo's choice
 * back into the configuration, calls Salvar, and then shows either a success note or the joined
 * error descriptions.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Coletor.Base;
using Coletor.MV;
using Coruja.Enum;

namespace Coletor.View
{

    public partial class EnderecoConfigView
    {
        public BaseWindow Win { get; set; }

        public EnderecoConfigViewModel viewModel
        {
            get
            {
                return (EnderecoConfigViewModel)Win.viewModel;
            }
            set
            {
                Win.viewModel = value;
            }
        }

        public EnderecoConfigView()
        {
            Win = new BaseWindow();
            InitializeComponent();
            viewModel = new EnderecoConfigViewModel();
            DataContext = viewModel;
            // The combo's values are the enum's short keys, so the choice is cast both ways here.
            cbxTipoEmbalagem.SelectedValue = (short)viewModel.ConferenciaConfig.TipoEmbalagem;
            if (!string.IsNullOrEmpty(viewModel.Erro))
            {
                MessageBox.Show(viewModel.Erro);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // SelectedValue is unboxed straight to short, so it must hold a boxed short. An empty
            // selection or any other numeric type throws here, before Salvar is called.
            viewModel.ConferenciaConfig.TipoEmbalagem = (TipoEmbalagemEnum)(short)cbxTipoEmbalagem.SelectedValue;
            var result = viewModel.Salvar();

            if (result.Result == true)
            {
                MessageBox.Show("Salvo com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                MessageBox.Show(string.Join(Environment.NewLine, result.Exceptions.Select(c => c.Description).ToList()), "Erro", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
    }

}
