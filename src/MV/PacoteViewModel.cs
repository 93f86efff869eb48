/*
 * Runs the check of one package of products that is split into Caixa groups. The package is loaded
 * either from a locally saved open package (PacoteLocal) or from the remote PacoteClient service,
 * and a new local record is created in the second case. Itens is the single list of product lines;
 * ItensCaixa, ItensBipado, ItensCaixaSelected and ItensCaixaBipados are all derived from it, and
 * most of them are rebuilt on every read. Scanned text arrives in CodigoBarra. It is matched
 * against Caixa codes by AtualizarCaixas and OpenCaixa, and against product barcodes inside the
 * selected Caixa by AtualizarItens. Each counted scan is written back through PacoteLocal whenever
 * Pacote.IdPacoteAberto is positive. Status moves through INICIO, CONFERENCIA, ABRIR, BIPAR and
 * REBIPAR only through the Flow methods; VerificarCaixa closes or re-opens a Caixa count, and
 * Salvar sends the result to the service.
 */
using Coletor.LocalData;
using Coruja.Enum;
using Coruja.Model;
using Proxy;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Utility.Extensions;
using Utility.Sound;
using Coletor.View;

namespace Coletor.MV
{
    /// <summary>
    /// Members used here but not declared, such as notifyPropertyChanged, OnPropertyChanged,
    /// Executing and NotExecuting, come from ViewModelBase, and notifyPropertyChangedExecuting
    /// overrides a hook of that base class.
    /// </summary>
    public class PacoteViewModel : ViewModelBase
    {
        /// <summary>
        /// getEndereco compares EnderecoConfig.TipoId with this value; when they match, an address
        /// is shared by all counted lines with the same Codigo.
        /// </summary>
        const int REFERENCIA = 1;
        /// <summary>
        /// When EnderecoConfig.TipoId equals this value, getEndereco shares an address only among
        /// counted lines whose trimmed CodigoBarra matches.
        /// </summary>
        const int SKU = 2;

        /// <summary>
        /// Holds the product lines of the loaded package, one entry per product and Caixa. The same
        /// barcode can appear in several Caixa groups, and scans for barcodes outside the package
        /// add lines with Qtde 0.
        /// </summary>
        public ObservableCollection<ProdutoModel> Itens { get; set; }
        /// <summary>
        /// AtualizarPacoteItensValidacao fills this list from the service. While it is non-empty,
        /// it takes precedence over Itens when ItensCaixaBipados is computed.
        /// </summary>
        public ObservableCollection<ProdutoModel> ItensValidacao { get; set; }
        /// <summary>
        /// Each read builds a new collection of the lines that have at least one counted unit. When
        /// a Caixa is selected, the result is also limited to that Caixa, so getEndereco only
        /// reuses and numbers addresses within it. Adding to the returned collection does not
        /// change Itens.
        /// </summary>
        public ObservableCollection<ProdutoModel> ItensBipado
        {
            get
            {
                // Both codes are trimmed before they are compared, so a line with Caixa "A1 "
                // still matches a selected Codigo "A1".
                if (CaixaSelected != null)
                    return new ObservableCollection<ProdutoModel>(Itens.Where<ProdutoModel>(c => c.QtdeValidado > 0 && CaixaSelected.Codigo.Trim() == c.Caixa.Trim()).ToList());
                else
                    return new ObservableCollection<ProdutoModel>(Itens.Where<ProdutoModel>(c => c.QtdeValidado > 0).ToList());

            }
        }
        /// <summary>
        /// Returns every line of the selected Caixa, counted or not, or every line when no Caixa is
        /// selected. The elements are the same ProdutoModel instances held in Itens, so
        /// VerificarCaixa, AddItensReconferencia and CancelarItensCaixa change Itens when they
        /// write to them.
        /// </summary>
        public ObservableCollection<ProdutoModel> ItensCaixaSelected
        {
            get
            {
                if (CaixaSelected != null)
                    return new ObservableCollection<ProdutoModel>(Itens.Where<ProdutoModel>(c => CaixaSelected.Codigo.Trim() == c.Caixa.Trim()).ToList());
                else
                    return new ObservableCollection<ProdutoModel>(Itens.ToList());
            }
        }
        /// <summary>
        /// Picks its source in this order: the service's validated items when any were loaded, then
        /// the lines of every Caixa already marked Bipado, and otherwise all of Itens.
        /// AtualizarTotaisBipadosCaixas sums over the result.
        /// </summary>
        public ObservableCollection<ProdutoModel> ItensCaixaBipados
        {
            get
            {
                if (ItensValidacao != null && ItensValidacao.Count > 0)
                {


                    // Lines that share all nine key fields are merged across Caixa groups. Qtde
                    // and QtdeValidado are summed, Caixa and Pedido are blanked, and price, weight
                    // and similar fields come from the first line of the group. For example, one
                    // product in two groups with Qtde 3 and 2 and QtdeValidado 3 and 1 becomes a
                    // single line with Qtde 5 and QtdeValidado 4.
                    List<ProdutoModel> itens = ItensValidacao.GroupBy(i => new { i.ChaveNFE, i.Codigo, i.CodigoBarra, i.Cor, i.CorCodigo, i.Descricao, i.NFSaida, i.Tamanho, i.TamanhoOrder }).Select(I => new ProdutoModel
                    {
                        ChaveNFE = I.Key.ChaveNFE,
                        Caixa = "",
                        Codigo = I.Key.Codigo,
                        CodigoBarra = I.Key.CodigoBarra,
                        Cor = I.Key.Cor,
                        CorCodigo = I.Key.CorCodigo,
                        Descricao = I.Key.Descricao,
                        ItemImpressao = I.FirstOrDefault().ItemImpressao,
                        Localizacao = I.FirstOrDefault().Localizacao,
                        NFSaida = I.Key.NFSaida,
                        Pedido = "",
                        Peso = I.FirstOrDefault().Peso,
                        Preco = I.FirstOrDefault().Preco,
                        Qtde = I.Sum(c => c.Qtde),
                        QtdeEmbalagem = I.FirstOrDefault().QtdeEmbalagem,
                        QtdeValidado = I.Sum(c => c.QtdeValidado),
                        Tamanho = I.Key.Tamanho,
                        TamanhoOrder = I.Key.TamanhoOrder
                    }).ToList();
                    return new ObservableCollection<ProdutoModel>(itens);
                }
                else if (ItensCaixa != null && ItensCaixa.Count > 0)
                {
                    // Only Caixa entries already marked Bipado contribute. Their codes are trimmed
                    // here and compared with each line's trimmed Caixa below.
                    var caixas = ItensCaixa.Where(c => c.Bipado).Select(c => c.Codigo.Trim()).ToList();
                    return new ObservableCollection<ProdutoModel>(Itens.Where<ProdutoModel>(c => caixas.Contains(c.Caixa.Trim())).ToList());
                }
                else
                {
                    return new ObservableCollection<ProdutoModel>(Itens.ToList());
                }
            }
        }
        /// <summary>
        /// AtualizarCaixaItens rebuilds this list with one CaixaModel per distinct Caixa value in
        /// Itens. Checked records that the Caixa code was scanned in CONFERENCIA, and Bipado
        /// records that its items passed VerificarCaixa.
        /// </summary>
        public ObservableCollection<CaixaModel> ItensCaixa { get; set; }
        public ObservableCollection<EnderecoTipoModel> EnderecosTipos { get; set; }
        #region CONSTRUTOR

        /// <summary>
        /// Starts with empty collections so the computed properties can enumerate them at once.
        /// ConfConfig stays null until AtualizarPacote loads it, so scans that read
        /// ConfConfig.TipoEmbalagem need that call to have run first.
        /// </summary>
        public PacoteViewModel()
        {
            Itens = new ObservableCollection<ProdutoModel>();
            ItensValidacao = new ObservableCollection<ProdutoModel>();
            ItensCaixa = new ObservableCollection<CaixaModel>();
            _pacote = new PedidoModel();
            _enderecoConfig = new EnderecoConfigModel();
        }

        /// <summary>
        /// Produces the same initial state as the parameterless constructor; the methods that need
        /// a dispatcher take one as an argument.
        /// </summary>
        public PacoteViewModel(System.Windows.Threading.Dispatcher dispatcher)
        {
            Itens = new ObservableCollection<ProdutoModel>();
            ItensCaixa = new ObservableCollection<CaixaModel>();
            ItensValidacao = new ObservableCollection<ProdutoModel>();
            _pacote = new PedidoModel();
            _enderecoConfig = new EnderecoConfigModel();
        }
        #endregion

        #region PROPERTIES
        private PedidoModel _pacote;
        /// <summary>
        /// Replacing the whole object raises Pacote; changes to its members need NotifyPacote to
        /// refresh bindings.
        /// </summary>
        public PedidoModel Pacote
        {
            get { return _pacote; }
            set
            {
                _pacote = value;
                notifyPropertyChanged("Pacote");
            }
        }
        private CaixaModel _caixaSelected;
        /// <summary>
        /// Besides its own name, this setter raises IsConferenciaProduto and MensagemFlow, whose
        /// values read CaixaSelected. IsConferenciaCaixa is raised here as well.
        /// </summary>
        public CaixaModel CaixaSelected
        {
            get { return _caixaSelected; }
            set
            {
                _caixaSelected = value;
                notifyPropertyChanged("CaixaSelected");
                notifyPropertyChanged("IsConferenciaCaixa");
                notifyPropertyChanged("IsConferenciaProduto");
                notifyPropertyChanged("MensagemFlow");
            }
        }
        private CaixaStatusEnum _status;
        /// <summary>
        /// The Flow methods change the stage only through this setter, and every computed property
        /// that reads Status is raised from here so bound controls re-evaluate.
        /// </summary>
        public CaixaStatusEnum Status
        {
            get { return _status; }
            set
            {
                _status = value;
                notifyPropertyChanged("Status");
                notifyPropertyChanged("IsConferenciaCaixa");
                notifyPropertyChanged("IsConferenciaProduto");
                notifyPropertyChanged("IsConferenciaCaixaOrOpen");
                notifyPropertyChanged("MensagemFlow");
                notifyPropertyChanged("CanOpenCaixa");
                notifyPropertyChanged("CanFinalizarCaixa");
                notifyPropertyChanged("IsAllCaixaConf");
            }
        }
        /// <summary>
        /// True in the INICIO, CONFERENCIA and ABRIR stages. Like the other computed flags with an
        /// empty setter, an assigned value is discarded and the result always comes from Status.
        /// </summary>
        public bool IsConferenciaCaixaOrOpen
        {
            get
            {
                if (Status == CaixaStatusEnum.CONFERENCIA || Status == CaixaStatusEnum.INICIO || Status == CaixaStatusEnum.ABRIR)
                    return true;
                else
                    return false;
            }
            set { }
        }
        /// <summary>
        /// True only in INICIO and CONFERENCIA, the stages before any Caixa is opened.
        /// </summary>
        public bool IsConferenciaCaixa
        {
            get
            {
                if (Status == CaixaStatusEnum.CONFERENCIA || Status == CaixaStatusEnum.INICIO)
                    return true;
                else
                    return false;
            }
            set { }
        }
        /// <summary>
        /// True in BIPAR or REBIPAR, and only while a Caixa is selected, because item scans need
        /// CaixaSelected.Codigo.
        /// </summary>
        public bool IsConferenciaProduto
        {
            get
            {
                if (CaixaSelected != null && (Status == CaixaStatusEnum.BIPAR || Status == CaixaStatusEnum.REBIPAR))
                    return true;
                else
                    return false;
            }
            set { }
        }
        /// <summary>
        /// True when no Caixa is Checked without also being Bipado. It is also true for an empty
        /// ItensCaixa. ValidarCaixaCheckedIsConf computes the same condition.
        /// </summary>
        public bool IsAllCaixaConf
        {
            get { return ItensCaixa.Where(c => c.Checked && !c.Bipado).Count() == 0; }
            set { }
        }
        /// <summary>
        /// All three conditions must hold: no Caixa left unchecked, Status CONFERENCIA and nothing
        /// executing. With an empty ItensCaixa the first condition holds on its own.
        /// </summary>
        public bool CanOpenCaixa
        {
            get
            {
                return ItensCaixa.Where(c => !c.Checked).Count() == 0 && Status == CaixaStatusEnum.CONFERENCIA && NotExecuting;
            }
        }
        /// <summary>
        /// Needs at least one checked Caixa, Status CONFERENCIA and nothing executing. Status,
        /// CodigoBarra, AtualizarCaixas and the executing hook all raise this property.
        /// </summary>
        public bool CanFinalizarCaixa
        {
            get
            {
                return ItensCaixa.Where(c => c.Checked).Count() > 0 && Status == CaixaStatusEnum.CONFERENCIA && NotExecuting;
            }
        }
        public bool IsAbrirCaixa
        {
            get { return Status == CaixaStatusEnum.ABRIR; }
            set { }
        }

        private string _codigoBarra;
        /// <summary>
        /// Holds the text of the current scan. AtualizarItens, AtualizarCaixas and OpenCaixa read
        /// it trimmed and set it back to "" once the scan is handled.
        /// </summary>
        public string CodigoBarra
        {
            get { return _codigoBarra; }
            set
            {
                _codigoBarra = value;
                notifyPropertyChanged("CodigoBarra");
                notifyPropertyChanged("CanOpenCaixa");
                notifyPropertyChanged("CanFinalizarCaixa");
            }
        }

        private string _erro;
        /// <summary>
        /// Holds the latest message shown to the user. AtualizarItens sets it for invalid or
        /// unlisted barcodes, and AtualizarPacote sets it when the local package cannot be created.
        /// </summary>
        public string Erro
        {
            get { return _erro; }
            set
            {
                _erro = value;
                notifyPropertyChanged("Erro");
            }
        }

        /// <summary>
        /// Maps each stage to a prompt; BIPAR and REBIPAR add the selected Caixa code when there is
        /// one. Any value not listed, for example one left over from default initialisation, yields
        /// the default text.
        /// </summary>
        public string MensagemFlow
        {
            get
            {
                switch (Status)
                {
                    case CaixaStatusEnum.INICIO: return "Coloque a nota fiscal.";
                    case CaixaStatusEnum.CONFERENCIA: return "Confira todas as caixas.";
                    case CaixaStatusEnum.ABRIR: return "Coloque a caixa para conferir os itens.";
                    case CaixaStatusEnum.BIPAR: return CaixaSelected == null ? "Confira os itens da caixa." : "Confira os itens da caixa " + CaixaSelected.Codigo + ".";
                    case CaixaStatusEnum.REBIPAR: return CaixaSelected == null ? "Reconfira os itens da caixa." : "Reconfira os itens da caixa " + CaixaSelected.Codigo + ".";
                    default: return "Algum erro no fluxograma.";
                }
            }
        }

        private int _qtdeBipado;
        /// <summary>
        /// Counted units summed by AtualizarTotaisBipados or AtualizarTotaisBipadosCaixas.
        /// </summary>
        public int QtdeBipado
        {
            get { return _qtdeBipado; }
            set
            {
                _qtdeBipado = value;
                notifyPropertyChanged("QtdeBipado");
            }
        }

        private decimal _valorBipado;
        /// <summary>
        /// Sum of QtdeValidado times Preco, set by the same two methods.
        /// </summary>
        public decimal ValorBipado
        {
            get { return _valorBipado; }
            set
            {
                _valorBipado = value;
                notifyPropertyChanged("ValorBipado");
            }
        }
        private bool _isSelected;
        /// <summary>
        /// IsSelected and NotSelected share one field. Both setters raise all three dependent
        /// names, so views bound to either property stay in step.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                notifyPropertyChanged("IsSelected");
                notifyPropertyChanged("NotSelected");
                notifyPropertyChanged("NotSelectedOrNotExecuting");
            }
        }
        /// <summary>
        /// Assigning true stores false in the shared field. For example, NotSelected = true makes
        /// IsSelected read false.
        /// </summary>
        public bool NotSelected
        {
            get { return !_isSelected; }
            set
            {
                _isSelected = !value;
                notifyPropertyChanged("IsSelected");
                notifyPropertyChanged("NotSelected");
                notifyPropertyChanged("NotSelectedOrNotExecuting");
            }
        }

        private bool _liberarComplementacao = false;
        /// <summary>
        /// atualizarBotoesValidacao sets this to true only when the package has no excess quantity.
        /// </summary>
        public bool LiberarComplementacao
        {
            get { return _liberarComplementacao; }
            set
            {
                _liberarComplementacao = value;

                notifyPropertyChanged("LiberarComplementacao");
                notifyPropertyChanged("LiberarBotaoSair");
            }
        }

        private bool _liberarDevolucao = false;
        /// <summary>
        /// atualizarBotoesValidacao sets this to true only when the package has no missing
        /// quantity.
        /// </summary>
        public bool LiberarDevolucao
        {
            get { return _liberarDevolucao; }
            set
            {
                _liberarDevolucao = value;

                notifyPropertyChanged("LiberarDevolucao");
                notifyPropertyChanged("LiberarBotaoSair");
            }
        }

        /// <summary>
        /// True only when both LiberarDevolucao and LiberarComplementacao are true; both of their
        /// setters raise this property.
        /// </summary>
        public bool LiberarBotaoSair
        {
            get { return _liberarDevolucao && _liberarComplementacao; }
            set { }
        }

        /// <summary>
        /// True when the shared selection field is false or when Executing is true.
        /// </summary>
        public bool NotSelectedOrNotExecuting
        {
            get { return NotSelected || Executing; }
        }
        /// <summary>
        /// notifyPropertyChangedExecuting does not raise NotSelectedOrNotExecuting, so callers use
        /// this method to refresh it after the executing state changes.
        /// </summary>
        public void ChangeNotSelectedOrNotExecuting()
        {
            notifyPropertyChanged("NotSelectedOrNotExecuting");
        }

        private EnderecoTipoModel _enderecoTipoSelected;
        public EnderecoTipoModel EnderecoTipoSelected
        {
            get { return _enderecoTipoSelected; }
            set
            {
                _enderecoTipoSelected = value;
                OnPropertyChanged("EnderecoTipoSelected");
            }
        }


        private EnderecoConfigModel _enderecoConfig;
        /// <summary>
        /// QtdeEnd caps the address numbers that getEndereco hands out, and TipoId chooses how
        /// addresses are shared. AtualizarPacote replaces this value with the locally stored
        /// configuration when one exists.
        /// </summary>
        public EnderecoConfigModel EnderecoConfig
        {
            get { return _enderecoConfig; }
            set
            {
                _enderecoConfig = value;
                OnPropertyChanged("EnderecoConfig");
            }
        }
        
        
        private ConferenciaConfigModel _confConfig;
        /// <summary>
        /// TipoEmbalagem decides whether a scan adds 1 or the line's QtdeEmbalagem, and whether
        /// atualizarProduto scales counts. AtualizarPacote loads it from XML.
        /// </summary>
        public ConferenciaConfigModel ConfConfig
        {
            get { return _confConfig; }
            set
            {
                _confConfig = value;
                notifyPropertyChanged("ConfConfig");
            }
        }


        #endregion

        #region CONFIGURACAO
        /// <summary>
        /// Raises Pacote for callers that changed members of the current Pacote in place, which the
        /// setter cannot detect.
        /// </summary>
        public void NotifyPacote() { notifyPropertyChanged("Pacote"); }
        /// <summary>
        /// Itens is an auto-property that raises no event itself; this lets callers announce a
        /// change of the reference or its contents.
        /// </summary>
        public void NotifyItens() { notifyPropertyChanged("Itens"); }
        /// <summary>
        /// Overrides the base class hook. It refreshes CanOpenCaixa and CanFinalizarCaixa, which
        /// both read NotExecuting, as well as IsAllCaixaConf.
        /// </summary>
        protected override void notifyPropertyChangedExecuting()
        {
            notifyPropertyChanged("CanOpenCaixa");
            notifyPropertyChanged("CanFinalizarCaixa");
            notifyPropertyChanged("IsAllCaixaConf");
        }

        #endregion

        #region INICIO
        /// <summary>
        /// Loads the package whose key is in Pacote.Codigo. If a local open package with items
        /// exists for that key and user, it is resumed. Otherwise the service is asked for the
        /// package and its items, and a local record is created so later scans can be saved. Each
        /// change to bound collections or the flow runs through dispatcher.Invoke, so this method
        /// can be called off the UI thread. Callers should read Exceptions, because Result is
        /// assigned only in the catch block.
        /// </summary>
        public Utility.Comunication.MessageResponse<bool> AtualizarPacote(Dispatcher dispatcher)
        {
            Utility.Comunication.MessageResponse<bool> response = new Utility.Comunication.MessageResponse<bool>();

            try
            {
                ConfConfig = new ConferenciaConfigModel();
                // A fresh instance is passed to AbrirXml together with the path from
                // GetXmlConferenciaConfig, and the returned object replaces it.
                ConfConfig = Utility.Extensions.XmlExtensions.AbrirXml<ConferenciaConfigModel>(ConfConfig, Utility.Extensions.XmlExtensions.GetXmlConferenciaConfig());
                                
                IsSelected = true;
                // The flow enters CONFERENCIA before anything is loaded; AtualizarCaixaItens may
                // move it on once items arrive.
                dispatcher.Invoke(new Action(() => { FlowConfCaixa(); }));

                PacoteLocal local = new PacoteLocal();
                // The local lookup uses Pacote.Codigo for both Codigo and NFSaida, together with
                // the logged-in user's login.
                Utility.Comunication.MessageResponse<PacoteLocalModel> respLocal = local.GetPacote(new PacoteLocalModel() { Codigo = Pacote.Codigo, NFSaida = Pacote.Codigo, Usuario = UsuarioLogado.Login });
                Utility.Comunication.MessageResponse<EnderecoConfigModel> respEndConfig = local.GetEnderecoConfig();
                // When no configuration is stored locally, the EnderecoConfig created in the
                // constructor is kept.
                if (respEndConfig.Result != null)
                {
                    EnderecoConfig = respEndConfig.Result;                    
                }
                // A positive Id means an open package was saved locally earlier. If that package
                // has no items, neither branch loads anything and Itens is left as it was.
                if (respLocal.Result != null && respLocal.Result.Id > 0)
                {

                    Utility.Comunication.MessageResponse<List<PacoteItemLocalModel>> respLI =
                        local.GetPacoteAbertoItens(new PacoteItemLocalModel() { PacoteId = respLocal.Result.Id, NF_Saida = respLocal.Result.NFSaida });
                    if (respLI.Result != null && respLI.Result.Count > 0)
                    {
                        PacoteLocalModel pcLocal = respLocal.Result;
                        Pacote = new PedidoModel();
                        Pacote.Caixa = pcLocal.Caixa;
                        Pacote.Cliente = pcLocal.Cliente;
                        // The local record has only one client field, so it fills both Cliente and
                        // ClienteEntrega.
                        Pacote.ClienteEntrega = pcLocal.Cliente;
                        Pacote.Codigo = pcLocal.Codigo;
                        Pacote.NFSaida = pcLocal.NFSaida;
                        Pacote.Filial = pcLocal.Filial;
                        // Restoring the local Id lets every later scan be saved back into this
                        // same local package.
                        Pacote.IdPacoteAberto = pcLocal.Id;
                        Pacote.Moeda = pcLocal.Moeda;
                        Pacote.TabelaPrecoCodigo = pcLocal.TabelaPreco;
                        Pacote.TabelaPreco = pcLocal.TabelaPrecoDesc;
                        Pacote.Transportadora = pcLocal.Transportadora;
                        
                        dispatcher.Invoke(new Action(() =>
                        {
                            // Itens is rebuilt from the saved rows. PreencherFlags runs before the
                            // Checked, Bipado and Violado flags are copied, so each ProdutoModel
                            // gets the saved Caixa state.
                            Itens.Clear();
                            foreach (PacoteItemLocalModel itemLocal in respLI.Result)
                            {
                                itemLocal.PreencherFlags();
                                ProdutoModel prod = new ProdutoModel();
                                prod.Caixa = itemLocal.Caixa;
                                prod.Codigo = itemLocal.Produto;
                                prod.CodigoBarra = itemLocal.CodigoBarra;
                                prod.Cor = itemLocal.CorDesc;
                                prod.CorCodigo = itemLocal.Cor;
                                prod.Descricao = itemLocal.ProdutoDesc;
                                prod.NFSaida = itemLocal.NF_Saida;
                                prod.Pedido = itemLocal.Pedido;
                                prod.Qtde = itemLocal.Qtde;
                                prod.QtdeEmbalagem = itemLocal.QtdeEmbalagem;
                                prod.QtdeValidado = itemLocal.QtdeValidado;
                                prod.Tamanho = itemLocal.TamanhoDesc;
                                prod.TamanhoOrder = itemLocal.Tamanho;
                                prod.Preco = itemLocal.Preco;
                                prod.Endereco = itemLocal.Endereco;
                                prod.ItemImpressao = itemLocal.ItemImpressao;
                                prod.IsChecked = itemLocal.Checked;
                                prod.IsConferido = itemLocal.Bipado;
                                prod.IsViolado = itemLocal.Violado;
                                Itens.Add(prod);
                            }
                            // Totals come first, then the Caixa rebuild, which picks the Status
                            // that matches the restored Checked and Bipado flags.
                            AtualizarTotaisBipados();
                            AtualizarCaixaItens();
                        }));
                    }
                }
                else
                {
                    // The original Tipo is saved so it can be restored if the service does not
                    // find the package.
                    int tipoPacoteOriginal = Pacote.Tipo;
                    PacoteClient prox = new PacoteClient();
                    // For users who are not administrators, the request carries the user's Cnpj in
                    // Usuario.
                    if (!UsuarioLogado.IsAdmin)
                        Pacote.Usuario = UsuarioLogado.Cnpj;
                    Utility.Comunication.MessageResponse<PedidoModel> resp = prox.GetPedidoRomaneio(Pacote);
                    if (!resp.HasErrors() && resp.Result != null)
                    {
                        // The service result replaces Pacote, so any local Id already held is
                        // carried over to the new object.
                        resp.Result.IdPacoteAberto = Pacote.IdPacoteAberto;
                        // When Tipo is 2, the package code is kept as the Caixa, and Tipo survives
                        // into the item request below; it is reset to 0 only after that request.
                        if (Pacote.Tipo == 2)
                        {
                            resp.Result.Caixa = Pacote.Codigo;
                            resp.Result.Tipo = Pacote.Tipo;
                        }
                        Pacote = resp.Result;
                        var respItens = prox.GetItensPedidoRomaneio(Pacote);
                        Pacote.Tipo = 0;
                        dispatcher.Invoke(new Action(() =>
                        {
                            Itens.Clear();
                            if (respItens.Result != null)
                            {
                                // Lines are added in Codigo, then Cor, then TamanhoOrder order, so
                                // lines of the same product sit together.
                                foreach (ProdutoModel prod in respItens.Result
                                    .OrderBy(c => c.Codigo).ThenBy(c => c.Cor).ThenBy(c => c.TamanhoOrder))
                                {
                                    Itens.Add(prod);
                                }
                                IsSelected = true;
                                Status = CaixaStatusEnum.CONFERENCIA;
                                Pacote.Codigo = resp.Result.Codigo;
                            }
                        }));
                        // If the item request fails, its errors are returned and the flow goes
                        // back to INICIO with an empty code, even though the package header was
                        // found.
                        if (respItens.HasErrors())
                        {
                            response.Exceptions.AddRange(respItens.Exceptions);
                            dispatcher.Invoke(new Action(() =>
                            {
                                Pacote.Codigo = "";
                                FlowInicio();
                            }));
                        }
                        else
                        {
                            dispatcher.Invoke(new Action(() =>
                            {
                                AtualizarTotaisBipados();
                                AtualizarCaixaItens();
                            }));
                           
                            // A local package is created only when none is linked yet. Every line
                            // is saved under the new Id before the Id is published to Pacote on
                            // the UI thread.
                            if (Pacote.IdPacoteAberto <= 0)
                            {
                                var pctResponse = local.CriarPacote(
                                    new PacoteLocalModel()
                                    {
                                        Caixa = Pacote.Caixa != null ? Pacote.Caixa : "",
                                        NFSaida = Pacote.NFSaida,
                                        Usuario = UsuarioLogado.Login,
                                        Codigo = Pacote.Codigo,
                                        Cliente = Pacote.Cliente,
                                        Filial = Pacote.Filial,
                                        Moeda = Pacote.Moeda,
                                        TabelaPreco = Pacote.TabelaPrecoCodigo,
                                        TabelaPrecoDesc = Pacote.TabelaPreco,
                                        Transportadora = Pacote.Transportadora
                                    });
                                // Only a successful creation with a positive Id saves the items
                                // and links the package. A response without errors but without a
                                // usable Id does neither.
                                if (!pctResponse.HasErrors() && pctResponse.Result != null && pctResponse.Result.Id > 0)
                                {
                                    foreach (ProdutoModel item in Itens)
                                    {
                                        PacoteItemLocalModel novoItem = new PacoteItemLocalModel();
                                        novoItem.Caixa = item.Caixa;
                                        novoItem.Cor = item.CorCodigo;
                                        novoItem.NF_Saida = item.NFSaida;
                                        novoItem.PacoteId = pctResponse.Result.Id;
                                        novoItem.Pedido = item.Pedido;
                                        novoItem.Produto = item.Codigo;
                                        novoItem.QtdeValidado = item.QtdeValidado;
                                        novoItem.Qtde = item.Qtde;
                                        novoItem.CorDesc = item.Cor;
                                        novoItem.ProdutoDesc = item.Descricao;
                                        novoItem.QtdeEmbalagem = item.QtdeEmbalagem;
                                        novoItem.Tamanho = item.TamanhoOrder;
                                        novoItem.TamanhoDesc = item.Tamanho;
                                        novoItem.CodigoBarra = item.CodigoBarra;
                                        novoItem.Preco = item.Preco;
                                        novoItem.ItemImpressao = item.ItemImpressao;
                                        // Lines are saved here without Checked, Bipado, Violado or
                                        // Endereco values. Later calls to salvarItemLocal and
                                        // AlteraStatusCaixa send those fields.
                                        local.SalvarItem(novoItem);
                                    }
                                    dispatcher.Invoke(new Action(() =>
                                    {
                                        Pacote.IdPacoteAberto = pctResponse.Result.Id;
                                    }));
                                }
                                // A failure to create the local package is reported only through
                                // Erro. The returned response stays free of errors, and scans will
                                // not be saved locally because IdPacoteAberto stays at or below
                                // zero.
                                if (pctResponse.HasErrors())
                                {
                                    Erro = string.Join(", ", pctResponse.Exceptions.Select(c => c.Description));
                                }
                            }
                        }
                    }
                    else
                    {

                        // Covers both a service error and a missing result; the service's own
                        // errors come before the not-found message.
                        response.Exceptions.AddRange(resp.Exceptions);
                        response.Exceptions.Add(new Utility.Comunication.MessageResponseException("Nota Fiscal não encontrado.", Utility.Comunication.ResponseKind.ERROR));
                        dispatcher.Invoke(new Action(() =>
                        {
                            Pacote.Codigo = "";
                            Pacote.Tipo = tipoPacoteOriginal;
                            FlowInicio();
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                // The catch block runs on the calling thread and clears the code and selection
                // directly, without going through the dispatcher.
                response.Exceptions.Add(new Utility.Comunication.MessageResponseException(ex.Message, Utility.Comunication.ResponseKind.ERROR));
                response.Result = false;
                Pacote.Codigo = "";
                IsSelected = false;
            }
            return response;
        }


        /// <summary>
        /// Replaces ItensValidacao with the items the service reports as already validated for
        /// Pacote, sorted like Itens. It then rebuilds ItensCaixa from Itens, which can change
        /// Status and CaixaSelected. No dispatcher is used, so this is meant for the UI thread.
        /// </summary>
        public Utility.Comunication.MessageResponse<bool> AtualizarPacoteItensValidacao()
        {
            Utility.Comunication.MessageResponse<bool> response = new Utility.Comunication.MessageResponse<bool>();

            try
            {                
                PacoteClient prox = new PacoteClient();
                var respItens = prox.GetItensPedidoRomaneioBipados(Pacote);
                ItensValidacao.Clear();
                if (respItens.Result != null)
                {
                    foreach (ProdutoModel prod in respItens.Result
                        .OrderBy(c => c.Codigo).ThenBy(c => c.Cor).ThenBy(c => c.TamanhoOrder))
                    {
                        ItensValidacao.Add(prod);
                    }
                }
                AtualizarCaixaItens();
            }
            catch (Exception ex)
            {
                response.Exceptions.Add(new Utility.Comunication.MessageResponseException(ex.Message, Utility.Comunication.ResponseKind.ERROR));
                response.Result = false;
            }
            return response;
        }

        /// <summary>
        /// Counts one scan against the selected Caixa. An exact barcode match in that Caixa is
        /// counted directly. A barcode that passes ValidacaoCompleta but is unknown anywhere in
        /// Itens must first be confirmed in a dialog. A valid barcode that is not listed for this
        /// Caixa is added as a new line with Qtde 0. Both flags are set together on every path that
        /// sets them, so the result is 0 when a unit was counted and 2 otherwise, including for an
        /// empty or invalid scan.
        /// </summary>
        public Int32 AtualizarItens(Window window = null)
        {
            bool hasError = false;
            bool hasBipe = false;
            // The previously selected line is remembered now and deselected at the end, but only
            // if the counted barcode differs from its own.
            ProdutoModel selected = Itens.Where(c => c.IsSelected).FirstOrDefault();
            // Only the first line flagged as an error is cleared, so the flag from the previous
            // scan does not carry over.
            ProdutoModel erro = Itens.Where(c => c.IsErro).FirstOrDefault();

            if (erro != null)
            {
                erro.IsErro = false;
            }

            if (!string.IsNullOrEmpty(CodigoBarra))
            {

                string codigoBarraTemp = CodigoBarra.Trim();
                // A non-empty CodigoBarra requires CaixaSelected to be set, since its code limits
                // the match.
                string caixa = CaixaSelected.Codigo.Trim();
                // The first attempt only matches lines of the selected Caixa whose trimmed barcode
                // equals the scan exactly.
                AtualizarItemCaixa(window, ref hasError, ref hasBipe, codigoBarraTemp, caixa);
                if (!hasError && !hasBipe)
                {
                    if (TextExtension.ValidacaoCompleta(codigoBarraTemp))
                    {
                        bool confirmarProduto = false;
                        // This search covers every Caixa and ignores lines without a product
                        // Codigo, such as lines added earlier for unknown barcodes.
                        ProdutoModel itemExistente = Itens.Where(c => c.CodigoBarra.Trim() == codigoBarraTemp.Trim() && !string.IsNullOrEmpty(c.Codigo)).FirstOrDefault();

                        if (itemExistente == null)
                        {                            
                            string retornoConfirmar = null;

                            // The dialog is shown again until it returns a non-empty Confirmado.
                            // The confirmed text then replaces the scanned code for the rest of
                            // this method.
                            while (retornoConfirmar == null)
                            {
                                ConfirmarProdutoView confirmar = new ConfirmarProdutoView();
                                confirmar.Ultimo = codigoBarraTemp.Trim();
                                confirmar.Owner = window;
                                confirmar.ShowDialog();

                                if (!string.IsNullOrEmpty(confirmar.Confirmado) )
                                {
                                    retornoConfirmar = confirmar.Confirmado;                                    
                                }
                            }
                           
                           
                            codigoBarraTemp = retornoConfirmar.Trim();
                            confirmarProduto = true;
                        }

                        // When the confirmed code belongs to a line of this Caixa, that line is
                        // counted. Otherwise a line is added, copying product details from any
                        // other Caixa that holds the same barcode.
                        if (confirmarProduto && Itens.Where(c => c.CodigoBarra.Trim() == codigoBarraTemp && c.Caixa.Trim() == caixa).Count() > 0)
                        {
                            AtualizarItemCaixa(window, ref hasError, ref hasBipe, codigoBarraTemp, caixa);
                        }
                        else
                        {
                            itemExistente = Itens.Where(c => c.CodigoBarra.Trim() == codigoBarraTemp.Trim() && !string.IsNullOrEmpty(c.Codigo)).FirstOrDefault();
                            // The added line has Qtde 0 and QtdeEmbalagem 1. CancelarCaixa later
                            // removes lines of the Caixa that have Qtde 0.
                            ProdutoModel itemNovo = new ProdutoModel();
                            itemNovo.CodigoBarra = codigoBarraTemp;
                            itemNovo.Caixa = caixa;
                            itemNovo.ChaveNFE = Pacote.Codigo;
                            itemNovo.Codigo = itemExistente == null ? "" : itemExistente.Codigo;
                            itemNovo.Cor = itemExistente == null ? "" : itemExistente.Cor;
                            itemNovo.CorCodigo = itemExistente == null ? "" : itemExistente.CorCodigo;
                            itemNovo.Descricao = itemExistente == null ? "Produto não cadastrado." : itemExistente.Descricao;
                            itemNovo.Grade = itemExistente == null ? "" : itemExistente.Grade;
                            itemNovo.ItemImpressao = itemExistente == null ? "----" : itemExistente.ItemImpressao;
                            itemNovo.NFSaida = Pacote.NFSaida;
                            itemNovo.Pedido = "";
                            itemNovo.Peso = 0;
                            itemNovo.Preco = 0;
                            itemNovo.Qtde = 0;
                            itemNovo.QtdeEmbalagem = 1;
                            itemNovo.Tamanho = itemExistente == null ? "" : itemExistente.Tamanho;
                            itemNovo.TamanhoOrder = itemExistente == null ? 0 : itemExistente.TamanhoOrder;
                            itemNovo.IsSelected = true;
                            Itens.Add(itemNovo);

                            Erro = "Produto não participante da nota fiscal – Atenção a quantidade de múltiplo.";
                            // Because QtdeEmbalagem was just set to 1, each such scan adds exactly
                            // one unit whatever ConfConfig.TipoEmbalagem says. atualizarProduto
                            // can scale the count later in Salvar.
                            Int32 qtdeValidado = itemNovo.QtdeValidado + (itemNovo.QtdeEmbalagem > 0 ? itemNovo.QtdeEmbalagem : 1);


                            Beep.AssincronoBeep(TypeSound.PRODUTO);
                            // The address is resolved before the count is stored. A null result
                            // keeps the line's current Endereco, which is null for a new line.
                            string enderecoTemp = getEndereco(itemNovo, window);
                            if (enderecoTemp != null)
                            {
                                itemNovo.Endereco = enderecoTemp;
                            }
                            itemNovo.QtdeValidado = qtdeValidado;
                            CodigoBarra = "";
                            hasBipe = true;
                            if (Pacote.IdPacoteAberto > 0)
                            {
                                salvarItemLocal(itemNovo, Pacote.IdPacoteAberto);
                            }
                            // hasError is set together with hasBipe, so the code is cleared below
                            // and the return value is 0.
                            hasError = true;
                        }

                    }
                    else
                    {
                        Erro = "Codigo de barra inválido.";
                    }
                }

                if (hasBipe)
                {
                    if (selected != null)
                    {
                        // The earlier selection is cleared only when a different barcode was
                        // counted, so repeated scans of one product keep it highlighted.
                        if (selected.CodigoBarra.Trim() != codigoBarraTemp)
                            selected.IsSelected = false;
                    }
                }
            }

            if (hasError)
            {
                CodigoBarra = "";
            }

            // Totals are recomputed on every call, even when nothing was counted.
            AtualizarTotaisBipados();

            return hasBipe ? 0 : hasError ? 1 : 2;
        }

        /// <summary>
        /// Counts at most one line: the first line of the given Caixa whose trimmed barcode equals
        /// codigoBarraTemp. If hasBipe is already true, nothing happens, so the second call in
        /// AtualizarItens is safe after a count. The increment is 1, or the line's QtdeEmbalagem
        /// when TipoEmbalagem is CAIXA and that value is positive. For example, a QtdeEmbalagem of
        /// 6 takes QtdeValidado from 12 to 18.
        /// </summary>
        private void AtualizarItemCaixa(Window window, ref bool hasError, ref bool hasBipe, string codigoBarraTemp, string caixa)
        {
            foreach (var item in Itens.Where(c => c.CodigoBarra.Trim() == codigoBarraTemp && c.Caixa.Trim() == caixa))
            {
                if (!hasBipe)
                {
                    int qtde_embalagem = 1;
                    if (ConfConfig.TipoEmbalagem == TipoEmbalagemEnum.CAIXA && item.QtdeEmbalagem > 0)
                    {
                        qtde_embalagem = item.QtdeEmbalagem;
                    }
                    item.IsSelected = true;
                    Int32 qtdeValidado = item.QtdeValidado + qtde_embalagem;
                    Beep.AssincronoBeep(TypeSound.PRODUTO);
                    // getEndereco runs before QtdeValidado changes, so a line still at zero is not
                    // yet in ItensBipado when the search for a shared address runs.
                    string enderecoTemp = getEndereco(item, window);
                    if (enderecoTemp != null)
                    {
                        item.Endereco = enderecoTemp;
                    }
                    item.QtdeValidado = qtdeValidado;
                    CodigoBarra = "";
                    hasBipe = true;
                    // The line is written to local storage with all its fields only when the
                    // package has a local Id.
                    if (Pacote.IdPacoteAberto > 0)
                    {
                        salvarItemLocal(item, Pacote.IdPacoteAberto);
                    }
                    hasError = true;
                    if (hasBipe)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the scanned Caixa as Checked during CONFERENCIA, sets IsChecked on all its lines
        /// and saves the new state locally. Scanning an already checked Caixa adds an error
        /// instead. An unknown code gives Result false with no error. CodigoBarra is always
        /// cleared, and any Caixa selection highlight is removed first.
        /// </summary>
        public Utility.Comunication.MessageResponse<bool> AtualizarCaixas(Window window = null)
        {
            Utility.Comunication.MessageResponse<bool> response = new Utility.Comunication.MessageResponse<bool>();
            CaixaModel selected = ItensCaixa.Where(c => c.IsSelected).FirstOrDefault();
            bool hasCode = false;

            if (selected != null)
            {
                selected.IsSelected = false;
            }

            if (!string.IsNullOrEmpty(CodigoBarra))
            {
                string codigoBarraTemp = CodigoBarra.Trim();

                foreach (var item in ItensCaixa.Where(c => c.Codigo.Trim() == codigoBarraTemp))
                {
                    if (item.Checked)
                    {
                        response.Exceptions.Add(new Utility.Comunication.MessageResponseException("Caixa já foi checado.", Utility.Comunication.ResponseKind.ERROR));
                    }
                    else
                    {
                        item.Checked = true;
                        hasCode = true;
                        ProdutoModel itemProdutoModel = null;
                        // Every line of the Caixa gets IsChecked. The last one found is kept as
                        // the row that carries the Caixa state to AlteraStatusCaixa.
                        foreach (var produtoModel in Itens.Where(c => c.Caixa.Trim() == codigoBarraTemp))
                        {
                            produtoModel.IsChecked = true;
                            itemProdutoModel = produtoModel;
                        }
                        if (itemProdutoModel != null)
                        {
                            AlteraStatusCaixa(itemProdutoModel, Pacote.IdPacoteAberto);
                        }
                    }
                }
            }

            CodigoBarra = "";

            notifyPropertyChanged("CanOpenCaixa");
            notifyPropertyChanged("CanFinalizarCaixa");

            response.Result = hasCode;

            return response;
        }

        /// <summary>
        /// Opens a Caixa for item counting: the scanned code must belong to a Checked Caixa that is
        /// not yet Bipado, which then becomes CaixaSelected and moves the flow to BIPAR. A code for
        /// an unchecked or unknown Caixa gives Result false with no error.
        /// </summary>
        public Utility.Comunication.MessageResponse<bool> OpenCaixa(Window window = null)
        {
            Utility.Comunication.MessageResponse<bool> response = new Utility.Comunication.MessageResponse<bool>();
            CaixaModel selected = ItensCaixa.Where(c => c.IsSelected).FirstOrDefault();
            bool hasCode = false;

            if (selected != null)
            {
                selected.IsSelected = false;
            }

            if (!string.IsNullOrEmpty(CodigoBarra))
            {
                string codigoBarraTemp = CodigoBarra.Trim();

                foreach (var item in ItensCaixa.Where(c => c.Codigo.Trim() == codigoBarraTemp && c.Checked))
                {
                    if (item.Bipado)
                    {
                        response.Exceptions.Add(new Utility.Comunication.MessageResponseException("Caixa já foi conferida."));
                    }
                    else
                    {
                        item.IsSelected = true;
                        CaixaSelected = item;
                        hasCode = true;
                        FlowConfItens();
                    }
                }
            }

            CodigoBarra = "";
            response.Result = hasCode;
            return response;
        }

        /// <summary>
        /// Counts a scan against the first matching barcode in any Caixa, not only the selected
        /// one. The previous selection is cleared before the match. An unmatched code is added as a
        /// new line with an empty Caixa, but only if it passes ValidacaoEAN13 and starts with the
        /// given prefix. As in AtualizarItens, the result is 0 when counted and 2 otherwise.
        /// </summary>
        public Int32 AtualizarItensOLD2(Window window = null)
        {
            bool hasError = false;
            bool hasBipe = false;
            ProdutoModel selected = Itens.Where(c => c.IsSelected).FirstOrDefault();
            ProdutoModel erro = Itens.Where(c => c.IsErro).FirstOrDefault();

            if (selected != null)
            {
                selected.IsSelected = false;
            }

            if (erro != null)
            {
                erro.IsErro = false;
            }

           

            if (!string.IsNullOrEmpty(CodigoBarra))
            {
                string codigoBarraTemp = CodigoBarra.Trim();
                foreach (var item in Itens.Where(c => c.CodigoBarra.Trim() == codigoBarraTemp))
                {
                    if (!hasBipe)
                    {
                        int qtde_embalagem = 1;
                        if (ConfConfig.TipoEmbalagem == TipoEmbalagemEnum.CAIXA && item.QtdeEmbalagem>0)
                        {
                            qtde_embalagem = item.QtdeEmbalagem;
                        }
                        item.IsSelected = true;
                        Int32 qtdeValidado = item.QtdeValidado + qtde_embalagem;
                        Beep.AssincronoBeep(TypeSound.PRODUTO);
                        string enderecoTemp = getEndereco(item , window);
                        if (enderecoTemp != null)
                        {
                            item.Endereco = enderecoTemp;
                        }
                        item.QtdeValidado = qtdeValidado;
                        CodigoBarra = "";
                        hasBipe = true;
                        if (Pacote.IdPacoteAberto > 0)
                        {
                            // The local record saved here carries only identity, count, Caixa and
                            // address fields.
                            PacoteLocal local = new PacoteLocal();
                            local.SalvarItem(new PacoteItemLocalModel()
                            {
                                Cor = item.CorCodigo,
                                CodigoBarra = item.CodigoBarra,
                                NF_Saida = Pacote.Codigo,
                                Caixa = item.Caixa,
                                PacoteId = Pacote.IdPacoteAberto,
                                Pedido = item.Pedido,
                                Produto = item.Codigo,
                                QtdeValidado = item.QtdeValidado,
                                Tamanho = item.TamanhoOrder,
                                Endereco = enderecoTemp
                            });
                        }
                        hasError = true;
                        if (hasBipe)
                        {
                            break;
                        }
                    }
                }

                if (!hasError && !hasBipe)
                {
                    // Codes that fail either check only set Erro, and nothing is added or counted.
                    if (TextExtension.ValidacaoEAN13(codigoBarraTemp) && codigoBarraTemp.StartsWith("7891276"))
                    {
                        ProdutoModel item = new ProdutoModel();
                        item.CodigoBarra = codigoBarraTemp;
                        item.Caixa = "";
                        item.ChaveNFE = Pacote.Codigo;
                        item.Codigo = "";
                        item.Cor = "";
                        item.CorCodigo = "";
                        item.Descricao = "Produto não cadastrado.";
                        item.Grade = "";
                        item.ItemImpressao = "----";
                        item.NFSaida = Pacote.NFSaida;
                        item.Pedido = "";
                        item.Peso = 0;
                        item.Preco = 0;
                        item.Qtde = 0;
                        item.QtdeEmbalagem = 1;
                        item.Tamanho = "";
                        item.TamanhoOrder = 0;
                        item.IsSelected = true;
                        Itens.Add(item);

                        Erro = "Produto não participante da nota fiscal – Atenção a quantidade de múltiplo.";
                        Int32 qtdeValidado = item.QtdeValidado + (item.QtdeEmbalagem > 0 ? item.QtdeEmbalagem : 1);

                        

                        Beep.AssincronoBeep(TypeSound.PRODUTO);
                        string enderecoTemp = getEndereco(item , window);
                        if (enderecoTemp != null)
                        {
                            item.Endereco = enderecoTemp;
                        }
                        item.QtdeValidado = qtdeValidado;
                        CodigoBarra = "";
                        hasBipe = true;
                        if (Pacote.IdPacoteAberto > 0)
                        {
                            PacoteLocal local = new PacoteLocal();
                            local.SalvarItem(new PacoteItemLocalModel()
                            {
                                Cor = item.CorCodigo,
                                CodigoBarra = item.CodigoBarra,
                                CorDesc = item.Cor,
                                TamanhoDesc = item.Tamanho,
                                ProdutoDesc = item.Descricao,
                                NF_Saida = Pacote.Codigo,
                                Caixa = item.Caixa,
                                PacoteId = Pacote.IdPacoteAberto,
                                Pedido = item.Pedido,
                                Produto = item.Codigo,
                                QtdeValidado = item.QtdeValidado,
                                Tamanho = item.TamanhoOrder, 
                                ItemImpressao = item.ItemImpressao,
                                Endereco = enderecoTemp
                            });
                        }
                        hasError = true;
                    }
                    else
                    {
                        Erro = "Codigo de barra inválido.";
                    }
                }
            }

            if (hasError)
            {
                CodigoBarra = "";
            }

            AtualizarTotaisBipados();

            return hasBipe ? 0 : hasError ? 1 : 2;
        }

        /// <summary>
        /// Counts a scan without going past the expected Qtde. The untrimmed CodigoBarra is
        /// compared with each trimmed line barcode. A count that would pass Qtde marks the line
        /// IsErro and keeps its count, and the next matching line is tried. For example, with Qtde
        /// 5, a line at 4 goes to 5 with the success sound, while a line already at 5 would reach 6
        /// and be flagged instead. The result is 0 when counted, 1 when only flagged lines matched
        /// and 2 when nothing matched.
        /// </summary>
        public Int32 AtualizarItensOLD()
        {
            List<ProdutoModel> items = new List<ProdutoModel>();

            bool hasError = false;
            bool hasBipe = false;
            ProdutoModel selected = Itens.Where(c => c.IsSelected).FirstOrDefault();
            ProdutoModel erro = Itens.Where(c => c.IsErro).FirstOrDefault();

            if (selected != null)
            {
                selected.IsSelected = false;
            }

            if (erro != null)
            {
                erro.IsErro = false;
            }

            foreach (var item in Itens)
            {
                if (item.CodigoBarra.Trim() == CodigoBarra && !hasBipe)
                {
                    int qtde_embalagem = 1;
                    if (ConfConfig.TipoEmbalagem == TipoEmbalagemEnum.CAIXA && item.QtdeEmbalagem > 0)
                    {
                        qtde_embalagem = item.QtdeEmbalagem;
                    }
                    item.IsSelected = true;
                    Int32 qtdeValidado = item.QtdeValidado + qtde_embalagem;
                    if (qtdeValidado < item.Qtde)
                    {
                        Beep.AssincronoBeep(TypeSound.PRODUTO);
                    }
                    else if (qtdeValidado == item.Qtde)
                    {
                        Beep.AssincronoBeep(TypeSound.SUCCESS);
                    }
                    else
                    {
                        item.IsErro = true;
                    }

                    if (item.Qtde >= qtdeValidado)
                    {
                        item.QtdeValidado = qtdeValidado;
                        CodigoBarra = "";
                        hasBipe = true;
                        if (Pacote.IdPacoteAberto > 0)
                        {
                            PacoteLocal local = new PacoteLocal();
                            local.SalvarItem(new PacoteItemLocalModel()
                            {
                                Cor = item.CorCodigo,
                                NF_Saida = Pacote.Codigo,
                                PacoteId = Pacote.IdPacoteAberto,
                                Pedido = item.Pedido,
                                Produto = item.Codigo,
                                QtdeValidado = item.QtdeValidado,
                                Tamanho = item.TamanhoOrder
                            });
                        }
                    }
                    hasError = true;
                }
                items.Add(item);
            }

            if (hasError)
            {
                CodigoBarra = "";
            }

            // Itens is cleared and refilled with the same instances in the same order, which
            // raises a reset and then one add per line on the collection.
            Itens.Clear();

            foreach (var item in items)
            {
                Itens.Add(item);
            }

            AtualizarTotaisBipados();

            return hasBipe ? 0 : hasError ? 1 : 2;
        }

        /// <summary>
        /// Recomputes the counted totals over all of Itens. The Pacote totals are filled too, using
        /// each line's Excesso and Falta. For example, lines with QtdeValidado 2 at Preco 10 and 1
        /// at Preco 5 give QtdeBipado 3 and ValorBipado 25. An empty Itens sets all totals to zero.
        /// </summary>
        public void AtualizarTotaisBipados()
        {
            if (Itens != null && Itens.Count > 0)
            {
                QtdeBipado = Itens.Sum(c => c.QtdeValidado);
                ValorBipado = Itens.Sum(c => c.QtdeValidado * c.Preco);

                if (Pacote != null)
                {
                    Pacote.Qtde = Itens.Sum(c => c.Qtde);
                    Pacote.Valor = Itens.Sum(c => c.Qtde * c.Preco);
                    Pacote.QtdeExcesso = Itens.Sum(c => c.Excesso);
                    Pacote.ValorExcesso = Itens.Sum(c => c.Excesso * c.Preco);
                    Pacote.QtdeFalta = Itens.Sum(c => c.Falta);
                    Pacote.ValorFalta = Itens.Sum(c => c.Falta * c.Preco);
                }

            }
            else
            {
                QtdeBipado = 0;
                ValorBipado = 0;

                if (Pacote != null)
                {
                    Pacote.Qtde = 0;
                    Pacote.Valor = 0;
                    Pacote.QtdeExcesso = 0;
                    Pacote.ValorExcesso = 0;
                    Pacote.QtdeFalta = 0;
                    Pacote.ValorFalta = 0;
                }
            }
        }

        /// <summary>
        /// Same totals as AtualizarTotaisBipados, but over ItensCaixaBipados. Each reference to
        /// that property rebuilds the collection, so every sum here works on a new copy.
        /// </summary>
        public void AtualizarTotaisBipadosCaixas()
        {
            if (ItensCaixaBipados != null && ItensCaixaBipados.Count > 0)
            {
                QtdeBipado = ItensCaixaBipados.Sum(c => c.QtdeValidado);
                ValorBipado = ItensCaixaBipados.Sum(c => c.QtdeValidado * c.Preco);

                if (Pacote != null)
                {
                    Pacote.Qtde = ItensCaixaBipados.Sum(c => c.Qtde);
                    Pacote.Valor = ItensCaixaBipados.Sum(c => c.Qtde * c.Preco);
                    Pacote.QtdeExcesso = ItensCaixaBipados.Sum(c => c.Excesso);
                    Pacote.ValorExcesso = ItensCaixaBipados.Sum(c => c.Excesso * c.Preco);
                    Pacote.QtdeFalta = ItensCaixaBipados.Sum(c => c.Falta);
                    Pacote.ValorFalta = ItensCaixaBipados.Sum(c => c.Falta * c.Preco);
                }

            }
            else
            {
                QtdeBipado = 0;
                ValorBipado = 0;

                if (Pacote != null)
                {
                    Pacote.Qtde = 0;
                    Pacote.Valor = 0;
                    Pacote.QtdeExcesso = 0;
                    Pacote.ValorExcesso = 0;
                    Pacote.QtdeFalta = 0;
                    Pacote.ValorFalta = 0;
                }
            }
        }

        /// <summary>
        /// Rebuilds ItensCaixa by grouping Itens on the raw Caixa value, without trimming. Each
        /// group takes its Checked, Bipado and Violado state from its first line. The flow is then
        /// chosen: CONFERENCIA while any Caixa is unchecked, and ABRIR when every Caixa is Bipado.
        /// Otherwise, the first unbipado Caixa that has a line with Qtde above zero becomes
        /// CaixaSelected; Status passes through BIPAR and ends in ABRIR, with that Caixa still
        /// selected. If Itens is empty or Pacote is null, ItensCaixa keeps its old contents.
        /// </summary>
        public void AtualizarCaixaItens()
        {
            if (Itens != null && Itens.Count > 0)
            {
                if (Pacote != null)
                {
                    this.ItensCaixa.Clear();
                    // Example: three lines with Caixa "A", "A" and "B" give two CaixaModel
                    // entries. Entry "A" sums Qtde, QtdeValidado, Excesso and Falta over its two
                    // lines.
                    var caixas = Itens.GroupBy(i => new { i.Caixa })
                        .Select(G => new CaixaModel
                         {
                             Codigo = G.Key.Caixa,
                             Checked = false,
                             Bipado = false,
                             QtdeItens = G.Sum(c => c.Qtde),
                             QtdeBipado = G.Sum(c => c.QtdeValidado),
                             QtdeExcesso = G.Sum(c => c.Excesso),
                             QtdeFalta = G.Sum(c => c.Falta)
                         }).ToList();

                    foreach (CaixaModel caixa in caixas)
                    {
                        ProdutoModel itmProdutoModel = Itens.Where(c => c.Caixa == caixa.Codigo).FirstOrDefault();
                        if (itmProdutoModel != null)
                        {
                            caixa.Checked = itmProdutoModel.IsChecked;
                            caixa.Bipado = itmProdutoModel.IsConferido;
                            caixa.Violado = itmProdutoModel.IsViolado;
                        }
                        ItensCaixa.Add(caixa);
                    }

                    if (ItensCaixa.Where(c => !c.Checked).Count() > 0)
                    {
                        FlowConfCaixa();
                    }
                    else if (ItensCaixa.Where(c => !c.Bipado).Count() == 0)
                    {
                        FlowOpenCaixa();
                    }
                    else
                    {
                        bool hasCxJaConferida = false;
                        // Caixa entries whose lines all have Qtde 0 are skipped. If no Caixa
                        // qualifies, Status is left as it was.
                        foreach (CaixaModel caixa in ItensCaixa.Where(c => !c.Bipado))
                        {
                            if (Itens.Where(c => c.Caixa == caixa.Codigo && c.Qtde > 0).Count() > 0)
                            {
                                CaixaSelected = caixa;
                                FlowConfItens();
                                hasCxJaConferida = true;
                                break;
                            }

                        }
                        if (hasCxJaConferida)
                        {
                            FlowOpenCaixa();
                        }
                    }
                }
            }
        }
        #endregion

        #region FINALIZAR
        /// <summary>
        /// Deletes the local open package for the current IdPacoteAberto, then returns every
        /// collection, counter and flag to the starting INICIO state on the UI thread.
        /// </summary>
        public void CancelarPacote(Dispatcher dispatcher)
        {
            PacoteLocal local = new PacoteLocal();
            local.ApagarPacoteAberto(new PacoteLocalModel() { Id = Pacote.IdPacoteAberto });

            dispatcher.Invoke(new Action(() =>
            {
                Pacote = new PedidoModel();
                Status = CaixaStatusEnum.INICIO;
                CaixaSelected = null;
                Itens.Clear();
                ItensCaixa.Clear();
                ItensValidacao.Clear();
                IsSelected = false;
                CodigoBarra = "";
                QtdeBipado = 0;
                ValorBipado = 0;
            }));
        }

        /// <summary>
        /// Discards the count of the selected Caixa: its lines go back to zero, its counters,
        /// attempts and history are cleared, lines added for unlisted barcodes (Qtde 0) are
        /// removed, and the flow returns to ABRIR with no Caixa selected. CaixaSelected must be
        /// set, since it is used before the null check. Nothing is written to local storage here.
        /// </summary>
        public void CancelarCaixa(Dispatcher dispatcher)
        {
            dispatcher.Invoke(new Action(() =>
            {
                CancelarItensCaixa();
                CaixaSelected.Bipado = false;
                CaixaSelected.QtdeBipado = 0;
                CaixaSelected.QtdeExcesso = 0;
                CaixaSelected.QtdeFalta = 0;
                CaixaSelected.QtdeTentativas = 0;
                if (CaixaSelected != null && !string.IsNullOrEmpty(CaixaSelected.Codigo))
                {
                    var removedItems = Itens.Where(c => c.Caixa.Trim() == CaixaSelected.Codigo.Trim() && c.Qtde == 0).ToList();
                    foreach (ProdutoModel removed in removedItems)
                    {
                        Itens.Remove(removed);
                    }
                }
                CaixaSelected = null;
                FlowOpenCaixa();
                CaixaSelected = null;
            }));

        }

        /// <summary>
        /// Same condition as IsAllCaixaConf, offered as a method.
        /// </summary>
        public bool ValidarCaixaCheckedIsConf()
        {
            return ItensCaixa.Where(c => c.Checked && !c.Bipado).Count() == 0;
        }
        #endregion

        #region SALVAR
        /// <summary>
        /// Builds Pacote.Itens from Itens and sends it through SalvarVendasProd. atualizarProduto
        /// runs first so that lines added for unknown barcodes get product data from the service. A
        /// package with no counted units is rejected before anything is sent.
        /// </summary>
        public Utility.Comunication.MessageResponse<bool> Salvar()
        {
            Utility.Comunication.MessageResponse<bool> response = new Utility.Comunication.MessageResponse<bool>();
            Pacote.Itens = new List<ProdutoModel>();
            Pacote.Usuario = UsuarioLogado.Login;
            atualizarProduto();
            foreach (ProdutoModel item in Itens)
            {
                Pacote.Itens.Add(item);
            }
            if (Itens.Sum(c => c.QtdeValidado) <= 0)
            {
                response.Result = false;
                response.Exceptions.Add(new Utility.Comunication.MessageResponseException("Nenhum produto foi adicionado na caixa", Utility.Comunication.ResponseKind.ERROR));
                return response;
            }
            // Caixa flags are copied onto the lines after Pacote.Itens is filled. The list holds
            // the same ProdutoModel instances, so the copied flags still go out with the package.
            if (ItensCaixa != null && Itens != null)
            {
                foreach (var caixa in ItensCaixa)
                {
                    foreach (var prodItem in Itens.Where(c => c.Caixa.Trim() == caixa.Codigo.Trim()))
                    {
                        prodItem.IsChecked = caixa.Checked;
                        prodItem.IsConferido = caixa.Bipado;
                        prodItem.IsViolado = caixa.Violado;
                    }
                }
            }
            // IsFechado is only ever set to true here. When some Caixa is unchecked or not yet
            // Bipado, the value already on Pacote is kept.
            if (ItensCaixa.Where(c => !c.Checked || !c.Bipado).Count() == 0) // varre caixas para ver se estão todas conferidas e checked
            {
                Pacote.IsFechado = true;
            }
            PacoteClient prox = new PacoteClient();
            Utility.Comunication.MessageResponse<PedidoModel> resp = prox.SalvarVendasProd(Pacote);
            if (resp.HasErrors())
            {
                response.Result = false;
                response.Exceptions.AddRange(resp.Exceptions);
                return response;
            }
            else
            {
                // The Caixa and DataCad returned by the service are taken over only when the
                // returned Caixa is non-empty.
                if (resp.Result != null && !string.IsNullOrEmpty(resp.Result.Caixa))
                {
                    Pacote.Caixa = resp.Result.Caixa;
                    Pacote.DataCad = resp.Result.DataCad;
                }
                response.Result = true;
                return response;
            }
        }
        #endregion

        #region VALIDACAO

        /// <summary>
        /// Closes or reopens the count of the selected Caixa. The excess percentage uses integer
        /// division: Qtde 40 with Excesso 3 gives 300 / 40 = 7. A Caixa with total Qtde 0 counts as
        /// 100 percent. A count fails only if some line differs and there is either a shortage or
        /// an excess above the configured limit. With a limit of 10, the 7 percent case above with
        /// no shortage passes.
        /// </summary>
        public Utility.Comunication.MessageResponse<bool> VerificarCaixa()
        {
            Utility.Comunication.MessageResponse<bool> response = new Utility.Comunication.MessageResponse<bool>();
            int porcMaximaExcesso = Utility.Extensions.AppSettingsExtensions.GetPorcExcesso();
            int qtdeFaltaTemp = ItensCaixaSelected.Sum(c => c.Falta);
            int qtdeExcessoTemp = ItensCaixaSelected.Sum(c => c.Excesso);
            int qtdeProdutoItens = ItensCaixaSelected.Sum(c => c.Qtde);
            int porcExcessoAtual = qtdeProdutoItens > 0 ? ((qtdeExcessoTemp * 100) / qtdeProdutoItens) : 100;

            if (Status == CaixaStatusEnum.BIPAR)
            {
                // In BIPAR, differences are judged against Qtde. On failure the attempt counter
                // rises, the counts are moved into the re-check snapshot and reset, and Result is
                // false with an error naming the attempt number.
                if (ItensCaixaSelected.Where<ProdutoModel>(c => c.Qtde != c.QtdeValidado).Count() > 0 && (qtdeFaltaTemp > 0 || porcExcessoAtual > porcMaximaExcesso))
                {
                    CaixaSelected.QtdeTentativas++;
                    FlowReConfItens();
                    response.Result = AddItensReconferencia();
                    response.Exceptions.Add(new Utility.Comunication.MessageResponseException("Itens com diferença, reconfira a caixa. Tentativa n° " + CaixaSelected.QtdeTentativas.ToString(), Utility.Comunication.ResponseKind.ERROR));
                    return response;
                }
                else
                {

                    // On success the Caixa is marked Bipado, its totals are stored, each of its
                    // lines is saved locally, and the flow returns to ABRIR with no Caixa
                    // selected.
                    CaixaSelected.Bipado = true;
                    CaixaSelected.QtdeBipado = ItensCaixaSelected.Sum(c => c.QtdeValidado);
                    CaixaSelected.QtdeExcesso = ItensCaixaSelected.Sum(c => c.Excesso);
                    CaixaSelected.QtdeFalta = ItensCaixaSelected.Sum(c => c.Falta);
                    CaixaSelected.QtdeTentativas = 0;
                    atualizarProdutosCaixas();
                    CaixaSelected = null;
                    FlowOpenCaixa();
                    response.Result = true;
                    return response;
                }
            }
            else if (Status == CaixaStatusEnum.REBIPAR)
            {
                // In REBIPAR, each current line is paired with the snapshot line that has the same
                // barcode, and only pairs whose counts differ are kept. A re-count that repeats
                // the previous count exactly is accepted, even when it is short.
                List<Tuple<ProdutoModel, ProdutoModel>> itensReconf =
                    (from i in ItensCaixaSelected
                     join r in CaixaSelected.ListRecoferencia on i.CodigoBarra equals r.CodigoBarra
                     where i.QtdeValidado != r.QtdeValidado
                     select new Tuple<ProdutoModel, ProdutoModel>(i, r)).ToList();
                if (itensReconf.Count > 0 && (qtdeFaltaTemp > 0 || porcExcessoAtual > porcMaximaExcesso))
                {
                    CaixaSelected.QtdeTentativas++;
                    FlowReConfItens();
                    response.Result = AddItensReconferencia();
                    response.Exceptions.Add(new Utility.Comunication.MessageResponseException("Itens com diferença, reconfira a caixa. Tentativa n° " + CaixaSelected.QtdeTentativas.ToString(), Utility.Comunication.ResponseKind.ERROR));
                    return response;
                }
                else
                {

                    CaixaSelected.Bipado = true;
                    CaixaSelected.QtdeBipado = ItensCaixaSelected.Sum(c => c.QtdeValidado);
                    CaixaSelected.QtdeExcesso = ItensCaixaSelected.Sum(c => c.Excesso);
                    CaixaSelected.QtdeFalta = ItensCaixaSelected.Sum(c => c.Falta);
                    CaixaSelected.QtdeTentativas = 0;
                    atualizarProdutosCaixas();
                    CaixaSelected = null;
                    FlowOpenCaixa();
                    response.Result = true;
                    return response;
                }
            }
            else
            {
                // In any stage other than BIPAR or REBIPAR, nothing changes and Result is false
                // with no error.
                response.Result = false;
                return response;
            }
        }

        /// <summary>
        /// Replaces the re-check snapshot of the selected Caixa with copies of its current lines,
        /// sets each live count to zero so the Caixa is counted again from scratch, and records the
        /// attempt with AddHistorico. VerificarCaixa stores the returned false as its Result.
        /// </summary>
        private Boolean AddItensReconferencia()
        {
            CaixaSelected.CleanListReconferencia();
            foreach (ProdutoModel it in ItensCaixaSelected)
            {
                ProdutoModel temp = new ProdutoModel();
                temp.Caixa = it.Caixa;
                temp.ChaveNFE = it.ChaveNFE;
                temp.Codigo = it.Codigo;
                temp.CodigoBarra = it.CodigoBarra;
                temp.Cor = it.Cor;
                temp.CorCodigo = it.CorCodigo;
                temp.Descricao = it.Descricao;
                temp.Endereco = it.Endereco;
                temp.Grade = it.Grade;
                temp.ItemImpressao = it.ItemImpressao;
                temp.Localizacao = it.Localizacao;
                temp.NFSaida = it.NFSaida;
                temp.Pedido = it.Pedido;
                temp.Qtde = it.Qtde;
                temp.QtdeEmbalagem = it.QtdeEmbalagem;
                temp.QtdeValidado = it.QtdeValidado;
                temp.Tamanho = it.Tamanho;
                temp.TamanhoOrder = it.TamanhoOrder;
                CaixaSelected.ListRecoferencia.Add(temp);
                it.QtdeValidado = 0;
            }
            CaixaSelected.AddHistorico();
            return false;
        }

        /// <summary>
        /// Clears the snapshot, the attempt counter and the history of the selected Caixa, and
        /// zeroes the counts of its lines. CancelarCaixa stores nothing from the returned false.
        /// </summary>
        private Boolean CancelarItensCaixa()
        {
            CaixaSelected.CleanListReconferencia();
            CaixaSelected.QtdeTentativas = 0;
            CaixaSelected.Historico = new List<HistoricoConferenciaModel>();
            foreach (ProdutoModel it in ItensCaixaSelected)
            {
                it.QtdeValidado = 0;

            }
            return false;
        }

        /// <summary>
        /// Sets the two release flags from the Pacote totals: LiberarComplementacao when there is
        /// no excess, and LiberarDevolucao when nothing is missing. When Pacote is null, both flags
        /// keep their values.
        /// </summary>
        public void atualizarBotoesValidacao()
        {
            if (Pacote != null)
            {
                if (Pacote.QtdeExcesso > 0)
                {
                    LiberarComplementacao = false;
                }
                else
                {
                    LiberarComplementacao = true;
                }

                if (Pacote.QtdeFalta > 0)
                {
                    LiberarDevolucao = false;
                }
                else
                {
                    LiberarDevolucao = true;
                }
            }
        }
        #endregion


        /// <summary>
        /// Resolves the address for a line being counted. A non-positive QtdeEnd always gives
        /// "0000", and a line that already has an address keeps it. Otherwise the address of
        /// another counted line is reused when it has the same Codigo (REFERENCIA) or barcode
        /// (SKU). Failing that, the number after the highest one in use is returned, as long as it
        /// stays within QtdeEnd. Addresses must therefore parse as integers.
        /// </summary>
        public string getEndereco(ProdutoModel param, System.Windows.Window window = null)
        {
            if (EnderecoConfig.QtdeEnd <= 0)
            {
                return "0000";
            }
            if (param.Endereco == null)
            {
                if (Itens != null && Itens.Count > 0)
                {

                    if (EnderecoConfig.TipoId == REFERENCIA)
                    {
                        ProdutoModel p = ItensBipado.Where(c => c.Endereco != null && c.Codigo == param.Codigo).FirstOrDefault();
                        if (p != null)
                        {
                            return p.Endereco;
                        }
                    }
                    else if (EnderecoConfig.TipoId == SKU)
                    {
                        ProdutoModel p = ItensBipado.Where(c => c.Endereco != null && c.CodigoBarra.Trim() == param.CodigoBarra.Trim()).FirstOrDefault();
                        if (p != null)
                        {
                            return p.Endereco;
                        }
                    }

                    if (ItensBipado.Where(c => c.Endereco != null).Count() > 0)
                    {

                        // Only lines in ItensBipado are considered, so numbering is per selected
                        // Caixa. For example, addresses "001" and "003" with QtdeEnd 3 give 4,
                        // which is above the limit and opens the dialog.
                        int novoEndereco = ItensBipado.Where(c => c.Endereco != null).Max(c => Convert.ToInt32(c.Endereco));
                        novoEndereco++;
                        if (novoEndereco <= EnderecoConfig.QtdeEnd)
                            return Utility.Comunication.Texto.CompleteNumero(novoEndereco, 3);
                        else
                        {
                            // The dialog lets the user pick a line whose address is to be freed.
                            // All lines sharing its Codigo or barcode, depending on the dialog's
                            // Tipo, lose their address, and the freed address is returned. If the
                            // dialog ends without a choice, null is returned and callers keep the
                            // line's current Endereco.
                            Coletor.View.EnderecoCleanView view = new View.EnderecoCleanView();
                            view.Topmost = true;
                            if (window != null)
                            {
                                view.Owner = window;
                            }
                            view.viewModel.Itens = Itens;
                            view.viewModel.Tipo = EnderecoConfig.TipoId;
                            view.alterDisplayMember();
                            view.ShowDialog();
                            if (view.viewModel.Cleaned && view.viewModel.ProdutoModelSelected != null)
                            {
                                if (view.viewModel.Tipo == REFERENCIA)
                                {
                                    foreach (var item in Itens.Where(c => c.Codigo == view.viewModel.ProdutoModelSelected.Codigo))
                                    {
                                        item.Endereco = null;
                                    }
                                }
                                else
                                {
                                    foreach (var item in Itens.Where(c => c.CodigoBarra == view.viewModel.ProdutoModelSelected.CodigoBarra))
                                    {
                                        item.Endereco = null;
                                    }
                                }

                                return view.viewModel.ProdutoModelSelected.Endereco;
                            }
                            else
                            {
                                return null;
                            }                            
                        }
                    }
                    else
                        return Utility.Comunication.Texto.CompleteNumero(1, 3);
                }
                else
                    return null;
            }
            else
            {
                return param.Endereco;
            }


        }

        #region ACOES

        /// <summary>
        /// Sends the trimmed barcodes of lines without a product Codigo to the service. Every line
        /// with a returned barcode then gets its product data. When TipoEmbalagem is CAIXA and the
        /// service gives a positive QtdeEmbalagem, the count is multiplied by it. For example,
        /// three single-unit scans with a returned QtdeEmbalagem of 6 become QtdeValidado 18.
        /// </summary>
        public void atualizarProduto()
        {
            List<string> codBarras = Itens.Where(c => string.IsNullOrEmpty(c.Codigo)).Select(c => c.CodigoBarra.Trim()).ToList();


            PacoteClient prox = new PacoteClient();
            Utility.Comunication.MessageResponse<List<ProdutoModel>> response = prox.GetCodigodeBarra(codBarras);
            if (response.Result != null)
            {
                foreach (ProdutoModel tempProd in response.Result)
                {
                    List<ProdutoModel> prodLista = Itens.Where(c => c.CodigoBarra.Trim() == tempProd.CodigoBarra.Trim()).ToList();
                    foreach (ProdutoModel prod in prodLista)
                    {
                        int qtde_embalagem = 1;
                        if (ConfConfig.TipoEmbalagem == TipoEmbalagemEnum.CAIXA && tempProd.QtdeEmbalagem > 0)
                        {
                            qtde_embalagem = tempProd.QtdeEmbalagem;
                        }
                        prod.Codigo = tempProd.Codigo;
                        prod.Descricao = tempProd.Descricao;
                        prod.Cor = tempProd.Cor;
                        prod.CorCodigo = tempProd.CorCodigo;
                        prod.Tamanho = tempProd.Tamanho;
                        prod.TamanhoOrder = tempProd.TamanhoOrder;
                        prod.QtdeEmbalagem = tempProd.QtdeEmbalagem;
                        prod.QtdeValidado = (prod.QtdeValidado * qtde_embalagem);
                    }
                }
            }


        }

        /// <summary>
        /// For each line whose raw Caixa equals the selected code, copies the Caixa's Checked value
        /// into IsConferido and its Violado value into IsViolado, then saves the line under the
        /// current local Id. Any exception is caught and discarded, and the remaining lines of the
        /// loop are not saved.
        /// </summary>
        public void atualizarProdutosCaixas()
        {
            try
            {
                if (Itens != null && CaixaSelected != null)
                {
                    foreach (ProdutoModel itmProdutoModel in Itens.Where<ProdutoModel>(c => c.Caixa == CaixaSelected.Codigo))
                    {
                        itmProdutoModel.IsConferido = CaixaSelected.Checked;
                        itmProdutoModel.IsViolado = CaixaSelected.Violado;
                        salvarItemLocal(itmProdutoModel, Pacote.IdPacoteAberto);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes the full state of one line, including the Caixa flags and the address, to the
        /// local package given by idLocal.
        /// </summary>
        public void salvarItemLocal(ProdutoModel i, Int32 idLocal)
        {
            PacoteLocal local = new PacoteLocal();
            local.SalvarItem(new PacoteItemLocalModel()
            {
                Caixa = i.Caixa,
                Checked = i.IsChecked,
                Bipado = i.IsConferido,
                Violado = i.IsViolado,
                Cor = i.CorCodigo,
                NF_Saida = i.NFSaida,
                PacoteId = idLocal,
                Pedido = i.Pedido,
                Produto = i.Codigo,
                QtdeValidado = i.QtdeValidado,
                Qtde = i.Qtde,
                CorDesc = i.Cor,
                ProdutoDesc = i.Descricao,
                QtdeEmbalagem = i.QtdeEmbalagem,
                Tamanho = i.TamanhoOrder,
                TamanhoDesc = i.Tamanho,
                CodigoBarra = i.CodigoBarra,
                Preco = i.Preco,
                Endereco = i.Endereco,
                ItemImpressao = i.ItemImpressao
            });
        }

        /// <summary>
        /// Sends the same fields as salvarItemLocal, except Endereco, to SalvarCaixaStatus.
        /// AtualizarCaixas uses it to store the Checked state of a Caixa through one of its lines.
        /// </summary>
        public void AlteraStatusCaixa(ProdutoModel i, Int32 idLocal)
        {
            PacoteLocal local = new PacoteLocal();
            local.SalvarCaixaStatus(new PacoteItemLocalModel()
            {
                Caixa = i.Caixa,
                Checked = i.IsChecked,
                Bipado = i.IsConferido,
                Violado = i.IsViolado,
                Cor = i.CorCodigo,
                NF_Saida = i.NFSaida,
                PacoteId = idLocal,
                Pedido = i.Pedido,
                Produto = i.Codigo,
                QtdeValidado = i.QtdeValidado,
                Qtde = i.Qtde,
                CorDesc = i.Cor,
                ProdutoDesc = i.Descricao,
                QtdeEmbalagem = i.QtdeEmbalagem,
                Tamanho = i.TamanhoOrder,
                TamanhoDesc = i.Tamanho,
                CodigoBarra = i.CodigoBarra,
                Preco = i.Preco,
                ItemImpressao = i.ItemImpressao
            });
        }
        #endregion


        #region FLOW
        /// <summary>
        /// Returns to the start of the flow; this is the only Flow method that clears the selection
        /// flag.
        /// </summary>
        public void FlowInicio()
        {
            Status = CaixaStatusEnum.INICIO;
            IsSelected = false;
        }

        /// <summary>
        /// Enters the Caixa checking stage, in which each Caixa code must be scanned once through
        /// AtualizarCaixas.
        /// </summary>
        public void FlowConfCaixa()
        {
            Status = CaixaStatusEnum.CONFERENCIA;
            IsSelected = true;
        }
        /// <summary>
        /// Enters the stage in which a checked Caixa is opened through OpenCaixa. CancelarCaixa,
        /// VerificarCaixa and AtualizarCaixaItens return here.
        /// </summary>
        public void FlowOpenCaixa()
        {
            Status = CaixaStatusEnum.ABRIR;
            IsSelected = true;
        }

        /// <summary>
        /// Enters item counting for CaixaSelected. OpenCaixa and AtualizarCaixaItens set
        /// CaixaSelected before calling this.
        /// </summary>
        public void FlowConfItens()
        {
            Status = CaixaStatusEnum.BIPAR;
            IsSelected = true;
        }

        /// <summary>
        /// Enters re-counting after VerificarCaixa finds differences. The snapshot taken by
        /// AddItensReconferencia is what the next VerificarCaixa compares against.
        /// </summary>
        public void FlowReConfItens()
        {
            Status = CaixaStatusEnum.REBIPAR;
            IsSelected = true;
        }

        #endregion



    }
}
