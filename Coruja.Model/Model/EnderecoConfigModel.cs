namespace Coruja.Model
{
    /// <summary>
    /// The storage slots: how many there are and whether they are shared per product code or per
    /// barcode.
    /// </summary>
    public class EnderecoConfigModel
    {
        public int QtdeEnd { get; set; }
        public int TipoId { get; set; }
        public EnderecoTipoModel Tipo { get; set; }
    }
}
