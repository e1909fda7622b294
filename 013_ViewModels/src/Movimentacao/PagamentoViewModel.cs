/*
 * Describes a payment request as a tree. The payment holds movement, order, attendance, cashier,
 * user and device identifiers with totals, its items and its payment forms. Each item holds
 * assemblies, and each assembly holds component items. Each class with a list creates it empty in
 * its constructor, so a new tree can be walked and appended to at every level without null checks,
 * though a setter can still assign null. Nothing here checks that the totals add up.
 */
using System.Collections.Generic;

namespace ViewModels.Movimentacao
{
    public class PagamentoViewModel
    {
        public PagamentoViewModel()
        {
            MovimentoItem = new List<PagamentoItensViewModel>();
            MovimentoFormaPagamento = new List<PagamentoFormaViewModel>();
        }

        public long MovimentoId { get; set; }
        public long PedidoId { get; set; }
        public long AtendimentoId { get; set; }
        public string AtendimentoTipo { get; set; }
        public string AtendimentoCodigo { get; set; }
        public byte Modalidade { get; set; }
        public long CaixaId { get; set; }
        public string UsuarioId { get; set; }
        public int DispositivoId { get; set; }
        public bool Adiantamento { get; set; }
        public long AdiantamentoId { get; set; }
        public bool Balcao { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Desconto { get; set; }
        public decimal Acrescimo { get; set; }
        public decimal Total { get; set; }
        public string PessoaNome { get; set; }
        /// <summary>
        /// EmissaoFormatado is a settable string here, not derived from a date as in the movement
        /// view models.
        /// </summary>
        public string EmissaoFormatado { get; set; }
        public bool Imprimir { get; set; }
        public string Telefone { get; set; }
        public List<PagamentoItensViewModel> MovimentoItem { get; set; }
        public List<PagamentoFormaViewModel> MovimentoFormaPagamento { get; set; }
    }

    public class PagamentoItensViewModel
    {
        public PagamentoItensViewModel()
        {
            Montagens = new List<PagamentoItensMontagemViewModel>();
        }

        public long ItemId { get; set; }
        public string ItemNome { get; set; }
        public decimal Preco { get; set; }
        public decimal Quantidade { get; set; }
        public decimal PrecoTotal { get; set; }
        /// <summary>
        /// JaEstaSalvo is a plain flag; nothing in this class sets or reads it.
        /// </summary>
        public bool JaEstaSalvo { get; set; }
        public List<PagamentoItensMontagemViewModel> Montagens { get; set; }
    }

    public class PagamentoItensMontagemViewModel
    {
        public PagamentoItensMontagemViewModel()
        {
            Itens = new List<PagamentoItensMontagemItemViewModel>();
        }

        public string Observacao { get; set; }
        public decimal Total { get; set; }
        /// <summary>
        /// The assembly refers to its complement by a long ID, while
        /// MovimentoItemComplementoViewModel uses a GUID string.
        /// </summary>
        public long ItemComplementoID { get; set; }
        public List<PagamentoItensMontagemItemViewModel> Itens { get; set; }
    }

    public class PagamentoItensMontagemItemViewModel
    {
        public long ID { get; set; }
        public long ItemID { get; set; }
        public decimal Total { get; set; }
        public decimal Qtde { get; set; }
        public string Observacao { get; set; }
    }
}
