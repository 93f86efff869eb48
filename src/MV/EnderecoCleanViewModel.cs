/*
 * Keeps a product list for an address screen and exposes a derived view of the products that have
 * an address, shaped by Tipo. Itens is filled from outside, ItensEnderecos re-reads it on every
 * get, and NotifyItens lets the caller raise a change notice after altering Itens in place. Tipo
 * chooses between a reference-level projection and a fuller per-variant one, and isReferencia
 * reports the same test.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Coruja.Model;

namespace Coletor.MV
{
    public class EnderecoCleanViewModel : ViewModelBase
    {
        #region Construtor

        /// <summary>
        /// Only REFERENCIA is tested directly, so any other Tipo value, including the default 0,
        /// takes the fuller projection.
        /// </summary>
        private const int REFERENCIA = 1;
        private const int SKU = 2;


        public EnderecoCleanViewModel()
        {
            Itens = new ObservableCollection<ProdutoModel>();
        }

        public EnderecoCleanViewModel(System.Windows.Threading.Dispatcher dispatcher)
        {
            Itens = new ObservableCollection<ProdutoModel>();
        }

        #endregion

        #region Propriedades

        public ObservableCollection<ProdutoModel> Itens { get; set; }

        /// <summary>
        /// Each read builds a new collection from the current Itens, keeping only items whose
        /// Endereco is neither null nor empty and copying chosen fields into fresh ProdutoModel
        /// objects; nothing here raises a change notice for this property.
        /// </summary>
        public ObservableCollection<ProdutoModel> ItensEnderecos
        {
            get
            {
                // With Tipo 1 only Codigo, Descricao and Endereco are copied; Distinct then
                // compares the copies with ProdutoModel's default equality comparer.
                if (Tipo == REFERENCIA)
                {
                    return
                        new ObservableCollection<ProdutoModel>(
                            Itens.Where(c => !String.IsNullOrEmpty(c.Endereco))
                                .Select(c => new ProdutoModel { Codigo = c.Codigo, Descricao = c.Descricao, Endereco = c.Endereco })
                                .Distinct()
                                .ToList());
                }
                else
                {
                    // For any Tipo other than 1 the copy also keeps barcode, size, colour and
                    // their ordering fields, so one product code can give one row per variant.
                    return
                        new ObservableCollection<ProdutoModel>(
                            Itens.Where(c => !String.IsNullOrEmpty(c.Endereco))
                                .Select(c =>
                                        new ProdutoModel
                                            {
                                                Codigo = c.Codigo,
                                                CodigoBarra = c.CodigoBarra,
                                                Tamanho = c.Tamanho,
                                                Cor = c.Cor,
                                                TamanhoOrder = c.TamanhoOrder,
                                                CorCodigo = c.CorCodigo,
                                                Descricao = c.Descricao,
                                                Endereco = c.Endereco
                                            })
                                .Distinct()
                                .ToList()
                            );
                }
            }
        }

        private int _tipo;
        public int Tipo
        {
            get { return _tipo;}
            set
            {
                _tipo = value;
                OnPropertyChanged("Tipo");
            }
        }
  
        private Boolean _cleaned;
        public Boolean Cleaned
        {
            get { return _cleaned; }
            set
            {
                this._cleaned = value;
                this.OnPropertyChanged("Cleaned");
            }
        }

        private ProdutoModel _produtoModelSelected;
        public ProdutoModel ProdutoModelSelected
        {
            get { return _produtoModelSelected; }
            set
            {
                _produtoModelSelected = value;
                OnPropertyChanged("ProdutoModelSelected");
            }
        }
        #endregion

        /// <summary>
        /// Meant to be called after Itens has been changed in place, so bound views re-read it; the
        /// collection itself is not replaced.
        /// </summary>
        public void NotifyItens()
        {
            this.notifyPropertyChanged("Itens");
        }

        public Boolean isReferencia()
        {
            return Tipo == REFERENCIA;
        }
    }
}
