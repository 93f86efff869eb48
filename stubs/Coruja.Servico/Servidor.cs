// Part of the stand-in for the company's server: each request is a POST to /{Servico}/{Metodo}
// with the argument written by XmlSerializer, answered with a MessageResponse written the same
// way. What the client sends is kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Coruja.Model;
using Utility.Comunication;

namespace Coruja.Servico
{
    /// <summary>
    /// Serves the client's calls over HTTP from one listener: Iniciar starts a background loop that
    /// takes one request at a time and hands it to Responder. Responder picks the handler from the
    /// last URL segment, reads the body with XmlSerializer as that handler's argument type, and
    /// writes the returned MessageResponse back as XML. Invoices are looked up once, by Codigo or
    /// NFSaida, in the data read from the XML file in the constructor. A miss adds an error in
    /// place of a result. Saved checks and finished invoices live only in two dictionaries keyed by
    /// the invoice's Codigo, so a later save replaces an earlier one. Headers go back as XML copies
    /// with Itens set to null, and login answers carry only Login, Cnpj and IsAdmin. Parar closes
    /// the listener, which makes the blocked GetContext throw and ends the loop.
    /// </summary>
    public class Servidor
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dados dados;
        private readonly Dictionary<string, PedidoModel> conferencias = new Dictionary<string, PedidoModel>();
        private readonly Dictionary<string, PedidoModel> finalizadas = new Dictionary<string, PedidoModel>();

        public Servidor(string endereco, string arquivo)
        {
            listener.Prefixes.Add(endereco);
            using (FileStream stream = File.OpenRead(arquivo))
            {
                dados = (Dados)new XmlSerializer(typeof(Dados)).Deserialize(stream);
            }
        }

        public void Iniciar()
        {
            listener.Start();
            Task.Run(() => Atender());
        }

        public void Parar()
        {
            listener.Close();
        }

        private void Atender()
        {
            while (true)
            {
                HttpListenerContext contexto;
                try
                {
                    contexto = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Responder(contexto);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Answers 404 to an unknown method and 500 to a request that can't be read.
        /// </summary>
        private void Responder(HttpListenerContext contexto)
        {
            string metodo = contexto.Request.Url.Segments.Last();
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + contexto.Request.HttpMethod + " " + contexto.Request.Url.AbsolutePath);
            try
            {
                object resposta = Executar(metodo, contexto.Request.InputStream);
                if (resposta == null)
                {
                    contexto.Response.StatusCode = 404;
                }
                else
                {
                    MemoryStream corpo = new MemoryStream();
                    new XmlSerializer(resposta.GetType()).Serialize(corpo, resposta);
                    contexto.Response.Close(corpo.ToArray(), false);
                    return;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                contexto.Response.StatusCode = 500;
            }
            contexto.Response.Close();
        }

        private object Executar(string metodo, Stream corpo)
        {
            switch (metodo)
            {
                case "GetVersion":
                    return new MessageResponse<string> { Result = typeof(Servidor).Assembly.GetName().Version.ToString() };
                case "LogarSistema":
                    return LogarSistema(Ler<UsuarioModel>(corpo));
                case "GetPedidoRomaneio":
                    return GetPedidoRomaneio(Ler<PedidoModel>(corpo));
                case "GetItensPedidoRomaneio":
                    return GetItensPedidoRomaneio(Ler<PedidoModel>(corpo));
                case "SalvarVendasProd":
                    return SalvarVendasProd(Ler<PedidoModel>(corpo));
                case "GetItensPedidoRomaneioBipados":
                    return GetItensPedidoRomaneioBipados(Ler<PedidoModel>(corpo));
                case "GetCodigodeBarra":
                    List<string> codigos = Ler<List<string>>(corpo);
                    return new MessageResponse<List<ProdutoModel>> { Result = dados.Catalogo.Where(c => codigos.Contains(c.CodigoBarra)).ToList() };
                case "FinalizarVendasProd":
                    return FinalizarVendasProd(Ler<PedidoModel>(corpo));
                default:
                    return null;
            }
        }

        private MessageResponse<UsuarioModel> LogarSistema(UsuarioModel usuario)
        {
            MessageResponse<UsuarioModel> response = new MessageResponse<UsuarioModel>();
            UsuarioModel encontrado = dados.Usuarios.FirstOrDefault(c => c.Login == usuario.Login && c.Senha == usuario.Senha);
            if (encontrado == null)
                response.Exceptions.Add(new MessageResponseException("Usuário ou senha inválidos."));
            else
                response.Result = new UsuarioModel { Login = encontrado.Login, Cnpj = encontrado.Cnpj, IsAdmin = encontrado.IsAdmin };
            return response;
        }

        /// <summary>
        /// The header of the invoice whose Codigo or NFSaida is the Codigo sent; when Usuario is
        /// set, only an invoice addressed to that CNPJ.
        /// </summary>
        private MessageResponse<PedidoModel> GetPedidoRomaneio(PedidoModel pedido)
        {
            MessageResponse<PedidoModel> response = new MessageResponse<PedidoModel>();
            PedidoModel nota = Encontrar(pedido, response);
            if (nota != null && !string.IsNullOrEmpty(pedido.Usuario) && nota.Usuario != pedido.Usuario)
            {
                nota = null;
                response.Exceptions.Add(new MessageResponseException("Nota fiscal " + pedido.Codigo + " não pertence a este usuário."));
            }
            if (nota != null)
                response.Result = Cabecalho(nota);
            return response;
        }

        private MessageResponse<List<ProdutoModel>> GetItensPedidoRomaneio(PedidoModel pedido)
        {
            MessageResponse<List<ProdutoModel>> response = new MessageResponse<List<ProdutoModel>>();
            PedidoModel nota = Encontrar(pedido, response);
            if (nota != null)
                response.Result = Copia(nota.Itens);
            return response;
        }

        /// <summary>
        /// Keeps the items sent, IsFechado and Usuario as that invoice's check, replacing an
        /// earlier one.
        /// </summary>
        private MessageResponse<PedidoModel> SalvarVendasProd(PedidoModel pedido)
        {
            MessageResponse<PedidoModel> response = new MessageResponse<PedidoModel>();
            PedidoModel nota = Encontrar(pedido, response);
            if (nota != null)
            {
                pedido.DataCad = DateTime.Now;
                conferencias[nota.Codigo] = pedido;
                response.Result = Cabecalho(pedido);
            }
            return response;
        }

        private MessageResponse<List<ProdutoModel>> GetItensPedidoRomaneioBipados(PedidoModel pedido)
        {
            MessageResponse<List<ProdutoModel>> response = new MessageResponse<List<ProdutoModel>>();
            PedidoModel nota = Encontrar(pedido, response);
            PedidoModel conferencia;
            if (nota != null)
                response.Result = conferencias.TryGetValue(nota.Codigo, out conferencia) ? conferencia.Itens : new List<ProdutoModel>();
            return response;
        }

        private MessageResponse<bool> FinalizarVendasProd(PedidoModel pedido)
        {
            MessageResponse<bool> response = new MessageResponse<bool>();
            PedidoModel nota = Encontrar(pedido, response);
            if (nota != null)
            {
                finalizadas[nota.Codigo] = Cabecalho(pedido);
                Console.WriteLine("Conferência da nota " + nota.Codigo + " finalizada por " + pedido.Usuario + ", versão " + pedido.Versao + ".");
                response.Result = true;
            }
            return response;
        }

        private PedidoModel Encontrar<T>(PedidoModel pedido, MessageResponse<T> response)
        {
            PedidoModel nota = dados.Notas.FirstOrDefault(c => c.Codigo == pedido.Codigo || c.NFSaida == pedido.Codigo);
            if (nota == null)
                response.Exceptions.Add(new MessageResponseException("Nota fiscal " + pedido.Codigo + " não encontrada."));
            return nota;
        }

        private static PedidoModel Cabecalho(PedidoModel pedido)
        {
            PedidoModel cabecalho = Copia(pedido);
            cabecalho.Itens = null;
            return cabecalho;
        }

        private static T Copia<T>(T obj)
        {
            MemoryStream stream = new MemoryStream();
            new XmlSerializer(typeof(T)).Serialize(stream, obj);
            stream.Position = 0;
            return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        private static T Ler<T>(Stream corpo)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(corpo);
        }
    }
}
