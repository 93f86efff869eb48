namespace Coruja.Model
{
    public class UsuarioModel
    {
        public string Login { get; set; }
        /// <summary>
        /// Sent encrypted by the caller. The login answer comes back with this null.
        /// </summary>
        public string Senha { get; set; }
        public string Cnpj { get; set; }
        public bool IsAdmin { get; set; }
    }
}
