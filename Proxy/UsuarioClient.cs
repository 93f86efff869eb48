using Coruja.Model;
using Utility.Comunication;

namespace Proxy
{
    public class UsuarioClient : ServicoClient
    {
        public UsuarioClient()
            : base("Usuario")
        {
        }

        public MessageResponse<string> GetVersion()
        {
            return Enviar<MessageResponse<string>>("GetVersion", null);
        }

        /// <summary>
        /// Senha must already be encrypted. The tests encrypt it with Criptografia before calling.
        /// </summary>
        public MessageResponse<UsuarioModel> LogarSistema(UsuarioModel usuario)
        {
            return Enviar<MessageResponse<UsuarioModel>>("LogarSistema", usuario);
        }
    }
}
