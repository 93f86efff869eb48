using System.Collections.Generic;
using Coruja.Model;
using Utility.Comunication;

namespace Proxy
{
    public class PacoteClient : ServicoClient
    {
        /// <summary>
        /// "Pacote" becomes the path segment, so calls go to {UrlServico}Pacote/{metodo}.
        /// </summary>
        public PacoteClient()
            : base("Pacote")
        {
        }

        public MessageResponse<PedidoModel> GetPedidoRomaneio(PedidoModel pedido)
        {
            // The method name goes into the URL unchanged, so it must match the server's spelling
            // exactly.
            return Enviar<MessageResponse<PedidoModel>>("GetPedidoRomaneio", pedido);
        }

        public MessageResponse<List<ProdutoModel>> GetItensPedidoRomaneio(PedidoModel pedido)
        {
            return Enviar<MessageResponse<List<ProdutoModel>>>("GetItensPedidoRomaneio", pedido);
        }

        /// <summary>
        /// The tests get back here the items a SalvarVendasProd kept for the same invoice.
        /// </summary>
        public MessageResponse<List<ProdutoModel>> GetItensPedidoRomaneioBipados(PedidoModel pedido)
        {
            return Enviar<MessageResponse<List<ProdutoModel>>>("GetItensPedidoRomaneioBipados", pedido);
        }

        public MessageResponse<PedidoModel> SalvarVendasProd(PedidoModel pedido)
        {
            return Enviar<MessageResponse<PedidoModel>>("SalvarVendasProd", pedido);
        }

        public MessageResponse<bool> FinalizarVendasProd(PedidoModel pedido)
        {
            return Enviar<MessageResponse<bool>>("FinalizarVendasProd", pedido);
        }

        /// <summary>
        /// The list itself is the body, so XmlSerializer writes it as ArrayOfString, not inside a
        /// PedidoModel.
        /// </summary>
        public MessageResponse<List<ProdutoModel>> GetCodigodeBarra(List<string> codigos)
        {
            return Enviar<MessageResponse<List<ProdutoModel>>>("GetCodigodeBarra", codigos);
        }
    }
}
