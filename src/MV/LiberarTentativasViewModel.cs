/*
 * Backs a screen that unlocks further attempts by checking a password against the server under a
 * fixed configured user. The user supplies only Password; Logar encrypts it, sends it with the
 * login taken from the Usuario app setting, and sets Liberado from whether the server returned a
 * user.
 */
using System;
using Coruja.Model;
using Utility.Comunication;
using Proxy;
using Utility.Security;
using System.Configuration;

namespace Coletor.MV
{
    public class LiberarTentativasViewModel : ViewModelBase
    {
        private string _login;
        private string _mensagem;
        private bool _liberado;
        private string _password;

        public LiberarTentativasViewModel()
        {
            _liberado = false;
        }

        public String Login
        {
            get { return _login; }
            set
            {
                this._login = value;
                this.notifyPropertyChanged("Login");
            }
        }

        public String Mensagem
        {
            get { return _mensagem; }
            set
            {
                this._mensagem = value;
                this.notifyPropertyChanged("Mensagem");
            }
        }

        public Boolean Liberado
        {
            get { return _liberado; }
            set
            {
                this._liberado = value;
                this.notifyPropertyChanged("Liberado");
            }
        }

        public String Password
        {
            get { return _password; }
            set
            {
                this._password = value;
                this.notifyPropertyChanged("Password");
            }
        }

        public MessageResponse<UsuarioModel> Logar()
        {
            String key = "ENCRYPTION_KEY_PLACEHOLDER";
            // Uses the same provider and key as LoginViewModel, so both screens send the password
            // in the same encrypted form.
            Criptografia c = new Criptografia(CryptProvider.DES);
            c.Key = key;

            UsuarioModel model = new UsuarioModel();
            // The login comes from the Usuario app setting, not from the Login property; if that
            // key is absent the indexer returns null and ToString throws.
            model.Login = ConfigurationManager.AppSettings["Usuario"].ToString();
            model.Senha = c.Encrypt(Password);

            UsuarioClient proxy = new UsuarioClient();
            var result = proxy.LogarSistema(model);
            // Liberado is true exactly when the server returns a user; the full response, errors
            // included, is still handed back to the caller.
            if (result.Result != null)
                this.Liberado = true;
            else
                this.Liberado = false;

            return result;
        }
    }
}
