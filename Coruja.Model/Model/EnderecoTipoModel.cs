namespace Coruja.Model
{
    /// <summary>
    /// GetEnderecosTipo is expected to list Ids 1 and 2.
    /// </summary>
    public class EnderecoTipoModel
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
    }
}
