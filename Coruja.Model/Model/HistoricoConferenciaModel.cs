using System;
using System.Collections.Generic;

namespace Coruja.Model
{
    /// <summary>
    /// One failed attempt at a box: its number, when it was made and what was counted.
    /// </summary>
    public class HistoricoConferenciaModel
    {
        public int Tentativa { get; set; }
        public DateTime Data { get; set; }
        public List<ProdutoModel> Itens { get; set; }
    }
}
