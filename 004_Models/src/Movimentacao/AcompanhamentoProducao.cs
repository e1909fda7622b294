/*
 * Entity Framework entity for Movimentacao.AcompanhamentoProducao. Each row names one Item by
 * ItemID and ItemNome and may point at a PedidoItem, a MovimentoItem or both. It records start and
 * conclusion times, estimated and executed times, status bytes and copies of setor, category and
 * person names. Only PedidoItem and MovimentoItem have navigation properties, so the other IDs are
 * plain columns. A region of read-only properties turns the timestamps into text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.Aeb;

namespace Models.Movimentacao
{
    [Table("Movimentacao.AcompanhamentoProducao")]
    public class AcompanhamentoProducao
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public DateTime Emissao { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        /// <summary>
        /// PedidoID, PedidoItemID, MovimentoID and MovimentoItemID are all nullable, so a row may
        /// link to either source, to both, or to neither.
        /// </summary>
        public long? PedidoID { get; set; }
        public long? PedidoItemID { get; set; }
        public long? MovimentoID { get; set; }
        public long? MovimentoItemID { get; set; }
        public long? SetorID { get; set; }
        /// <summary>
        /// SetorNome, CategoriaNome, ItemNome and PessoaNome are stored text columns, not read
        /// through navigations.
        /// </summary>
        public string SetorNome { get; set; }
        public int? CategoriaID { get; set; }
        public string CategoriaNome { get; set; }
        public long ItemID { get; set; }
        public string ItemNome { get; set; }
        public string Observacao { get; set; }
        public DateTime? Inicio { get; set; }
        public DateTime? Conclusao { get; set; }
        public DateTime? ConclusaoPedido { get; set; }
        /// <summary>
        /// TempoEstimado and TempoExecutado are stored decimals; nothing here computes either one
        /// from Inicio and Conclusao.
        /// </summary>
        public decimal TempoEstimado { get; set; }
        public decimal TempoExecutado { get; set; }
        public byte Modalidade { get; set; }
        public byte MarketPlaceTipo { get; set; }
        public string MarketPlaceIdentificador { get; set; }
        public byte Situacao { get; set; }
        public byte SituacaoPedido { get; set; }
        public decimal Qtde { get; set; }
        public string Codigo { get; set; }
        public string Identificador { get; set; }
        public string Agrupador { get; set; }
        public string Montagem { get; set; }
        public string PessoaNome { get; set; }
        public virtual PedidoItem PedidoItem { get; set; }
        public virtual MovimentoItem MovimentoItem { get; set; }

        #region Parametros
        [NotMapped]
        public string InclusaoFormatado
        {
            // In this custom pattern "/" and ":" are replaced by the current culture's date and
            // time separators, and HH gives a 24-hour clock.
            get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
        }

        [NotMapped]
        public string InicioFormatado
        {
            // Inicio and Conclusao are nullable; a missing value yields an empty string instead of
            // reaching .Value, which would throw on null.
            get { return Inicio != null ? Inicio.Value.ToString("dd/MM/yyyy HH:mm:ss"): ""; }
        }

        [NotMapped]
        public string ConclusaoFormatado
        {
            get { return Conclusao != null ? Conclusao.Value.ToString("dd/MM/yyyy HH:mm:ss") : ""; }
        }

        #endregion
    }
}
