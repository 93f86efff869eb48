namespace Coruja.Model
{
    /// <summary>
    /// The local copy of an open invoice's header.
    /// </summary>
    public class PacoteLocalModel
    {
        /// <summary>
        /// CriarPacote assigns this. It is above 0 and larger for each new package, and the tests
        /// rely on both.
        /// </summary>
        public int Id { get; set; }
        public string Codigo { get; set; }
        public string NFSaida { get; set; }
        public string Usuario { get; set; }
        public string Caixa { get; set; }
        public string Cliente { get; set; }
        public string Filial { get; set; }
        public string Moeda { get; set; }
        public string TabelaPreco { get; set; }
        public string TabelaPrecoDesc { get; set; }
        public string Transportadora { get; set; }
    }
}
