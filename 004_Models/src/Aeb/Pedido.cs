/*
 * Entity Framework entity mapped to Aeb.Pedido, holding an order's head (opening and closing
 * times, guest counts, surcharge, discount and totals) and its history, lines and line discounts.
 * The constructor fills the three collections with empty sets, so lines can be added before any
 * load. GetComissaoTotal and GetComissaoPercentual both read through one private query that goes
 * from the lines to their commissioned tickets. Situacao stores a byte whose values SituacaoPedido
 * names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;
using System.Linq;

namespace Models.Aeb
{
    /// <summary>
    /// An open order of a table or ticket (AeB), its items and discounts, until it is closed
    /// into a movement.
    /// </summary>
    [Table("Aeb.Pedido")]
    public class Pedido
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public DateTime Abertura { get; set; }
        public decimal Acrescimo { get; set; }
        public decimal? AcrescimoPercentual { get; set; }
        public long AtendimentoID { get; set; }
        public DateTime? DataUltimoPedido { get; set; }
        public decimal Desconto { get; set; }
        public decimal? DescontoPercentual { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        /// <summary>
        /// Nullable, so it stays empty until the order is closed.
        /// </summary>
        public DateTime? Fechamento { get; set; }
        public int NumeroPosicoes { get; set; }
        public long? PessoaID { get; set; }
        public bool Posicoes { get; set; }
        public int? QdeCriancas { get; set; }
        public int? QdeHomens { get; set; }
        public int? QdeMulheres { get; set; }
        public int? QdePessoas { get; set; }
        public int? SincronizacaoID { get; set; }
        public byte Situacao { get; set; }
        public decimal SubTotal { get; set; }
        public byte Tipo { get; set; }
        public decimal Total { get; set; }

        /// <summary>
        /// Ties the Atendimento navigation explicitly to AtendimentoID, whose type is
        /// AtendimentoAeb.
        /// </summary>
        [ForeignKey("AtendimentoID")]
        public virtual AtendimentoAeb Atendimento { get; set; }
        public virtual Estabelecimento Estabelecimento { get; set; }
        public virtual Pessoa Pessoa { get; set; }

        public virtual ICollection<PedidoHistorico> PedidoHistorico { get; set; }
        public virtual ICollection<PedidoItem> PedidoItem { get; set; }
        public virtual ICollection<PedidoItemDesconto> PedidoItemDesconto { get; set; }

        /// <summary>
        /// NotMapped members are not stored in Aeb.Pedido; they carry values only while the object
        /// is in memory.
        /// </summary>
        [NotMapped]
        public string AberturaData { get; set; }
        [NotMapped]
        public string AtendimentoGuid { get; set; }
        [NotMapped]
        public bool AtualizarExterno { get; set; }
        [NotMapped]
        public bool CatracaLivre { get; set; }
        [NotMapped]
        public bool CatracaStatus { get; set; }
        [NotMapped]
        public string EstabelecimentoGUID { get; set; }
        [NotMapped]
        public string FechamentoData { get; set; }
        [NotMapped]
        public string Motivo { get; set; }
        [NotMapped]
        public string PedidoObservacaoDescricao { get; set; }
        [NotMapped]
        public long PedidoObservacaoID { get; set; }
        [NotMapped]
        public string TipoNome { get; set; }

        /// <summary>
        /// Service charge of the order: the commission values of the commissioned tickets of its
        /// active items (Status 0), as the commission of the sale is built from them.
        /// </summary>
        public decimal GetComissaoTotal()
        {
            // Sum over an empty sequence is 0. For example, two active lines with commissioned
            // tickets of 5.00 and 3.50 give 8.50; a ticket on a line whose Status is not 0 adds
            // nothing.
            return ComandasComissionadas().Sum(s => s.ComissaoValor);
        }

        /// <summary>
        /// Percentage of the service charge: that of the first commissioned ticket, or zero.
        /// </summary>
        public decimal GetComissaoPercentual()
        {
            // Uses the percentage of whichever commissioned ticket the query yields first; it
            // assumes the tickets share one rate, and with none it returns 0.
            var comanda = ComandasComissionadas().FirstOrDefault();
            return comanda == null ? 0 : comanda.ComissaoPercentual;
        }

        private IEnumerable<Comanda> ComandasComissionadas()
        {
            // A null PedidoItem counts as empty, so this never throws on unloaded lines. It keeps
            // lines with Status 0 and a non-null Comanda, flattens their tickets into one sequence
            // and keeps the commissioned ones. The query is lazy and runs again on each call.
            return (PedidoItem ?? new List<PedidoItem>()).Where(w => w.Status == 0 && w.Comanda != null).SelectMany(s => s.Comanda).Where(w => w.Comissionado);
        }

        /// <summary>
        /// Its underlying type is byte, so a value casts straight to Situacao; for example
        /// (byte)SituacaoPedido.Cancelado is 2.
        /// </summary>
        public enum SituacaoPedido : byte
        {
            Aberto = 0,
            Finalizado = 1,
            Cancelado = 2
        }

        public Pedido()
        {
            PedidoHistorico = new HashSet<PedidoHistorico>();
            PedidoItem = new HashSet<PedidoItem>();
            PedidoItemDesconto = new HashSet<PedidoItemDesconto>();
        }
    }
}
