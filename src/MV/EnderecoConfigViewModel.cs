/*
 * Loads and saves the address and check settings for a configuration screen. The constructor reads
 * the check settings from an XML file, then reads the address config and the list of address types
 * from local storage through PacoteLocal. It preselects the type whose Id matches the stored
 * TipoId and fills the packaging choices from TipoEmbalagemEnum. Salvar writes the chosen type
 * back into the config, stores it locally and rewrites the XML file, gathering any failure into
 * the returned response.
 */
using System.Collections.ObjectModel;
using Coruja.Model;
using Coruja.Enum;
using Utility.Comunication;
using Coletor.LocalData;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using System;
using System.ComponentModel;
using Utility.Extensions;


namespace Coletor.MV
{
    public class EnderecoConfigViewModel : ViewModelBase
    {
        #region Construtor
        public EnderecoConfigViewModel()
        {
            EnderecosTipos = new ObservableCollection<EnderecoTipoModel>();
            TiposEmbalagem = new ObservableCollection<KeyValuePair<short, string>>();

            EnderecoConfig = new EnderecoConfigModel();
            ConferenciaConfig = new ConferenciaConfigModel();
            // The newly created model is used only to call AbrirXml; the property ends up holding
            // whatever AbrirXml returns.
            ConferenciaConfig = ConferenciaConfig.AbrirXml(XmlExtensions.GetXmlConferenciaConfig());
            var local = new PacoteLocal();
            var response = local.GetEnderecoConfig();
            // When no stored config comes back, the empty EnderecoConfigModel created above stays
            // in place, so bindings and Salvar still have an object to work on.
            if (response.Result != null)
            {
                EnderecoConfig = response.Result;
            }

            var result = local.GetEnderecosTipo();
            // The type list and selection change only when at least one type is returned; a stored
            // TipoId with no matching type leaves EnderecoTipoSelected null.
            if (result.Result != null && result.Result.Count > 0)
            {
                EnderecosTipos = new ObservableCollection<EnderecoTipoModel>(result.Result);
                if (EnderecoConfig != null && result.Result.Where(c=>c.Id == EnderecoConfig.TipoId).Count() > 0)
                {
                    EnderecoTipoSelected = result.Result.Where(c=>c.Id == EnderecoConfig.TipoId).FirstOrDefault();
                }
            }

            foreach (var item in ToDescription.GetEnumList<TipoEmbalagemEnum>())
            {
                // Each enum entry's key is cast to short and paired with its description.
                KeyValuePair<short, string> keyValuePair = new KeyValuePair<short, string>((short)item.Key, item.Value);
                this.TiposEmbalagem.Add(keyValuePair);
            }
            // Only the exceptions from reading the address config are shown, not those from
            // loading the type list; with none, String.Join yields an empty string.
            Erro = String.Join(Environment.NewLine, response.Exceptions.Select(c => c.Description));
        }
        #endregion

        #region Propriedades
        private EnderecoConfigModel _enderecoConfig;
        public EnderecoConfigModel EnderecoConfig
        {
            get { return _enderecoConfig; }
            set
            {
                _enderecoConfig = value;
                this.notifyPropertyChanged("EnderecoConfig");
            }
        }

        public ObservableCollection<EnderecoTipoModel> EnderecosTipos { get; set; }

        private EnderecoTipoModel _enderecoTipoSelected;
        public EnderecoTipoModel EnderecoTipoSelected
        {
            get { return _enderecoTipoSelected; }
            set
            {
                _enderecoTipoSelected = value;
                OnPropertyChanged("EnderecoTipoSelected");
            }
        }

        public ObservableCollection<KeyValuePair<short, string>> TiposEmbalagem { get; set; }

        private ConferenciaConfigModel _conferenciaConfig;
        public ConferenciaConfigModel ConferenciaConfig
        {
            get { return _conferenciaConfig; }
            set
            {
                _conferenciaConfig = value;
                OnPropertyChanged("ConferenciaConfig");
            }
        }

        private string _erro;
        public string Erro
        {
            get { return _erro; }
            set
            {
                _erro = value;
                OnPropertyChanged("Erro");
            }
        }
        #endregion

        public void NotifyPacote()
        {
            this.notifyPropertyChanged("Pacote");
        }

        public void NotifyItens()
        {
            this.notifyPropertyChanged("Itens");
        }
        
        #region Métodos
        public MessageResponse<bool> Salvar()
        {
            var response = new MessageResponse<bool>();
            try
            {
                var local = new PacoteLocal();
                // With no type selected, the config keeps whatever TipoId and Tipo it already had.
                if (EnderecoTipoSelected != null)
                {
                    EnderecoConfig.TipoId = EnderecoTipoSelected.Id;
                    EnderecoConfig.Tipo = EnderecoTipoSelected;
                }

                var result = local.SalvarEnderecoConfig(EnderecoConfig);
                // Success counts only when there are no errors and the returned Result is null;
                // any other outcome copies the store's exceptions into the response and leaves
                // Result unset here.
                if (!result.HasErrors() && result.Result == null)
                {
                    response.Result = true;
                }
                else
                    response.Exceptions.AddRange(result.Exceptions);

                // The XML file is written after the local save whether or not that save reported
                // errors; only an exception skips it.
                ConferenciaConfig.SalvarXml(XmlExtensions.GetXmlConferenciaConfig());
            }
            catch (Exception ex)
            {
                // Any exception, from the store or from the XML write, becomes a single message,
                // and Result is forced to false.
                response.Exceptions.Add(new MessageResponseException(ex.Message));
                response.Result = false;
            }
            return response;
        }
        #endregion
    }
}
