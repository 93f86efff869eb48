using System;

namespace Coruja.Model
{
    /// <summary>
    /// An item of an invoice: what it should hold (Qtde) and what was scanned (QtdeValidado).
    /// </summary>
    public class ProdutoModel
    {
        public string Codigo { get; set; }
        public string Descricao { get; set; }
        public string Endereco { get; set; }
        public string CodigoBarra { get; set; }
        public string Tamanho { get; set; }
        public string Cor { get; set; }
        public string CorCodigo { get; set; }
        public string Caixa { get; set; }
        public string ChaveNFE { get; set; }
        public string NFSaida { get; set; }
        public string ItemImpressao { get; set; }
        public string Localizacao { get; set; }
        public string Pedido { get; set; }
        public string Grade { get; set; }
        public int TamanhoOrder { get; set; }
        public int Qtde { get; set; }
        public int QtdeValidado { get; set; }
        public int QtdeEmbalagem { get; set; }
        public decimal Preco { get; set; }
        public decimal Peso { get; set; }
        public bool IsChecked { get; set; }
        public bool IsConferido { get; set; }
        public bool IsViolado { get; set; }
        public bool IsSelected { get; set; }
        public bool IsErro { get; set; }

        /// <summary>
        /// What is still missing; never below 0.
        /// </summary>
        public int Falta
        {
            // Qtde 5 with 3 scanned gives 2; with 7 scanned it gives 0. Being read-only,
            // XmlSerializer leaves it out of any message.
            get { return Math.Max(Qtde - QtdeValidado, 0); }
        }

        /// <summary>
        /// What was scanned beyond Qtde; never below 0.
        /// </summary>
        public int Excesso
        {
            // Qtde 5 with 7 scanned gives 2; with 3 scanned it gives 0.
            get { return Math.Max(QtdeValidado - Qtde, 0); }
        }

        /// <summary>
        /// Same value as Falta under another name, and the tests check that both agree.
        /// </summary>
        public int QtdeRestante
        {
            get { return Falta; }
        }

        /// <summary>
        /// Same value as Excesso. Unlike PedidoModel.QtdeExcesso, this one is computed, not stored.
        /// </summary>
        public int QtdeExcesso
        {
            get { return Excesso; }
        }

        public string DescricaoReferencia
        {
            // A null part shows as empty and its separators stay, e.g. " - 123 - Camisa".
            get { return Endereco + " - " + Codigo + " - " + Descricao; }
        }

        public string DescricaoSKU
        {
            get { return Endereco + " - " + CodigoBarra + " - " + Descricao + " - " + Cor + " - " + Tamanho; }
        }
    }
}
