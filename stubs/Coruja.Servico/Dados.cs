// Part of the stand-in for the company's server: what dados.xml holds.
using System.Collections.Generic;
using Coruja.Model;

namespace Coruja.Servico
{
    /// <summary>
    /// The users (passwords as the client encrypts them), the invoices with their items (Usuario
    /// holds the CNPJ an invoice is addressed to) and the product catalogue.
    /// </summary>
    public class Dados
    {
        public List<UsuarioModel> Usuarios { get; set; }
        public List<PedidoModel> Notas { get; set; }
        public List<ProdutoModel> Catalogo { get; set; }
    }
}
