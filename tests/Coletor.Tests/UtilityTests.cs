/*
 * Unit checks of the helper library with no server and only one temporary file: error detection on
 * MessageResponse, zero padding, repeatable encryption, barcode validation, XML save and load, and
 * enum descriptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Coruja.Enum;
using Coruja.Model;
using Utility.Comunication;
using Utility.Extensions;
using Utility.Security;
using Xunit;

namespace Coletor.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void HasErrorsSoComExcecaoDeErro()
        {
            MessageResponse<bool> response = new MessageResponse<bool>();
            Assert.False(response.HasErrors());

            response.Exceptions.Add(new MessageResponseException("Nota fiscal não encontrada."));
            Assert.True(response.HasErrors());
        }

        [Fact]
        public void CompleteNumeroPreencheComZeros()
        {
            // Padding only widens: 8 at width 3 becomes 008, while 1234, already longer than 3, is
            // kept whole.
            Assert.Equal("008", Texto.CompleteNumero(8, 3));
            Assert.Equal("1234", Texto.CompleteNumero(1234, 3));
        }

        [Fact]
        public void CriptografiaDaOMesmoTextoParaAMesmaSenha()
        {
            Criptografia c = new Criptografia(CryptProvider.DES) { Key = "ENCRYPTION_KEY_PLACEHOLDER" };

            Assert.Equal(c.Encrypt("operador123"), c.Encrypt("operador123"));
            Assert.NotEqual(c.Encrypt("operador123"), c.Encrypt("operador124"));
            // The same input must always encrypt to the same text, so passwords can be compared by
            // equality; null must encrypt like the empty string.
            Assert.Equal(c.Encrypt(""), c.Encrypt(null));
        }

        /// <summary>
        /// Under the EAN-13 rule, the first twelve digits of 7891000000014, weighted 1, 3, 1, 3…,
        /// sum to 46, so the check digit is 4 and the copy ending in 5 must fail; valid codes of 8,
        /// 13 and 14 digits pass, while a letter or 11 digits fail.
        /// </summary>
        [Theory]
        [InlineData("7891000000014", true)]
        [InlineData("7891000000015", false)]
        [InlineData("789100000001A", false)]
        [InlineData("96385074", true)]
        [InlineData("17891000000011", true)]
        [InlineData("78910000000", false)]
        public void ValidacaoCompletaConfereDigitoETamanho(string codigo, bool valido)
        {
            Assert.Equal(valido, codigo.ValidacaoCompleta());
        }

        /// <summary>
        /// The 14-digit code accepted by ValidacaoCompleta above must be rejected here.
        /// </summary>
        [Theory]
        [InlineData("7891000000014", true)]
        [InlineData("7891000000015", false)]
        [InlineData("789100000001A", false)]
        [InlineData("17891000000011", false)]
        public void ValidacaoEAN13SoAceitaTrezeDigitos(string codigo, bool valido)
        {
            Assert.Equal(valido, TextExtension.ValidacaoEAN13(codigo));
        }

        [Fact]
        public void XmlIdaEVoltaEArquivoAusente()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            EnderecoConfigModel padrao = new EnderecoConfigModel();

            // With no file at the path, AbrirXml must return the very object it was called on, not
            // a copy.
            Assert.Same(padrao, padrao.AbrirXml(path));

            // The nested Tipo must survive the round trip.
            new EnderecoConfigModel { QtdeEnd = 12, TipoId = 2, Tipo = new EnderecoTipoModel { Id = 2, Descricao = "SKU" } }.SalvarXml(path);
            EnderecoConfigModel lido = padrao.AbrirXml(path);
            XmlExtensions.DeleteFile(path);

            Assert.Equal(12, lido.QtdeEnd);
            Assert.Equal("SKU", lido.Tipo.Descricao);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void GetEnumListTrazCadaValorComSuaDescricao()
        {
            // The pairs must come out in value order, each value with its description.
            Assert.Equal(new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(0, "Unidade"),
                new KeyValuePair<int, string>(1, "Caixa")
            }, ToDescription.GetEnumList<TipoEmbalagemEnum>());
        }
    }
}
