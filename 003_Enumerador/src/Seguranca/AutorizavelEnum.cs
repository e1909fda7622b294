/*
 * Numbers twenty permissions from 1 to 20 and gives each a key in its Description of the form
 * "/Movimentacao/{screen}/{action}". Sales take 1 to 5, quotes 6 to 11 and orders 12 to 20.
 * Editing a Description changes the key a member matches, while renaming a member leaves its key
 * unchanged.
 */
using System.ComponentModel;

namespace Enumerador.Seguranca
{
    /// <summary>
    /// Permissions (Seguranca.Autorizavel rows) that the first-use wizard grants to the "Caixas/Vendedores"
    /// group; the description is the permission key (AutorizavelChave).
    /// </summary>
    public enum AutorizavelEnum
    {
        /// <summary>
        /// The create action's key ends in "Novo" even though the member names say Incluir; the
        /// same holds for quotes and orders.
        /// </summary>
        [Description("/Movimentacao/Venda/Visualizar")] MoVendaVisualizar = 1,
        [Description("/Movimentacao/Venda/Novo")] MoVendaIncluir = 2,
        [Description("/Movimentacao/Venda/Editar")] MoVendaEditar = 3,
        [Description("/Movimentacao/Venda/Cancelar")] MoVendaCancelar = 4,
        [Description("/Movimentacao/Venda/EditarPreco")] MoVendaEditarPreco = 5,
        [Description("/Movimentacao/Orcamento/Visualizar")] MoOrcamentoVisualizar = 6,
        [Description("/Movimentacao/Orcamento/Novo")] MoOrcamentoIncluir = 7,
        [Description("/Movimentacao/Orcamento/Editar")] MoOrcamentoEditar = 8,
        /// <summary>
        /// Only quotes have an authorise action: MoOrcamentoAutorizar, 9, carries
        /// "/Movimentacao/Orcamento/Autorizar".
        /// </summary>
        [Description("/Movimentacao/Orcamento/Autorizar")] MoOrcamentoAutorizar = 9,
        [Description("/Movimentacao/Orcamento/Cancelar")] MoOrcamentoCancelar = 10,
        [Description("/Movimentacao/Orcamento/EditarPreco")] MoOrcamentoEditarPreco = 11,
        [Description("/Movimentacao/Encomenda/Visualizar")] MoEncomendaVisualizar = 12,
        [Description("/Movimentacao/Encomenda/Novo")] MoEncomendaIncluir = 13,
        [Description("/Movimentacao/Encomenda/Editar")] MoEncomendaEditar = 14,
        /// <summary>
        /// Orders add four production and delivery steps, 15 to 18, before cancelling at 19.
        /// </summary>
        [Description("/Movimentacao/Encomenda/EmProducao")] MoEncomendaEmProducao = 15,
        [Description("/Movimentacao/Encomenda/ProducaoConcluida")] MoEncomendaProducaoConcluida = 16,
        [Description("/Movimentacao/Encomenda/SaiuParaEntrega")] MoEncomendaSaiuParaEntrega = 17,
        [Description("/Movimentacao/Encomenda/Finalizar")] MoEncomendaFinalizar = 18,
        [Description("/Movimentacao/Encomenda/Cancelar")] MoEncomendaCancelar = 19,
        [Description("/Movimentacao/Encomenda/EditarPreco")] MoEncomendaEditarPreco = 20,
    }
}
