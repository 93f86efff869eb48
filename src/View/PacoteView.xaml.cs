/*
 * Drives a packing-check screen where the operator scans a package code, opens boxes and scans
 * product barcodes against them, then saves or finalizes the check. Key and button handlers on the
 * UI thread hand work to BaseWindow.AssincronoMetodo or AssincronoMetodoSemLoad, passing delegates
 * that call into PacoteViewModel. Each entry point first captures the UI Dispatcher, and the
 * background delegates marshal every grid, dialog and focus change back through it. The view model
 * is reached only through Win, so a single PacoteViewModel instance is shared by this window, the
 * validation dialog and the packing-list report. Mode flags on that view model (IsSelected,
 * IsConferenciaCaixa, IsConferenciaProduto, IsAbrirCaixa) decide which input box gets focus and
 * how a scanned barcode is handled.
 */
using Coletor.Base;
using Coletor.Controls;
using Coletor.MV;
using Coruja.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Utility.Comunication;
using Utility.Extensions;
using Utility.Sound;

namespace Coletor.View
{
    public partial class PacoteView : Window
    {
        /// <summary>
        /// Holds the view model that the viewModel property reads and writes, and provides the
        /// asynchronous runners used by every *Assincrono method.
        /// </summary>
        public BaseWindow Win { get; set; }

        /// <summary>
        /// Reads and writes through Win, so it dereferences Win on every access. The getter casts
        /// Win.viewModel to PacoteViewModel, so another view model type assigned to Win would throw
        /// on read.
        /// </summary>
        public PacoteViewModel viewModel
        {
            get { return (PacoteViewModel)this.Win.viewModel; }
            set { this.Win.viewModel = value; }
        }

        /// <summary>
        /// Win must be created before viewModel is assigned, because the viewModel setter writes
        /// into Win.viewModel and would otherwise dereference null.
        /// </summary>
        public PacoteView()
        {
            this.Win = new BaseWindow();

            InitializeComponent();

            this.viewModel = new PacoteViewModel();

            // Bindings in the XAML resolve against the same PacoteViewModel instance that the
            // handlers below use.
            DataContext = this.viewModel;
        }  

        /// <summary>
        /// Sends every key press to the input box that fits the current mode: the barcode box once
        /// a package is selected, otherwise the package-code box. Scanner input therefore lands in
        /// the right field without the operator clicking first.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.viewModel.IsSelected)
            {
                this.CodigoBarra.Focus();
            }
            else
            {
                this.Codigo.Focus();
            }
        }

        /// <summary>
        /// Enter while the view model is not executing loads the package. Any other key, and also
        /// Enter while a load is running, copies the box text into Pacote.Codigo, so the code stays
        /// in sync key by key.
        /// </summary>
        private void Codigo_KeyUp(object sender, KeyEventArgs e)
        {            
            if (e.Key == Key.Return && this.viewModel.NotExecuting)
            {
                this.AtualizarPacoteAssincrono();               
            }
            else
            {
                this.viewModel.Pacote.Codigo = ((TextBox)sender).Text;
            }
           
        }

        /// <summary>
        /// Unlike Codigo_KeyUp, input is ignored entirely while the view model is executing: Enter
        /// does not start another scan and the text is not copied into CodigoBarra.
        /// </summary>
        private void CodigoBarra_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && this.viewModel.NotExecuting)
            {
                this.AtualizarGridAssincrono();                
            }
            else if (e.Key != Key.Return && this.viewModel.NotExecuting)
            {
                this.viewModel.CodigoBarra = ((TextBox)sender).Text;
            }
        }
        
        /// <summary>
        /// Both branches assign a background because DataGrid reuses row containers. Without the
        /// explicit white, a reused row could keep the yellow of a previously selected product.
        /// </summary>
        private void dgItens_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            ProdutoModel p = e.Row.DataContext as ProdutoModel;

            if (p != null)
            {
                if (p.IsSelected)
                {
                    e.Row.Background = Brushes.Yellow;
                }
                else
                    e.Row.Background = new SolidColorBrush(Colors.White);
                    
            }
        }

        /// <summary>
        /// A box row is green-yellow when its CaixaModel is Checked and white otherwise. The white
        /// branch resets reused containers in the same way as the product grid.
        /// </summary>
        private void dgItensCaixa_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            CaixaModel c = e.Row.DataContext as CaixaModel;

            if (c != null)
            {
                if (c.Checked)
                {
                    e.Row.Background = Brushes.GreenYellow;
                }
                else
                    e.Row.Background = new SolidColorBrush(Colors.White);

            }
        }

        /// <summary>
        /// Finishing the check asks for confirmation, with a stronger warning when any box in
        /// ItensCaixa is still unchecked. Answering No with unchecked boxes offers FlowConfCaixa
        /// instead, so the operator can go back and add the missing boxes.
        /// </summary>
        private void Button_OpenValidacao(object sender, RoutedEventArgs e)
        {
            string titulo = "Deseja finalizar conferência?";
            if (viewModel.ItensCaixa.Where(c => c.Checked == false).Count() > 0)
            {
                titulo = "Existem caixas não checadas. Deseja finalizar a conferência mesmo assim?";
            }

            MessageBoxResult result = MessageBox.Show(titulo, "Finalizar", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                this.FinalizaConferenciaAssincrono();
            }
            else
            {
                if (viewModel.ItensCaixa.Where(c => c.Checked == false).Count() > 0)
                {
                    MessageBoxResult resultAdd = MessageBox.Show("Deseja adiciona as caixas?", "Adicionar caixas", MessageBoxButton.YesNo);

                    if(resultAdd == MessageBoxResult.Yes)
                    {
                        this.viewModel.FlowConfCaixa();
                    }
                }
            }
        }

        private void Button_VerificarCaixa(object sender, RoutedEventArgs e)
        {
            // Requires a selected box and at least one scanned item with a QtdeValidado above
            // zero. The null and Count checks come first so that the Where filter never runs on a
            // null list.
            if (this.viewModel != null && this.viewModel.CaixaSelected != null && this.viewModel.ItensBipado != null && this.viewModel.ItensBipado.Count > 0 && this.viewModel.ItensBipado.Where(c => c.QtdeValidado > 0).Count() > 0)
            {
                MessageBoxResult result = MessageBox.Show("Deseja finalizar caixa?", "Finalizar", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    this.VerificarCaixaAssincrono();
                }
            }
            else
            {
                MessageBox.Show("Não existe item na caixa. Confira os produtos.", "Erro", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Does the same barcode processing as pressing Enter in the barcode box, but without the
        /// NotExecuting check.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.AtualizarGridAssincrono();
        }

        private void Button_Click_SalvarSemFechar(object sender, RoutedEventArgs e)
        {          
            this.SalvarLoteAssincrono();          
        }

        /// <summary>
        /// Asks for confirmation, then resets the package through CancelarPacoteAssincrono, which
        /// discards unsaved state.
        /// </summary>
        private void Button_Cancelar(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Deseja realmente cancelar a conferência e perder todas informações que não foram salvas?", "Sair", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                CancelarPacoteAssincrono();
            }
        }

        /// <summary>
        /// Resets only the selected box through CancelarCaixaAssincrono, which returns the screen
        /// to the box-opening step.
        /// </summary>
        private void Button_CancelarCaixa(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Deseja realmente cancelar a conferência desta caixa e perder todas informações que não foram salvas?", "Voltar para abrir caixa.", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                CancelarCaixaAssincrono();
            }
        }

        /// <summary>
        /// After confirmation the background delegate only marshals Close to the UI thread.
        /// ChangeDispatcher runs as the completion step.
        /// </summary>
        private void Button_Sair(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Conferência sendo realizada." + Environment.NewLine + " Deseja sair realmente?", "Sair", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                CancelarPacoteAssincronoESair();
            }
        }

        private void Button_Minimizar(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
       
        /// <summary>
        /// The report is built in ImprimirFaltante(Dispatcher), which also overwrites Pacote.Caixa
        /// and Pedidos before showing it.
        /// </summary>
        private void Button_Imprimir(object sender, RoutedEventArgs e)
        {
            this.ImprimirFaltanteAssincrono();
        }

        /// <summary>
        /// Dispatcher.CurrentDispatcher is read here on the UI thread, so the background work and
        /// the completion callback can marshal back to it. Read inside the delegate, it would
        /// return a dispatcher for the worker thread instead.
        /// </summary>
        public void FinalizaConferenciaAssincrono()
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            this.Win.AssincronoMetodo(openPopUp, () => FinalizarConferencia(dispatcher), () => ChangeDispatcher(dispatcher));           
        }

        /// <summary>
        /// Checks the selected box's scanned items in the background, then applies the outcome on
        /// the UI thread. Once the box's QtdeTentativas reaches 3, the screen is locked until
        /// support releases it. Fewer attempts only show the errors or a divergence message. A
        /// successful check recolors the box grid and refreshes the products.
        /// </summary>
        public void VerificarCaixaAssincrono()
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            this.Win.AssincronoMetodo(openPopUp, () => 
            {
                // VerificarCaixa runs on the worker thread. Only its result is carried into the
                // Invoke below.
                MessageResponse<bool> result = this.viewModel.VerificarCaixa();                               
                dispatcher.Invoke(new Action(() =>
                {
                    // The grid is rebound before any branch, so it shows the current scanned list
                    // even when the check fails.
                    dgItens.ItemsSource = this.viewModel.ItensBipado;                    

                    if (!result.Result)
                    {
                        // For example, a box whose QtdeTentativas is 3 takes this lock branch,
                        // while a value of 2 falls through to the message branch.
                        if (this.viewModel.CaixaSelected.QtdeTentativas >= 3)
                        {
                            // The box's current items are copied onto it before it is serialized,
                            // so the file at the LogTentativas path records what was scanned when
                            // the lock happened.
                            this.viewModel.CaixaSelected.ItensCaixa = this.viewModel.ItensCaixaSelected.ToList();
                            this.viewModel.CaixaSelected.SalvarXml(XmlExtensions.GetXmlEnderecoConfig("LogTentativas"));

                            //trava a tela                            
                            LiberarTentativasViewModel liberarTentativasViewModel = new LiberarTentativasViewModel();                            

                            // The dialog is shown again on every pass for as long as Liberado
                            // stays false (the box is not released), and the flag is read back
                            // from the dialog's own view model after each ShowDialog returns.
                            while (!liberarTentativasViewModel.Liberado)
                            {
                                liberarTentativasViewModel.Mensagem = "Contate o suporte, pois o processo foi travado pelas varias tentativas";

                                LiberarTentativasView liberarTentativasView = new LiberarTentativasView(liberarTentativasViewModel);
                                liberarTentativasView.Owner = this;
                                liberarTentativasView.ShowDialog();
                                liberarTentativasViewModel.Liberado = liberarTentativasView.viewModel.Liberado;

                            }

                            //libera a tela
                            XmlExtensions.DeleteFile(XmlExtensions.GetXmlEnderecoConfig("LogTentativas"));
                            // Runs only after the dialog loop has ended with Liberado true. The
                            // lock file is deleted first, then the box's re-check state is
                            // cleared.
                            this.viewModel.CaixaSelected.CleanReconferencia();
                        }
                        else
                        {
                            if (result.HasErrors())
                            {
                                MessageBox.Show(string.Join(", ", result.Exceptions.Select(c => c.Description)));
                            }
                            else
                            {
                                MessageBox.Show("Reconfira a caixa, pois existem itens divergentes");                            
                            }
                        }                       
                    }
                    else
                    {
                        // The box check passed, so row colors are recomputed from each box's
                        // counts and the product list is refreshed.
                        this.AtualizarCoresdgItensCaixa();
                        this.viewModel.atualizarProduto();
                    }

                    // Returns focus to the window, so the next key press is routed by
                    // Window_KeyDown.
                    this.Focus();
                }));
            }, () => ChangeDispatcher(dispatcher));          
        }

        /// <summary>
        /// Runs all of its work inside dispatcher.Invoke, because it builds and shows a WPF window.
        /// ValidacaoView gets this same view model instance, so anything the dialog changes is
        /// visible here afterwards.
        /// </summary>
        private void AbrirValidacao(Dispatcher dispatcher)
        {
            dispatcher.Invoke(new Action(() => 
            {
                // Validation data and button state are prepared on the shared view model before
                // the dialog is attached, so its bindings see them on first load.
                this.viewModel.AtualizarPacoteItensValidacao();

                ValidacaoView validacaoView = new ValidacaoView();
           
                this.viewModel.atualizarBotoesValidacao();
                validacaoView.viewModel = this.viewModel;                
                validacaoView.viewModel.AtualizarTotaisBipadosCaixas();
                validacaoView.DataContext = validacaoView.viewModel;
                validacaoView.Owner = this;

                // ShowDialog blocks until the validation window closes. Only then is the package
                // reset by CancelarPacoteAssincrono, which clears the screen for the next package.
                validacaoView.ShowDialog();   
       
                this.CancelarPacoteAssincrono();
            }));
        }

        /// <summary>
        /// Runs on the worker thread. It only saves when ValidarCaixaCheckedIsConf passes, and on a
        /// successful save it starts the validation dialog through AssincronoMetodoSemLoad, without
        /// the loading step.
        /// </summary>
        private void FinalizarConferencia(Dispatcher dispatcher)
        {
            if (this.viewModel.ValidarCaixaCheckedIsConf())
            {
                MessageResponse<bool> responseSave = this.viewModel.Salvar();

                if (responseSave.HasErrors())
                {
                    MessageBox.Show(String.Join(Environment.NewLine, responseSave.Exceptions.Select(c => c.Description)));
                }
                else
                {
                    dispatcher.Invoke(new Action(() =>
                    {
                        this.Win.AssincronoMetodoSemLoad(openPopUp, () => AbrirValidacao(dispatcher));

                        this.Focus();
                    }));
                }
            }
            else
            {
                MessageBox.Show("Existem caixas que não foram conferidos.");
                dispatcher.Invoke(new Action(() => { this.Focus(); }));
            }
        }

        /// <summary>
        /// Loads the package from Pacote.Codigo in the background and rebinds the product grid on
        /// the UI thread.
        /// </summary>
        private void AtualizarPacoteDispatcher(Dispatcher dispatcher)
        {
            MessageResponse<bool> resp = this.viewModel.AtualizarPacote(dispatcher);

            dispatcher.Invoke(new Action(() => 
            {
                this.dgItens.ItemsSource = this.viewModel.ItensBipado;

                // The UI part is done before the error check, so the grid is rebound even when the
                // load reports errors.
                closePopUp();

            }));           
            
            if (resp.HasErrors())
            {
                dispatcher.Invoke(new Action(() => 
                {
                    MessageBox.Show(String.Join(Environment.NewLine, resp.Exceptions.Select(c => c.Description).ToList()), "Erro");
                    // Clearing IsSelected after a failed load makes Window_KeyDown send the next
                    // keys back to the package-code box.
                    this.viewModel.IsSelected = false;
                }));               
            }
        }
        
        /// <summary>
        /// Cancels the package in the view model, then clears the grid binding and the selected box
        /// on the UI thread. A second runner toggles the state flags after a 600 ms pause.
        /// </summary>
        private void CancelarPacoteDispatcher(Dispatcher dispatcher)
        {

            viewModel.CancelarPacote(dispatcher);
            dispatcher.Invoke(new Action(() => 
            {

                this.dgItens.ItemsSource = this.viewModel.ItensBipado;
                this.viewModel.CaixaSelected = null;
                closePopUp();

            }));

            // This runner is separate from the caller's completion callback.
            // ChangeNotSelectedOrNotExecuting therefore runs here after the pause, in addition to
            // any ChangeDispatcher the caller passes.
            this.Win.AssincronoMetodoSemLoad(openPopUp, () => 
            {
                Thread.Sleep(600);
                dispatcher.Invoke(new Action(() => 
                {
                    this.viewModel.ChangeNotSelectedOrNotExecuting();
                }));
                
            });
        }

        /// <summary>
        /// Same sequence as CancelarPacoteDispatcher, but it calls CancelarCaixa, so only the
        /// selected box's state is dropped.
        /// </summary>
        private void CancelarCaixaDispatcher(Dispatcher dispatcher)
        {

            viewModel.CancelarCaixa(dispatcher);
            dispatcher.Invoke(new Action(() =>
            {

                this.dgItens.ItemsSource = this.viewModel.ItensBipado;
                this.viewModel.CaixaSelected = null;
                closePopUp();

            }));

            this.Win.AssincronoMetodoSemLoad(openPopUp, () =>
            {
                Thread.Sleep(600);
                dispatcher.Invoke(new Action(() =>
                {
                    this.viewModel.ChangeNotSelectedOrNotExecuting();
                }));

            });
        }

        /// <summary>
        /// The completion callback first resets the state flags and then recolors the box grid. For
        /// a package that already holds checked boxes, the colors then match their counts right
        /// after loading.
        /// </summary>
        public void AtualizarPacoteAssincrono()
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

            this.Win.AssincronoMetodo(openPopUp, () => AtualizarPacoteDispatcher(dispatcher), () => {

                ChangeDispatcher(dispatcher);
                AtualizarCoresdgItensCaixa();
            });          
           
        }

        /// <summary>
        /// Starts two runners. The first processes the scanned barcode. The second waits 2 seconds
        /// and then clears Erro, so an error text shown for a scan disappears on its own.
        /// setExecuting is the start action for both, which raises the Executing flag.
        /// </summary>
        public void AtualizarGridAssincrono()
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

            this.Win.AssincronoMetodo(setExecuting, () => AtualizarGridDispatcher(dispatcher), () => ChangeDispatcher(dispatcher));
            this.Win.AssincronoMetodoSemLoad(setExecuting, () => LimparErroDispatcher(dispatcher));
        }

        public void CancelarPacoteAssincrono()
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

            this.Win.AssincronoMetodo(openPopUp, () => CancelarPacoteDispatcher(dispatcher), () => ChangeDispatcher(dispatcher));
        }

        public void CancelarCaixaAssincrono()
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

            this.Win.AssincronoMetodo(openPopUp, () => CancelarCaixaDispatcher(dispatcher), () => ChangeDispatcher(dispatcher));
        }

        public void CancelarPacoteAssincronoESair()
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

            this.Win.AssincronoMetodo(openPopUp, () => 
            {
                dispatcher.Invoke(new Action(() => 
                {
                    this.Close();
                }));
            }, () => ChangeDispatcher(dispatcher));
        }

        public void SalvarLoteAssincrono()
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

            this.Win.AssincronoMetodo(openPopUp, () => SalvarLote(dispatcher), () => ChangeDispatcher(dispatcher));
        }

        public void ImprimirFaltanteAssincrono()
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

            this.Win.AssincronoMetodo(openPopUp, () => ImprimirFaltante(dispatcher), () => ChangeDispatcher(dispatcher));
        }

        /// <summary>
        /// Chooses how to handle a scan from the view model's mode flags, in a fixed order: box
        /// check, product check, then box opening. Flags are read on the worker thread, and every
        /// grid or dialog action is marshalled through the dispatcher.
        /// </summary>
        private void AtualizarGridDispatcher(Dispatcher dispatcher)
        {            
            dispatcher.Invoke(new Action(() => 
            {
                // Toggles the state flags before the mode flags are read below.
                this.viewModel.ChangeNotSelectedOrNotExecuting();
            }));                                   

            if (this.viewModel.IsConferenciaCaixa)
            {
                dispatcher.Invoke(new Action(() => 
                {
                    AtualizarGridCaixa();
                }));                
            }
            else if (this.viewModel.IsConferenciaProduto)
            {
                dispatcher.Invoke(new Action(() =>
                {
                    AtualizarGrid();
                }));             
            }
            else if (this.viewModel.IsAbrirCaixa)
            {
                // When every box is already checked there is nothing left to open. The scan is
                // cleared and the operator is told to finalize instead.
                if (this.viewModel.IsAllCaixaConf)
                {
                    dispatcher.Invoke(new Action(() => 
                    {
                        MessageBox.Show("Todas as caixas já foram conferidas, finalize a conferência.");
                        this.viewModel.CodigoBarra = "";
                    }));  
                }
                else
                {
                    dispatcher.Invoke(new Action(() =>
                    {
                        OpenCaixa();
                    }));
                }
            }
            else
            {
                // No mode flag is set, so the scan cannot be routed.
                dispatcher.Invoke(new Action(() => 
                {
                    MessageBox.Show("Erro na seleção de caixa");
                }));                
            }
        }       
        
        /// <summary>
        /// Runs on a worker thread, so the 2-second sleep does not block the UI. Only the
        /// assignment to Erro is marshalled.
        /// </summary>
        private void LimparErroDispatcher(Dispatcher dispatcher)
        {
            System.Threading.Thread.Sleep(2000);
            dispatcher.Invoke(new Action(() => 
            {
                this.viewModel.Erro = "";
            }));
        }

        /// <summary>
        /// Used as the completion callback of most runners. It toggles the view model's selected
        /// and executing state on the UI thread.
        /// </summary>
        private void ChangeDispatcher(Dispatcher dispatcher)
        {
            dispatcher.Invoke(new Action(() => 
            {
                this.viewModel.ChangeNotSelectedOrNotExecuting();
            }));
        }

        /// <summary>
        /// Handles a product scan. It clears the previous highlight, lets AtualizarItens apply the
        /// barcode and return a status, then scrolls to the scanned product. The barcode is
        /// captured first because status 1 and 2 clear CodigoBarra.
        /// </summary>
        private void AtualizarGrid()
        {
            string codigoBarra = this.viewModel.CodigoBarra;
            var itemSelecteds = this.viewModel.Itens.Where(c => c.IsSelected).ToList();

            // The only way to reach a row here is to select its item and ask the generator for the
            // container at SelectedIndex. A row that is not generated comes back null and is
            // skipped. The empty catch also skips items whose row cannot be reached.
            foreach (var item in itemSelecteds)
            {
                try
                {
                    this.dgItens.SelectedItem = item;
                    DataGridRow row1 = (DataGridRow)this.dgItens.ItemContainerGenerator.ContainerFromIndex(this.dgItens.SelectedIndex);
                    if (row1 != null)
                        row1.Background = Brushes.White;

                    this.dgItens.SelectedIndex = -1;
                }
                catch
                {
                }
            }

            // Status 2 is an invalid barcode: error beep, message, and the input is cleared.
            // Status 1 only clears the input. Status 0 keeps the input and moves the grid to the
            // matching product.
            int status = this.viewModel.AtualizarItens(this);

            if (status == 2)
            {
                Beep.AssincronoBeep(TypeSound.Erro);
                MessageBox.Show("Codigo de barra inválido.", "Erro", System.Windows.MessageBoxButton.OK);
                this.viewModel.CodigoBarra = "";
            }
            else if (status == 1)
            {                
                this.viewModel.CodigoBarra = "";
            }

            this.dgItens.ItemsSource = this.viewModel.ItensBipado;

            if (status == 0)
            {
                if (this.viewModel.ItensBipado != null)
                {
                    try
                    {
                        // The product's barcode is trimmed but the scanned value is not. A scan of
                        // "789" therefore matches a stored "789 ", but a scan with trailing spaces
                        // matches nothing, so FirstOrDefault returns null.
                        var item = this.viewModel.ItensBipado.Where(c => c.CodigoBarra.Trim() == codigoBarra).FirstOrDefault();
                        this.dgItens.SelectedItem = item;
                        this.dgItens.ScrollIntoView(item);
                        this.dgItens.SelectedIndex = -1;
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Handles a scan during box checking. It removes the earlier highlights, lets
        /// AtualizarCaixas apply the scan, gives audible and message feedback, and highlights the
        /// scanned box in yellow.
        /// </summary>
        private void AtualizarGridCaixa()
        {
            string codigoBarra = this.viewModel.CodigoBarra;

            if (!string.IsNullOrEmpty(codigoBarra))
            {
                // Every 'A' and 'B' character is removed, not only a prefix. For example, "A0123B"
                // becomes "0123", and that cleaned value is used both for the lookup and for the
                // error message.
                codigoBarra = codigoBarra.Replace("A", "").Replace("B", "");
            }

            var itemSelecteds = this.viewModel.ItensCaixa.Where(c => c.IsSelected).ToList();
            foreach (var item in itemSelecteds)
            {
                try
                {
                    this.dgItensCaixa.SelectedItem = item;
                    DataGridRow row1 = (DataGridRow)this.dgItensCaixa.ItemContainerGenerator.ContainerFromIndex(this.dgItensCaixa.SelectedIndex);
                    row1.Background = Brushes.White;
                    this.dgItensCaixa.SelectedIndex = -1;
                }
                catch
                {
                }
            }

            // The box is looked up before AtualizarCaixas runs, so the highlight below still uses
            // the list as it was at scan time.
            CaixaModel itemIndex = this.viewModel.ItensCaixa.Where(c => c.Codigo.Trim() == codigoBarra).FirstOrDefault();

            var response = this.viewModel.AtualizarCaixas(this);

            // A false result gives an error beep, then shows either the returned error
            // descriptions or a box-not-in-invoice message. Both outcomes clear the input, so the
            // next scan starts empty.
            if (response.Result == false)
            {
                Beep.AssincronoBeep(TypeSound.Erro);
                if (response.HasErrors())
                {
                    MessageBox.Show(String.Join(", ", response.Exceptions.Select(c => c.Description).ToList()), "Erro", System.Windows.MessageBoxButton.OK);
                }
                else
                {
                    MessageBox.Show("Caixa " + codigoBarra + " não pertence a nota.", "Erro", System.Windows.MessageBoxButton.OK);
                }                
                this.viewModel.CodigoBarra = "";
            }
            else
            {
                Beep.AssincronoBeep(TypeSound.Sucesso);
                this.viewModel.CodigoBarra = "";
            }


            // A null itemIndex means no box matched the cleaned code, so nothing is highlighted.
            if (itemIndex != null)
            {
                try
                {
                    this.dgItensCaixa.SelectedItem = itemIndex;
                    this.dgItensCaixa.ScrollIntoView(itemIndex);
                    DataGridRow row1 = (DataGridRow)this.dgItensCaixa.ItemContainerGenerator.ContainerFromIndex(this.dgItensCaixa.SelectedIndex);

                    if (row1 != null)
                        row1.Background = Brushes.Yellow;

                    this.dgItensCaixa.SelectedIndex = -1;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Opens the scanned box for product checking. It follows the same pattern as
        /// AtualizarGridCaixa, but the highlight lookup only matches boxes that are already
        /// Checked, and the product grid is rebound afterwards.
        /// </summary>
        private void OpenCaixa()
        {
            string codigoBarra = this.viewModel.CodigoBarra;

            if (!string.IsNullOrEmpty(codigoBarra))
            {
                codigoBarra = codigoBarra.Replace("A", "").Replace("B", "");
            }

            var itemSelecteds = this.viewModel.ItensCaixa.Where(c => c.IsSelected).ToList();
            // This loop has no try/catch, unlike the equivalent loops in AtualizarGrid and
            // AtualizarGridCaixa.
            foreach (var item in itemSelecteds)
            {
                this.dgItensCaixa.SelectedItem = item;
                DataGridRow row1 = (DataGridRow)this.dgItensCaixa.ItemContainerGenerator.ContainerFromIndex(this.dgItensCaixa.SelectedIndex);
                if (row1 != null)
                    row1.Background = Brushes.White;
                this.dgItensCaixa.SelectedIndex = -1;
            }

            // Also requires Checked, so a scan of a box that has not been checked yet is not
            // highlighted even if its code matches.
            CaixaModel itemIndex = this.viewModel.ItensCaixa.Where(c => c.Codigo.Trim() == codigoBarra && c.Checked == true).FirstOrDefault();
            var response = this.viewModel.OpenCaixa(this);

            if (response.Result == false)
            {
                Beep.AssincronoBeep(TypeSound.Erro);
                if (response.HasErrors())
                {
                    MessageBox.Show(String.Join(", ", response.Exceptions.Select(c => c.Description).ToList()), "Erro", System.Windows.MessageBoxButton.OK);
                }                
                else
                {
                    MessageBox.Show("Caixa " + codigoBarra + " não pertence a nota.", "Erro", System.Windows.MessageBoxButton.OK);
                }                
                this.viewModel.CodigoBarra = "";
            }
            else
            {
                Beep.AssincronoBeep(TypeSound.Sucesso);
                this.viewModel.CodigoBarra = "";
            }

            // Rebound after opening, so the product grid shows the items for the box that was just
            // opened.
            dgItens.ItemsSource = this.viewModel.ItensBipado;

			if (itemIndex != null)
			{
				try
				{
					this.dgItensCaixa.SelectedItem = itemIndex;
					this.dgItensCaixa.ScrollIntoView(itemIndex);
					DataGridRow row1 = (DataGridRow)this.dgItensCaixa.ItemContainerGenerator.ContainerFromIndex(this.dgItensCaixa.SelectedIndex);

                    if (row1 != null)
                        row1.Background = Brushes.Yellow;

                    this.dgItensCaixa.SelectedIndex = -1;
                }
				catch
				{
				}
			}            
        }

        /// <summary>
        /// Saves on the worker thread, then reports the outcome on the UI thread. On success the
        /// package is reset and the operator can reload the same box to keep checking.
        /// </summary>
        private void SalvarLote(Dispatcher dispatcher)
        {
            MessageResponse<bool> resp = this.viewModel.Salvar();

            dispatcher.Invoke(new Action(() => 
            {
                closePopUp();
            }));

            if (resp.HasErrors())
            {
                dispatcher.Invoke(new Action(() => 
                {
                    MessageBox.Show(String.Join(Environment.NewLine, resp.Exceptions.Select(c => c.Description).ToList()), "Erro");
                }));
            }
            else
            {
                dispatcher.Invoke(new Action(() => 
                {
                    // When some item has QtdeRestante above zero, for example two items with 3 and
                    // 0 remaining, the sum is 3. The message then offers the missing-items report.
                    if (this.viewModel.Itens.Sum(c => c.QtdeRestante) > 0)
                    {
                        MessageBoxResult result = MessageBox.Show("Caixa " + this.viewModel.Pacote.Caixa + " foi salvo com sucesso. Etiqueta de caixa aberta será impressa." + Environment.NewLine + "Deseja imprimir um relatório com os itens que ainda faltam ser colocado na caixa?", "Sucesso", System.Windows.MessageBoxButton.YesNo);

                        if (result == MessageBoxResult.Yes)
                        {
                            ImprimirFaltante();
                        }
                    }
                    else
                    {
                        MessageBox.Show("Caixa " + this.viewModel.Pacote.Caixa + " foi salvo com sucesso. Etiqueta de caixa aberta será impressa.", "Sucesso", System.Windows.MessageBoxButton.OK);
                    }

                    // Pacote.Caixa is copied before the reset, because CancelarPacoteDispatcher
                    // works on the package state and the code is needed to reload it.
                    string codigo = this.viewModel.Pacote.Caixa;

                    // Runs on the UI thread here, so its inner dispatcher.Invoke calls run
                    // synchronously on this thread.
                    this.CancelarPacoteDispatcher(dispatcher);

                    //caminho para permitir continuar a conferencia
                    MessageBoxResult r = MessageBox.Show("Continuar conferindo a caixa " + codigo + ".", "Conferência", System.Windows.MessageBoxButton.YesNo);

                    if (r == MessageBoxResult.Yes)
                    {
                        // Restoring Pacote.Codigo before AtualizarPacoteAssincrono makes the
                        // reload fetch the same box.
                        this.viewModel.Pacote.Codigo = codigo;                                           
                        this.AtualizarPacoteAssincrono();
                    }
                }));
            }
        }

        public void openPopUp()
        {
        }

        public void closePopUp()
        {
        }

        /// <summary>
        /// Used as the start action of the barcode runners. It raises the Executing flag on the
        /// view model.
        /// </summary>
        public void setExecuting()
        {
            this.viewModel.Executing = true;
        }

        /// <summary>
        /// Copies the current items onto Pacote and opens the missing-items report. The report is
        /// shown modeless with the same view model, so it reads the live data.
        /// </summary>
        private void ImprimirFaltante()
        {
            this.viewModel.Pacote.Itens = this.viewModel.Itens.ToList();
            
            PackingListRestante packing = new PackingListRestante();
            packing.viewModel = this.viewModel;            
            packing.Show();
        }

        /// <summary>
        /// Unlike the overload above, it also replaces Pacote.Caixa and Pacote.Pedidos with one
        /// entry per item, joined by commas. Items in boxes 1, 1 and 2 give "1, 1, 2", so
        /// duplicates are kept. The report window is created inside Invoke because it must be built
        /// on the UI thread.
        /// </summary>
        private void ImprimirFaltante(Dispatcher dispatcher)
        {
            this.viewModel.Pacote.Itens = this.viewModel.Itens.ToList();

            if (this.viewModel.Pacote.Itens != null)
            {
                this.viewModel.Pacote.Caixa = string.Join(", ", this.viewModel.Pacote.Itens.Select(c => c.Caixa).ToList());
                this.viewModel.Pacote.Pedidos = string.Join(", ", this.viewModel.Pacote.Itens.Select(c => c.Pedido).ToList());
            }


            dispatcher.Invoke(new Action(() => 
            {
                PackingListRestante packing = new PackingListRestante();
                packing.viewModel = this.viewModel;
                packing.Show();
                closePopUp();
            }));    
        }

        #region Caixa

        /// <summary>
        /// Ends the box-checking step. When CanOpenCaixa is true, it switches straight to box
        /// opening. Otherwise, any box marked Violado but not Checked blocks the step and is
        /// listed. With no such box, the operator must confirm before moving on without the
        /// unchecked boxes.
        /// </summary>
        private void Button_FinalizarCaixa(object sender, RoutedEventArgs e)
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

            if (viewModel.CanOpenCaixa)
            {
                viewModel.FlowOpenCaixa();
                MessageBox.Show("Caixas finalizadas com sucesso. Coloque agora o codigo da caixa que irá confererir.");
                this.Focus();
            }
            else
            {
                // For example, boxes marked as violated but never scanned stop the step. Their
                // codes are listed, and no confirmation is offered.
                List<CaixaModel> itensNotCheck = viewModel.ItensCaixa.Where(c => c.Violado == true && c.Checked == false).ToList();
                if (itensNotCheck.Count > 0)
                {
                    string message = "A(s) caixas listadas foram marcadas como violadas porém não foram bipadas: " + string.Join(", ", itensNotCheck.Select(c => c.Codigo).ToList());
                    MessageBox.Show(message, "Caixas Violadas", MessageBoxButton.OK);
                }
                else
                {
                    MessageBoxResult result = MessageBox.Show("Existem caixas não checadas, deseja realmente conferir os itens sem essas caixas?", "Caixas incompletas", MessageBoxButton.YesNo);
                    if (result == MessageBoxResult.Yes)
                    {
                        viewModel.FlowOpenCaixa();
                        MessageBox.Show("Caixas finalizadas com sucesso. Coloque agora o codigo da caixa que irá confererir.");
                        this.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Marshals a focus request for the window onto the UI thread.
        /// </summary>
        private void FocusWindowsPerson(Dispatcher dispatcher)
        {
            dispatcher.Invoke(new Action(() => 
            {
                this.Focus();
            }));
        }

        /// <summary>
        /// Recolors every box row from its counts. Green-yellow means checked and scanned with no
        /// excess or shortage. Red means checked and scanned with any excess or shortage. White
        /// covers everything else. For example, QtdeExcesso 0 with QtdeFalta 2 gives red.
        /// </summary>
        public void AtualizarCoresdgItensCaixa()
        {
            foreach(object row in dgItensCaixa.Items)
            {
                try
                {
                    // Items that are not CaixaModel make the cast throw, and the empty catch skips
                    // them.
                    CaixaModel item = (CaixaModel)row;
                    this.dgItensCaixa.SelectedItem = item;
                    // Scrolling each item into view makes the grid generate its row, so
                    // ContainerFromIndex can return a row to color. Without the scroll, rows
                    // outside the visible area would come back null and keep their old color.
                    this.dgItensCaixa.ScrollIntoView(item);
                    DataGridRow row1 = (DataGridRow)this.dgItensCaixa.ItemContainerGenerator.ContainerFromIndex(this.dgItensCaixa.SelectedIndex);

                    if (row1 != null)
                    {
                        if (item.Checked && item.Bipado && item.QtdeExcesso == 0 && item.QtdeFalta == 0)
                            row1.Background = Brushes.GreenYellow;
                        else if(item.Checked && item.Bipado && (item.QtdeExcesso > 0 || item.QtdeFalta > 0))
                        {
                            row1.Background = Brushes.Red;
                        }
                        else
                        {
                            row1.Background = Brushes.White;
                        }
                    }

                    // Clearing the selection after each row leaves no row visibly selected when
                    // the loop ends.
                    this.dgItensCaixa.SelectedIndex = -1;
                }
                catch
                {
                }
            }
        }

        #endregion
    }
}
