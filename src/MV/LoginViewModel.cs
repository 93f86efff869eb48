/*
 * Sends the typed login and the DES-encrypted password to the user service and returns its
 * response unchanged, leaving the caller to act on success or error.
 */
using System;
using Coruja.Model;
using Utility.Comunication;
using Proxy;
using Utility.Security;

namespace Coletor.MV
{
    public class LoginViewModel : ViewModelBase
    {
        private string _login;
        private string _password;

        public String Login
        {
            get { return _login; }
            set
            {
                this._login = value;
                this.notifyPropertyChanged("Login");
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
            Criptografia c = new Criptografia(CryptProvider.DES);
            c.Key = key;

            UsuarioModel model = new UsuarioModel();
            model.Login = this.Login;
            // Only the password is encrypted; the login is sent as typed.
            model.Senha = c.Encrypt(Password);


            UsuarioClient proxy = new UsuarioClient();

            return proxy.LogarSistema(model);
        }
    }
}
