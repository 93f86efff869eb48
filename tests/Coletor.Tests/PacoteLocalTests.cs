/*
 * Exercises the on-device store of open packages through PacoteLocal: packages are created, items
 * and box status saved, and everything read back the way a resumed check would read it. State
 * lives in XML files, so each test first deletes the package, item and address-config files to
 * start from nothing.
 */
using System.Linq;
using Coletor.LocalData;
using Coruja.Model;
using Utility.Extensions;
using Xunit;

namespace Coletor.Tests
{
    public class PacoteLocalTests
    {
        private readonly PacoteLocal local = new PacoteLocal();

        /// <summary>
        /// xUnit makes a new instance for each test, so this cleanup runs before every test, not
        /// once per class.
        /// </summary>
        public PacoteLocalTests()
        {
            XmlExtensions.DeleteFile(XmlExtensions.GetXmlEnderecoConfig("PacoteLocal"));
            XmlExtensions.DeleteFile(XmlExtensions.GetXmlEnderecoConfig("PacoteItemLocal"));
            XmlExtensions.DeleteFile(XmlExtensions.GetXmlEnderecoConfig());
        }

        /// <summary>
        /// Every item belongs to order P5001 with Qtde 3; only package, box, barcode and validated
        /// count vary.
        /// </summary>
        private PacoteItemLocalModel Item(int pacoteId, string caixa, string codigoBarra, int validado)
        {
            return new PacoteItemLocalModel { PacoteId = pacoteId, Caixa = caixa, Pedido = "P5001", CodigoBarra = codigoBarra, Qtde = 3, QtdeValidado = validado };
        }

        [Fact]
        public void PacoteRetomadoComItensEStatusDaCaixa()
        {
            // Ids must be positive and grow with each package created.
            PacoteLocalModel pacote = local.CriarPacote(new PacoteLocalModel { Codigo = "NOTA1", NFSaida = "1234", Usuario = "operador" }).Result;
            Assert.True(pacote.Id > 0);
            Assert.True(local.CriarPacote(new PacoteLocalModel { Codigo = "NOTA2", Usuario = "operador" }).Result.Id > pacote.Id);

            local.SalvarItem(Item(pacote.Id, "100001", "7891000000014", 2));
            local.SalvarItem(Item(pacote.Id, "100001", "7891000000021", 0));
            local.SalvarItem(Item(pacote.Id, "100002", "7891000000069", 1));
            // Status is saved per box, yet it must show on every item of that box: below, both
            // items of 100001 read as checked and violated, while 100002 stays unchecked.
            local.SalvarCaixaStatus(new PacoteItemLocalModel { PacoteId = pacote.Id, Caixa = "100001", Checked = true, Violado = true });

            // The search puts the same value in Codigo and NFSaida, and the package must be found
            // whether that value is its Codigo or its number; another Usuario finds nothing.
            PacoteLocalModel porCodigo = local.GetPacote(new PacoteLocalModel { Codigo = "NOTA1", NFSaida = "NOTA1", Usuario = "operador" }).Result;
            PacoteLocalModel porNumero = local.GetPacote(new PacoteLocalModel { Codigo = "1234", NFSaida = "1234", Usuario = "operador" }).Result;
            Assert.Equal(pacote.Id, porCodigo.Id);
            Assert.Equal(pacote.Id, porNumero.Id);
            Assert.Null(local.GetPacote(new PacoteLocalModel { Codigo = "NOTA1", NFSaida = "NOTA1", Usuario = "outro" }).Result);

            var itens = local.GetPacoteAbertoItens(new PacoteItemLocalModel { PacoteId = pacote.Id }).Result;
            // The flags are read only after PreencherFlags has turned each item's Status into
            // them.
            itens.ForEach(c => c.PreencherFlags());
            // Items come back in the order they were saved.
            Assert.Equal(new[] { 2, 0, 1 }, itens.Select(c => c.QtdeValidado));
            Assert.All(itens.Where(c => c.Caixa == "100001"), c => Assert.True(c.Checked && c.Violado && !c.Bipado));
            Assert.False(itens.Single(c => c.Caixa == "100002").Checked);
        }

        [Fact]
        public void ItemSalvoDuasVezesESubstituido()
        {
            // Saving the same package, box and barcode again must replace the item in place: after
            // the third save there are still two items, the first keeps its position and now has
            // QtdeValidado 2.
            local.SalvarItem(Item(1, "100001", "7891000000014", 1));
            local.SalvarItem(Item(1, "100001", "7891000000090", 0));
            local.SalvarItem(Item(1, "100001", "7891000000014", 2));

            var itens = local.GetPacoteAbertoItens(new PacoteItemLocalModel { PacoteId = 1 }).Result;
            Assert.Equal(new[] { "7891000000014", "7891000000090" }, itens.Select(c => c.CodigoBarra));
            Assert.Equal(2, itens[0].QtdeValidado);
        }

        [Fact]
        public void ApagarRemovePacoteEItens()
        {
            PacoteLocalModel pacote = local.CriarPacote(new PacoteLocalModel { Codigo = "NOTA1", Usuario = "operador" }).Result;
            local.SalvarItem(Item(pacote.Id, "100001", "7891000000014", 1));

            // Deleting the open package must report no errors and remove both the package and its
            // items.
            Assert.False(local.ApagarPacoteAberto(pacote).HasErrors());

            Assert.Null(local.GetPacote(new PacoteLocalModel { Codigo = "NOTA1", Usuario = "operador" }).Result);
            Assert.Empty(local.GetPacoteAbertoItens(new PacoteItemLocalModel { PacoteId = pacote.Id }).Result);
        }

        [Fact]
        public void ConfiguracaoDeEnderecoNulaAntesDeSalvar()
        {
            // With no file yet, reading the address config gives null without an error, and saving
            // it returns no result; afterwards the saved values read back, and the type list holds
            // Ids 1 and 2.
            Assert.Null(local.GetEnderecoConfig().Result);
            Assert.False(local.GetEnderecoConfig().HasErrors());

            var salvo = local.SalvarEnderecoConfig(new EnderecoConfigModel { QtdeEnd = 20, TipoId = 2 });
            Assert.False(salvo.HasErrors());
            Assert.Null(salvo.Result);

            EnderecoConfigModel lido = local.GetEnderecoConfig().Result;
            Assert.Equal(20, lido.QtdeEnd);
            Assert.Equal(2, lido.TipoId);
            Assert.Equal(new[] { 1, 2 }, local.GetEnderecosTipo().Result.Select(c => c.Id));
        }
    }
}
