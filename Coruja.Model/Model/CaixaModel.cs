using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Coruja.Model
{
    /// <summary>
    /// A box of the invoice. What the box grid shows and the code changes after the row is drawn
    /// raises PropertyChanged.
    /// </summary>
    public class CaixaModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public CaixaModel()
        {
            ListRecoferencia = new List<ProdutoModel>();
            Historico = new List<HistoricoConferenciaModel>();
        }

        public string Codigo { get; set; }
        public bool Bipado { get; set; }
        public bool IsSelected { get; set; }
        public int QtdeItens { get; set; }
        public int QtdeBipado { get; set; }
        public int QtdeTentativas { get; set; }

        private bool _checked;
        public bool Checked
        {
            get { return _checked; }
            set
            {
                _checked = value;
                notifyPropertyChanged("Checked");
            }
        }

        private bool _violado;
        public bool Violado
        {
            get { return _violado; }
            set
            {
                _violado = value;
                notifyPropertyChanged("Violado");
            }
        }

        private int _qtdeExcesso;
        public int QtdeExcesso
        {
            get { return _qtdeExcesso; }
            set
            {
                _qtdeExcesso = value;
                notifyPropertyChanged("QtdeExcesso");
            }
        }

        private int _qtdeFalta;
        public int QtdeFalta
        {
            get { return _qtdeFalta; }
            set
            {
                _qtdeFalta = value;
                notifyPropertyChanged("QtdeFalta");
            }
        }

        /// <summary>
        /// The counts of the last attempt, which a recount is compared with.
        /// </summary>
        public List<ProdutoModel> ListRecoferencia { get; set; }
        public List<HistoricoConferenciaModel> Historico { get; set; }
        /// <summary>
        /// The box's items, as written to the attempts log.
        /// </summary>
        public List<ProdutoModel> ItensCaixa { get; set; }

        public void CleanListReconferencia()
        {
            ListRecoferencia = new List<ProdutoModel>();
        }

        /// <summary>
        /// Records the attempt just made: its number, the time and a copy of its counts.
        /// </summary>
        public void AddHistorico()
        {
            Historico.Add(new HistoricoConferenciaModel
            {
                Tentativa = QtdeTentativas,
                Data = DateTime.Now,
                Itens = new List<ProdutoModel>(ListRecoferencia)
            });
        }

        /// <summary>
        /// Called after a supervisor unlocks the box, so that it is counted afresh.
        /// </summary>
        public void CleanReconferencia()
        {
            CleanListReconferencia();
            Historico = new List<HistoricoConferenciaModel>();
            QtdeTentativas = 0;
        }

        private void notifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
