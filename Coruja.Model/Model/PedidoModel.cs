using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Coruja.Model
{
    /// <summary>
    /// An invoice (nota fiscal) with its items. Codigo raises PropertyChanged, since the package
    /// screen binds it and the code clears it after a failed load.
    /// </summary>
    public class PedidoModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _codigo;
        public string Codigo
        {
            get { return _codigo; }
            set
            {
                _codigo = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Codigo"));
            }
        }

        public string Caixa { get; set; }
        public string Cliente { get; set; }
        public string ClienteEntrega { get; set; }
        /// <summary>
        /// The Codigo sent for a lookup may be either the invoice key or this number, as the tests
        /// do.
        /// </summary>
        public string NFSaida { get; set; }
        public string Filial { get; set; }
        public string Moeda { get; set; }
        public string TabelaPrecoCodigo { get; set; }
        public string TabelaPreco { get; set; }
        public string Transportadora { get; set; }
        /// <summary>
        /// The tests send a CNPJ here when asking for an invoice and a login when saving a check.
        /// </summary>
        public string Usuario { get; set; }
        public string Pedidos { get; set; }
        public string Versao { get; set; }
        public int IdPacoteAberto { get; set; }
        public int Tipo { get; set; }
        public int Qtde { get; set; }
        public int QtdeExcesso { get; set; }
        public int QtdeFalta { get; set; }
        public decimal Valor { get; set; }
        public decimal ValorExcesso { get; set; }
        public decimal ValorFalta { get; set; }
        public bool IsFechado { get; set; }
        public DateTime DataCad { get; set; }
        /// <summary>
        /// A header comes back with this empty rather than null once it has passed through
        /// XmlSerializer, and the proxy tests assert Empty.
        /// </summary>
        public List<ProdutoModel> Itens { get; set; }
    }
}
