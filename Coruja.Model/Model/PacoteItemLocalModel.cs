using System.Xml.Serialization;

namespace Coruja.Model
{
    /// <summary>
    /// The local copy of an item of an open invoice. The box flags are written to the file as
    /// Status (1 Checked, 2 Bipado, 4 Violado).
    /// </summary>
    public class PacoteItemLocalModel
    {
        public const int CHECKED = 1;
        public const int BIPADO = 2;
        public const int VIOLADO = 4;

        public int PacoteId { get; set; }
        public int Tamanho { get; set; }
        public int Qtde { get; set; }
        public int QtdeEmbalagem { get; set; }
        public int QtdeValidado { get; set; }
        public string NF_Saida { get; set; }
        public string Caixa { get; set; }
        public string Produto { get; set; }
        public string CodigoBarra { get; set; }
        public string Cor { get; set; }
        public string CorDesc { get; set; }
        public string ProdutoDesc { get; set; }
        public string Pedido { get; set; }
        public string TamanhoDesc { get; set; }
        public string Endereco { get; set; }
        public string ItemImpressao { get; set; }
        public decimal Preco { get; set; }
        public int Status { get; set; }

        [XmlIgnore]
        public bool Checked { get; set; }
        [XmlIgnore]
        public bool Bipado { get; set; }
        [XmlIgnore]
        public bool Violado { get; set; }

        /// <summary>
        /// Fills Checked, Bipado and Violado from Status.
        /// </summary>
        public void PreencherFlags()
        {
            Checked = (Status & CHECKED) != 0;
            Bipado = (Status & BIPADO) != 0;
            Violado = (Status & VIOLADO) != 0;
        }
    }
}
