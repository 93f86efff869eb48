/*
 * Checks model rules through public members only: shortage and surplus on ProdutoModel, the
 * recheck history kept by CaixaModel, and how PacoteItemLocalModel turns its Status number into
 * flags.
 */
using System.Linq;
using Coruja.Model;
using Xunit;

namespace Coletor.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// With Qtde 5, validating 3 leaves Falta 2 and no surplus, and validating 7 gives Excesso
        /// 2 and no shortage, so neither value goes below zero; each pair Falta/QtdeRestante and
        /// Excesso/QtdeExcesso must agree.
        /// </summary>
        [Theory]
        [InlineData(5, 3, 2, 0)]
        [InlineData(5, 5, 0, 0)]
        [InlineData(5, 7, 0, 2)]
        public void FaltaEExcessoNuncaFicamAbaixoDeZero(int qtde, int validado, int falta, int excesso)
        {
            ProdutoModel produto = new ProdutoModel { Qtde = qtde, QtdeValidado = validado };

            Assert.Equal(falta, produto.Falta);
            Assert.Equal(falta, produto.QtdeRestante);
            Assert.Equal(excesso, produto.Excesso);
            Assert.Equal(excesso, produto.QtdeExcesso);
        }

        [Fact]
        public void ReconferenciaGuardaCadaTentativaEZeraAoLiberar()
        {
            CaixaModel caixa = new CaixaModel { Codigo = "100001" };
            // Each round clears the recheck list, adds one item whose QtdeValidado equals the
            // attempt number and records it. The history can show 1, 2, 3 only if each entry keeps
            // its own items rather than the list that is cleared next round.
            for (int tentativa = 1; tentativa <= 3; tentativa++)
            {
                caixa.QtdeTentativas = tentativa;
                caixa.CleanListReconferencia();
                caixa.ListRecoferencia.Add(new ProdutoModel { CodigoBarra = "7891000000014", QtdeValidado = tentativa });
                caixa.AddHistorico();
            }

            Assert.Equal(new[] { 1, 2, 3 }, caixa.Historico.Select(c => c.Tentativa));
            Assert.Equal(new[] { 1, 2, 3 }, caixa.Historico.Select(c => c.Itens.Single().QtdeValidado));

            // CleanReconferencia must empty both the recheck list and the history and reset
            // QtdeTentativas to 0.
            caixa.CleanReconferencia();

            Assert.Empty(caixa.ListRecoferencia);
            Assert.Empty(caixa.Historico);
            Assert.Equal(0, caixa.QtdeTentativas);
        }

        [Fact]
        public void PreencherFlagsLeCadaBitDoStatus()
        {
            // Status 5 sets the 1 and 4 bits, which together must read as Checked and Violado
            // without Bipado; Status 2, the 2 bit alone, must read as Bipado only.
            PacoteItemLocalModel checadaVioladaItem = new PacoteItemLocalModel { Status = 5 };
            PacoteItemLocalModel bipadaItem = new PacoteItemLocalModel { Status = 2 };

            checadaVioladaItem.PreencherFlags();
            bipadaItem.PreencherFlags();

            Assert.True(checadaVioladaItem.Checked && checadaVioladaItem.Violado && !checadaVioladaItem.Bipado);
            Assert.True(bipadaItem.Bipado && !bipadaItem.Checked && !bipadaItem.Violado);
        }
    }
}
