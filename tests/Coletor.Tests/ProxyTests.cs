/*
 * Runs the real clients, UsuarioClient and PacoteClient, against the in-process server from the
 * stubs, loaded with the users, invoices and catalogue in dados.xml. The fixture starts one server
 * per test class on a free loopback port and puts its address in the UrlServico setting, which is
 * where the clients send their calls. The tests then cover login, invoice lookup by code or number
 * and by CNPJ, saving and reading back a check, finishing it, and barcode search.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Coruja.Model;
using Coruja.Servico;
using Proxy;
using Utility.Comunication;
using Utility.Security;
using Xunit;

namespace Coletor.Tests
{
    /// <summary>
    /// Starts the server's stand-in on a free loopback port and points UrlServico at it.
    /// </summary>
    public sealed class ServidorFixture : IDisposable
    {
        private readonly Servidor servidor;

        public ServidorFixture()
        {
            servidor = new Servidor(Url(PortaLivre()), Path.Combine(AppContext.BaseDirectory, "dados.xml"));
            servidor.Iniciar();
        }

        public string Endereco { get; private set; }

        /// <summary>
        /// Port 0 lets the system choose a free port; it is read and released at once so the server
        /// can bind it.
        /// </summary>
        public static int PortaLivre()
        {
            TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int porta = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            return porta;
        }

        /// <summary>
        /// Sets Endereco and UrlServico as well as building the URL, so the constructor leaves both
        /// ready for the tests.
        /// </summary>
        private string Url(int porta)
        {
            Endereco = "http://127.0.0.1:" + porta + "/";
            ConfigurationManager.AppSettings["UrlServico"] = Endereco;
            return Endereco;
        }

        public void Dispose()
        {
            servidor.Parar();
        }
    }

    public class ProxyTests : IClassFixture<ServidorFixture>
    {
        private const string NOTA = "35261212345678000190550010000012341000000010";
        private const string CNPJ = "12345678000190";

        /// <summary>
        /// Restores UrlServico before every test, because the fixture is shared and
        /// ClienteSemServidorLanca points the setting at a port with nothing listening.
        /// </summary>
        public ProxyTests(ServidorFixture servidor)
        {
            ConfigurationManager.AppSettings["UrlServico"] = servidor.Endereco;
        }

        /// <summary>
        /// The server compares Senha exactly as stored, so the password is encrypted here the same
        /// way before it is sent.
        /// </summary>
        private static MessageResponse<UsuarioModel> Logar(string login, string senha)
        {
            Criptografia c = new Criptografia(CryptProvider.DES) { Key = "ENCRYPTION_KEY_PLACEHOLDER" };
            return new UsuarioClient().LogarSistema(new UsuarioModel { Login = login, Senha = c.Encrypt(senha) });
        }

        [Fact]
        public void LoginComSenhaCertaEErrada()
        {
            // The login answer carries only Login, Cnpj and IsAdmin, so Senha must come back null.
            MessageResponse<UsuarioModel> certo = Logar("operador", "operador123");
            Assert.False(certo.HasErrors());
            Assert.Equal(CNPJ, certo.Result.Cnpj);
            Assert.Null(certo.Result.Senha);

            MessageResponse<UsuarioModel> errado = Logar("operador", "operador124");
            Assert.Null(errado.Result);
            Assert.Equal("Usuário ou senha inválidos.", errado.Exceptions.Single().Description);
            Assert.False(string.IsNullOrEmpty(new UsuarioClient().GetVersion().Result));
        }

        [Fact]
        public void NotaPorCodigoOuNumeroSoParaSeuCnpj()
        {
            PacoteClient client = new PacoteClient();

            // The invoice can be found by its Codigo or by its number, and its header comes back
            // with no items.
            MessageResponse<PedidoModel> porCodigo = client.GetPedidoRomaneio(new PedidoModel { Codigo = NOTA, Usuario = CNPJ });
            Assert.Equal("1234", porCodigo.Result.NFSaida);
            Assert.Empty(porCodigo.Result.Itens);
            Assert.Equal(NOTA, client.GetPedidoRomaneio(new PedidoModel { Codigo = "1234", Usuario = CNPJ }).Result.Codigo);

            // With this CNPJ as Usuario, invoice 5678 gives an error and no result; asked with no
            // Usuario, the same invoice is found.
            MessageResponse<PedidoModel> outroCnpj = client.GetPedidoRomaneio(new PedidoModel { Codigo = "5678", Usuario = CNPJ });
            Assert.Null(outroCnpj.Result);
            Assert.True(outroCnpj.HasErrors());
            Assert.Equal("5678", client.GetPedidoRomaneio(new PedidoModel { Codigo = "5678" }).Result.NFSaida);

            // A code that matches no invoice gives an error and no result.
            MessageResponse<PedidoModel> desconhecida = client.GetPedidoRomaneio(new PedidoModel { Codigo = "999" });
            Assert.Null(desconhecida.Result);
            Assert.True(desconhecida.HasErrors());
        }

        [Fact]
        public void ItensSalvosVoltamComoBipadosEAConferenciaFinaliza()
        {
            PacoteClient client = new PacoteClient();
            // No Usuario is set, so this lookup is not limited to a CNPJ.
            PedidoModel pacote = client.GetPedidoRomaneio(new PedidoModel { Codigo = NOTA }).Result;
            List<ProdutoModel> itens = client.GetItensPedidoRomaneio(pacote).Result;
            Assert.Equal(new[] { "100001", "100002", "100003" }, itens.Select(c => c.Caixa).Distinct());
            Assert.Equal(new[] { "P5001", "P5002" }, itens.Where(c => c.Caixa == "100001").Select(c => c.Pedido).Distinct());

            // The first item is marked as fully validated and checked, and the whole list is saved
            // as a closed check; the server stamps DataCad, so it must come back set.
            itens[0].QtdeValidado = 3;
            itens[0].IsConferido = true;
            pacote.Itens = itens;
            pacote.Usuario = "operador";
            pacote.IsFechado = true;
            MessageResponse<PedidoModel> salvo = client.SalvarVendasProd(pacote);
            Assert.NotEqual(default(DateTime), salvo.Result.DataCad);

            // Asking by Codigo alone must return the list just saved, with the first item's
            // changes.
            List<ProdutoModel> bipados = client.GetItensPedidoRomaneioBipados(new PedidoModel { Codigo = NOTA }).Result;
            Assert.Equal(itens.Count, bipados.Count);
            Assert.Equal(3, bipados[0].QtdeValidado);
            Assert.True(bipados[0].IsConferido);

            // Finishing needs only an invoice that exists; Versao is written to the server's log.
            pacote.Versao = "1.0.0";
            Assert.True(client.FinalizarVendasProd(pacote).Result);
        }

        [Fact]
        public void CodigoDeBarraBuscaNoCatalogo()
        {
            // Only one of the two barcodes is in the catalogue, so exactly one product must come
            // back.
            MessageResponse<List<ProdutoModel>> response = new PacoteClient().GetCodigodeBarra(new List<string> { "7891000000090", "7891000000000" });

            Assert.Equal("JAQ040", response.Result.Single().Codigo);
        }

        [Fact]
        public void ClienteSemServidorLanca()
        {
            // A freshly freed port has no listener, so the call must throw rather than return an
            // error response.
            ConfigurationManager.AppSettings["UrlServico"] = "http://127.0.0.1:" + ServidorFixture.PortaLivre() + "/";

            Assert.ThrowsAny<Exception>(() => new UsuarioClient().GetVersion());
        }
    }
}
