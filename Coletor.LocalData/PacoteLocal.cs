using System;
using System.Collections.Generic;
using System.Linq;
using Coruja.Model;
using Utility.Comunication;
using Utility.Extensions;

namespace Coletor.LocalData
{
    /// <summary>
    /// The local copy of the open invoices (PacoteLocal.xml), their items (PacoteItemLocal.xml) and
    /// the slot configuration (EnderecoConfig.xml), so that an interrupted check resumes where it
    /// stopped. A file that can't be read or written comes back as an ERROR, not as a throw.
    /// </summary>
    public class PacoteLocal
    {
        private const int REFERENCIA = 1;
        private const int SKU = 2;

        private readonly string _pacotes = XmlExtensions.GetXmlEnderecoConfig("PacoteLocal");
        private readonly string _itens = XmlExtensions.GetXmlEnderecoConfig("PacoteItemLocal");
        private readonly string _enderecoConfig = XmlExtensions.GetXmlEnderecoConfig();

        public MessageResponse<EnderecoConfigModel> GetEnderecoConfig()
        {
            return Executar(() => ((EnderecoConfigModel)null).AbrirXml(_enderecoConfig));
        }

        /// <summary>
        /// Result stays null on success, which is how the caller reads it.
        /// </summary>
        public MessageResponse<EnderecoConfigModel> SalvarEnderecoConfig(EnderecoConfigModel config)
        {
            return Executar<EnderecoConfigModel>(() =>
            {
                config.SalvarXml(_enderecoConfig);
                return null;
            });
        }

        public MessageResponse<List<EnderecoTipoModel>> GetEnderecosTipo()
        {
            return Executar(() => new List<EnderecoTipoModel>
            {
                new EnderecoTipoModel { Id = REFERENCIA, Descricao = "Referência" },
                new EnderecoTipoModel { Id = SKU, Descricao = "SKU" }
            });
        }

        /// <summary>
        /// Stores the invoice under the next Id and returns it with that Id.
        /// </summary>
        public MessageResponse<PacoteLocalModel> CriarPacote(PacoteLocalModel pacote)
        {
            return Executar(() =>
            {
                List<PacoteLocalModel> pacotes = new List<PacoteLocalModel>().AbrirXml(_pacotes);
                pacote.Id = pacotes.Select(c => c.Id).DefaultIfEmpty(0).Max() + 1;
                pacotes.Add(pacote);
                pacotes.SalvarXml(_pacotes);
                return pacote;
            });
        }

        /// <summary>
        /// The invoice of that Usuario whose Codigo or NFSaida equals the one sent; null when
        /// there is none.
        /// </summary>
        public MessageResponse<PacoteLocalModel> GetPacote(PacoteLocalModel pacote)
        {
            return Executar(() => new List<PacoteLocalModel>().AbrirXml(_pacotes)
                .FirstOrDefault(c => c.Usuario == pacote.Usuario && (c.Codigo == pacote.Codigo || c.NFSaida == pacote.NFSaida)));
        }

        public MessageResponse<List<PacoteItemLocalModel>> GetPacoteAbertoItens(PacoteItemLocalModel item)
        {
            return Executar(() => new List<PacoteItemLocalModel>().AbrirXml(_itens)
                .Where(c => c.PacoteId == item.PacoteId).ToList());
        }

        /// <summary>
        /// Stores the item, replacing in its place the one with the same PacoteId, Caixa, Pedido
        /// and CodigoBarra; Status is set from its flags.
        /// </summary>
        public MessageResponse<bool> SalvarItem(PacoteItemLocalModel item)
        {
            return Executar(() =>
            {
                List<PacoteItemLocalModel> itens = new List<PacoteItemLocalModel>().AbrirXml(_itens);
                int indice = itens.FindIndex(c => c.PacoteId == item.PacoteId && c.Caixa == item.Caixa && c.Pedido == item.Pedido && c.CodigoBarra == item.CodigoBarra);
                item.Status = Status(item);
                if (indice < 0)
                    itens.Add(item);
                else
                    itens[indice] = item;
                itens.SalvarXml(_itens);
                return true;
            });
        }

        /// <summary>
        /// Sets the Status of every item of that box from this item's flags.
        /// </summary>
        public MessageResponse<bool> SalvarCaixaStatus(PacoteItemLocalModel item)
        {
            return Executar(() =>
            {
                List<PacoteItemLocalModel> itens = new List<PacoteItemLocalModel>().AbrirXml(_itens);
                foreach (PacoteItemLocalModel i in itens.Where(c => c.PacoteId == item.PacoteId && c.Caixa == item.Caixa))
                {
                    i.Status = Status(item);
                }
                itens.SalvarXml(_itens);
                return true;
            });
        }

        /// <summary>
        /// Removes the invoice with that Id and all its items.
        /// </summary>
        public MessageResponse<bool> ApagarPacoteAberto(PacoteLocalModel pacote)
        {
            return Executar(() =>
            {
                List<PacoteLocalModel> pacotes = new List<PacoteLocalModel>().AbrirXml(_pacotes);
                pacotes.RemoveAll(c => c.Id == pacote.Id);
                pacotes.SalvarXml(_pacotes);
                List<PacoteItemLocalModel> itens = new List<PacoteItemLocalModel>().AbrirXml(_itens);
                itens.RemoveAll(c => c.PacoteId == pacote.Id);
                itens.SalvarXml(_itens);
                return true;
            });
        }

        private static int Status(PacoteItemLocalModel item)
        {
            return (item.Checked ? PacoteItemLocalModel.CHECKED : 0)
                | (item.Bipado ? PacoteItemLocalModel.BIPADO : 0)
                | (item.Violado ? PacoteItemLocalModel.VIOLADO : 0);
        }

        private static MessageResponse<T> Executar<T>(Func<T> metodo)
        {
            MessageResponse<T> response = new MessageResponse<T>();
            try
            {
                response.Result = metodo();
            }
            catch (Exception ex)
            {
                response.Exceptions.Add(new MessageResponseException(ex.Message, ResponseKind.ERROR));
            }
            return response;
        }
    }
}
