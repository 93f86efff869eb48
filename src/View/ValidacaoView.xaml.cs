/*
 * Validation screen for a package: barcode scans update item counts through the view model, and
 * grid rows are coloured by comparing expected and validated quantities. The print buttons build a
 * returns report of remaining items or a complement report of excess items, each in its own report
 * window sharing this view model. Work is handed to Win.AssincronoMetodo together with a
 * preparatory delegate, and each work lambda captures the dispatcher of the calling thread so grid
 * updates, message boxes and new windows are marshalled back through Invoke. Closing the window
 * submits the package to the service and then cancels it locally.
 */
using System.Windows;
using System.Windows.Controls;
using Coletor.MV;
using System;
using System.Windows.Media;
using Coruja.Model;
using System.ComponentModel;
using System.Linq;
using Proxy;
using Coletor.Base;
using System.Configuration;
using System.Printing;

namespace Coletor.View
{
    /// <summary>
    /// Interaction logic for ValidacaoView.xaml
    /// </summary>
    public partial class ValidacaoView : Window
    {
        public BaseWindow Win { get; set; }

        public Coletor.MV.PacoteViewModel viewModel
        {
            get { return (Coletor.MV.PacoteViewModel)Win.viewModel; }
            set { Win.viewModel = value; }
        }

        /// <summary>
        /// Win is created before the view model is assigned because the viewModel setter stores it
        /// in Win.
        /// </summary>
        public ValidacaoView()
        {
            Win = new BaseWindow();
            InitializeComponent();
            viewModel = new PacoteViewModel();
            this.DataContext = viewModel;
        }

        /// <summary>
        /// Colours each row as it is generated: equal quantities are green-yellow, more validated
        /// than expected is orange-red, fewer is red; for example Qtde 5 with QtdeValidado 3 turns
        /// red.
        /// </summary>
        private void dgItens_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            ProdutoModel produto = e.Row.DataContext as ProdutoModel;
            if (produto != null)
            {
                if (produto.Qtde == produto.QtdeValidado)
                {
                    e.Row.Background = Brushes.GreenYellow;
                }
                else if (produto.Qtde < produto.QtdeValidado)
                    e.Row.Background = new SolidColorBrush(Colors.OrangeRed);
                else if (produto.Qtde > produto.QtdeValidado)
                    e.Row.Background = new SolidColorBrush(Colors.Red);

            }

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.AtualizarGridAssincrono();
        }

        private void Button_Click_SalvareFechar(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click_SalvarSemFechar(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Exit is allowed only when LiberarBotaoSair is set; otherwise the warning names whichever
        /// notes are still pending, for example both flags false gives "complementação e
        /// devolução".
        /// </summary>
        private void Button_Sair(object sender, RoutedEventArgs e)
        {
            if (viewModel.LiberarBotaoSair)
            {
                MessageBoxResult m = MessageBox.Show("Deseja sair realmente?", "Sair", MessageBoxButton.YesNo);
                if (m == MessageBoxResult.Yes)
                {
                    this.Close();
                }
            }
            else
            {
                string liberar = "";
                if (!viewModel.LiberarComplementacao)
                {
                    liberar = "complementação";
                }
                if (!viewModel.LiberarDevolucao)
                {
                    if (!string.IsNullOrEmpty(liberar)) liberar += " e ";
                    liberar += "devolução";
                }

                MessageBox.Show("Gere a nota de " + liberar + " para sair dessa tela.", "Atenção", MessageBoxButton.OK);
            }
        }

        private void Button_Minimizar(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// The flag is set before printing starts, so the exit check counts the returns note as
        /// generated as soon as the button is clicked.
        /// </summary>
        private void Button_ImprimirDevolucao(object sender, RoutedEventArgs e)
        {
            viewModel.LiberarDevolucao = true;
            this.ImprimirDevolucaoAssincrono();
        }

        private void Button_ImprimirComplementacao(object sender, RoutedEventArgs e)
        {
            viewModel.LiberarComplementacao = true;
            this.ImprimirComplementacaoAssincrono();
        }

        #region Threading Methods

        /// <summary>
        /// Errors from AtualizarPacote are joined one per line and shown through the dispatcher so
        /// the message box runs on the UI thread.
        /// </summary>
        private void AtualizarPacoteDispatcher(System.Windows.Threading.Dispatcher dispatcher)
        {

            var resp = viewModel.AtualizarPacote(dispatcher);

            if (resp.HasErrors())
            {
                dispatcher.Invoke(new Action(() =>
            {
                MessageBox.Show(String.Join(Environment.NewLine, resp.Exceptions.Select(c => c.Description).ToList()), "Erro");
            }));
            }

        }

        private void CancelarPacoteDispatcher(System.Windows.Threading.Dispatcher dispatcher)
        {
            viewModel.CancelarPacote(dispatcher);
        }

        public void AtualizarPacoteAssincrono()
        {
            var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            Win.AssincronoMetodo(this.openPopUp,
                 () => { this.AtualizarPacoteDispatcher(dispatcher); });
        }

        /// <summary>
        /// setExecuting is passed as the preparatory delegate, marking the view model as executing
        /// while the grid refresh runs.
        /// </summary>
        public void AtualizarGridAssincrono()
        {
            var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            Win.AssincronoMetodo(this.setExecuting,
                 () => { this.AtualizarGridDispatcher(dispatcher); });
        }

        public void CancelarPacoteAssincrono()
        {
            var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            Win.AssincronoMetodo(this.openPopUp,
                 () => { this.CancelarPacoteDispatcher(dispatcher); });
        }

        public void ImprimirDevolucaoAssincrono()
        {
            var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            Win.AssincronoMetodo(this.openPopUp,
                 () => { this.ImprimirDevolucao(dispatcher); });
        }

        public void ImprimirComplementacaoAssincrono()
        {
            var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            Win.AssincronoMetodo(this.openPopUp,
                 () => { this.ImprimirComplementacao(dispatcher); });
        }

        private void AtualizarGridDispatcher(System.Windows.Threading.Dispatcher dispatcher)
        {
            dispatcher.Invoke(new Action(() =>
            {
                AtualizarGrid();
            }));
        }

        /// <summary>
        /// Refreshes the grid after a scan, and must run on the UI thread because it touches row
        /// containers.
        /// </summary>
        private void AtualizarGrid()
        {
            // The scanned code is copied first because the error branches below clear CodigoBarra
            // before the pending-item lookup uses it.
            var codBarra = viewModel.CodigoBarra;

            // Each selected item is selected in the grid only to obtain its row index; the row is
            // green-yellow once nothing remains, else transparent, and the selection is then
            // cleared.
            foreach (var item in viewModel.Itens.Where(c => c.IsSelected == true))
            {
                this.dgItensValidacao.SelectedItem = item;

                DataGridRow row = (DataGridRow)dgItensValidacao.ItemContainerGenerator.ContainerFromIndex(dgItensValidacao.SelectedIndex);
                // ContainerFromIndex returns null for rows not currently realised, so those rows
                // are skipped.
                if (row != null)
                {
                    if (item.QtdeRestante == 0)
                    {
                        row.Background = Brushes.GreenYellow;
                    }
                    else
                    {
                        row.Background = Brushes.Transparent;
                    }
                }
                dgItensValidacao.SelectedIndex = -1;
            }

            // Looked up before AtualizarItens, so it reflects the item that was still short before
            // this scan; the item's code is trimmed but the scanned code is not.
            var itemPendente = viewModel.Itens.Where(c => c.CodigoBarra.Trim() == codBarra && c.QtdeValidado < c.Qtde).FirstOrDefault();

            var status = viewModel.AtualizarItens(this);

            // Status 2 means an unknown barcode and status 1 an item already at its full quantity,
            // both reported with an error beep.
            if (status == 2)
            {
                Utility.Sound.Beep.AssincronoBeep(Utility.Sound.TypeSound.Erro);
                MessageBox.Show("Codigo de barra inválido ou produto não está nesta conferência.", "Erro", MessageBoxButton.OK);
                viewModel.CodigoBarra = "";
            }
            else if (status == 1)
            {
                Utility.Sound.Beep.AssincronoBeep(Utility.Sound.TypeSound.Erro);
                MessageBox.Show("Esse produto ja possui a quantidade ideal.", "Erro", MessageBoxButton.OK);
                viewModel.CodigoBarra = "";
            }

            // The pending item is scrolled into view and marked red when the scan was rejected as
            // already full, yellow otherwise.
            if (itemPendente != null)
            {
                try
                {
                    this.dgItensValidacao.SelectedItem = itemPendente;
                    this.dgItensValidacao.ScrollIntoView(itemPendente);
                    DataGridRow row = (DataGridRow)dgItensValidacao.ItemContainerGenerator.ContainerFromIndex(dgItensValidacao.SelectedIndex);
                    if (status == 1)
                    {
                        row.Background = Brushes.Red;
                    }
                    else
                    {
                        row.Background = Brushes.Yellow;
                    }

                    dgItensValidacao.SelectedIndex = -1;
                }
                catch
                {
                }
            }
            else if (status == 1)
            {
                try
                {
                    var itemCompleto = viewModel.Itens.Where(c => c.CodigoBarra.Trim() == codBarra).FirstOrDefault();

                    this.dgItensValidacao.SelectedItem = itemCompleto;
                    this.dgItensValidacao.ScrollIntoView(itemCompleto);
                    DataGridRow row = (DataGridRow)dgItensValidacao.ItemContainerGenerator.ContainerFromIndex(dgItensValidacao.SelectedIndex);
                    row.Background = Brushes.Red;
                    dgItensValidacao.SelectedIndex = -1;
                }
                catch
                {

                }
            }
        }

        private void ImprimirDevolucao(System.Windows.Threading.Dispatcher dispatcher)
        {
            // Replaces the package items with the scanned box items still missing quantity, so the
            // report shows only these.
            viewModel.Pacote.Itens = viewModel.ItensCaixaBipados.Where(c => c.QtdeRestante > 0).ToList();

            //Coloca as caixas utilizadas no relatorio.
            if (viewModel.Pacote.Itens != null)
            {
                // Boxes and orders are listed once each, for example boxes A, A and B give "A, B".
                viewModel.Pacote.Caixa = String.Join(", ", viewModel.Pacote.Itens.Select(c => c.Caixa).Distinct().ToList());
                viewModel.Pacote.Pedidos = String.Join(", ", viewModel.Pacote.Itens.Select(c => c.Pedido).Distinct().ToList());
            }

            // The report window is created on the UI thread and shares this view model.
            dispatcher.Invoke(new Action(() =>
            {
                PackingListRestante p = new PackingListRestante();
                p.viewModel = viewModel;
                p.Show();
            }));
        }

        private void ImprimirComplementacao(System.Windows.Threading.Dispatcher dispatcher)
        {
            // Same flow as the returns report, but keeps the items scanned in excess and opens the
            // packing list window.
            viewModel.Pacote.Itens = viewModel.ItensCaixaBipados.Where(c => c.QtdeExcesso > 0).ToList();
            //Coloca as caixas utilizadas no relatorio.
            if (viewModel.Pacote.Itens != null)
            {
                viewModel.Pacote.Caixa = String.Join(", ", viewModel.Pacote.Itens.Select(c => c.Caixa).Distinct().ToList());
                viewModel.Pacote.Pedidos = String.Join(", ", viewModel.Pacote.Itens.Select(c => c.Pedido).Distinct().ToList());
            }

            dispatcher.Invoke(new Action(() =>
            {
                PackingList p = new PackingList();
                p.viewModel = viewModel;
                p.Show();
            }));
        }

        public void openPopUp()
        {
        }

        public void setExecuting()
        {
            viewModel.Executing = true;
        }
        #endregion

        /// <summary>
        /// Stamps the configured version (empty if unset) and the logged-in user's login on the
        /// package, submits it with FinalizarVendasProd, then cancels it locally; e.Cancel is never
        /// set, so the window closes even on failure.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                PacoteClient proxy = new PacoteClient();

                viewModel.Pacote.Versao = ConfigurationManager.AppSettings["Version"] != null ? ConfigurationManager.AppSettings["Version"].ToString() : "";
                viewModel.Pacote.Usuario = viewModel.UsuarioLogado != null ? viewModel.UsuarioLogado.Login : "";
                proxy.FinalizarVendasProd(viewModel.Pacote);
                viewModel.CancelarPacote(System.Windows.Threading.Dispatcher.CurrentDispatcher);
            }
            catch (Exception ex)
            {
                // Unwraps to the innermost exception so the message shows the root cause.
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                MessageBox.Show(ex.Message, "Erro", MessageBoxButton.OK);
            }
        }
    }
}
