using System;
using System.Collections.Generic;
using ViewModels.Movimentacao;

namespace ViewModels.Estoque
{
    /// <summary>
    /// A count imported from a counting device (BalancoRepository.Importar): when it was counted
    /// and entered, the sector, and the counted products with their quantities.
    /// </summary>
    public class ExportacaoIntegracaoContagemViewModel
    {
        public long SetorId { get; set; }
        public DateTime DataContagem { get; set; }
        public string HoraContagem { get; set; }
        public DateTime DataEntrada { get; set; }
        public string HoraEntrada { get; set; }
        public bool Finalizar { get; set; }
        public bool ZerarEstoque { get; set; }
        public List<ProdutoViewModel> Produtos { get; set; } = new List<ProdutoViewModel>();
    }
}
