/*
 * Line of a stock transfer: one item with requested and authorized quantities, a unit cost and a
 * total cost, a situation byte, and one delivery forecast each from the requester and the
 * authorizer. The constructor sets its four child collections to empty HashSets so children can be
 * added at once. These collections hold grade and lote entries, each in a requested and an
 * authorized form. Unlike the header, this class carries no TrackChanges attribute.
 */
namespace Models.Estoque
{
    using Enumerador;

    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using Models.Movimentacao;
    using System.ComponentModel.DataAnnotations.Schema;
    using Enumerador.Movimentacao;

    [Table("Estoque.TransferenciaEstoqueItem")]
    public class TransferenciaEstoqueItem
    {
        public TransferenciaEstoqueItem()
        {            
            TransferenciaEstoqueItemGrade = new HashSet<Models.Movimentacao.TransferenciaEstoqueItemGrade>();
            TransferenciaEstoqueItemGradeAutorizado = new HashSet<Models.Movimentacao.TransferenciaEstoqueItemGradeAutorizado>();
            TransferenciaEstoqueItemLote = new HashSet<TransferenciaEstoqueItemLote>();
            TransferenciaEstoqueItemLoteAutorizado = new HashSet<TransferenciaEstoqueItemLoteAutorizado>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long TransferenciaEstoqueID { get; set; }
        [Display(Description = "Produto")]
        public long ItemID { get; set; }
        /// <summary>
        /// Quantidade and QuantidadeAutorizada are stored side by side, and nothing here derives
        /// one from the other. CustoTotal is likewise stored as set rather than computed from
        /// Custo.
        /// </summary>
        public decimal Quantidade { get; set; }
        public decimal QuantidadeAutorizada { get; set; }
        public decimal Custo { get; set; }
        public decimal CustoTotal { get; set; }

        [Display(Description = "Situação")]
        public byte Situacao { get; set; }

        public DateTime? PrevisaoEntregaSolicitante { get; set; }
        public DateTime? PrevisaoEntregaAutorizador { get; set; }

        public virtual TransferenciaEstoque TransferenciaEstoque { get; set; }
        public virtual Models.Movimentacao.Item Item { get; set; }
        public virtual ICollection<Models.Movimentacao.TransferenciaEstoqueItemGrade> TransferenciaEstoqueItemGrade { get; set; }
        public virtual ICollection<Models.Movimentacao.TransferenciaEstoqueItemGradeAutorizado> TransferenciaEstoqueItemGradeAutorizado { get; set; }
        public virtual ICollection<TransferenciaEstoqueItemLote> TransferenciaEstoqueItemLote { get; set; }
        public virtual ICollection<TransferenciaEstoqueItemLoteAutorizado> TransferenciaEstoqueItemLoteAutorizado { get; set; }

        [NotMapped]
        public string SituacaoNome
        {
            get
            {
                // Uses TransferenciaEstoqueItemSituacao, a different enum from the header's
                // TransferenciaEstoqueSituacao, so line codes and header codes are read
                // separately.
                return Enumerador.GenericEnum<Enumerador.Estoque.TransferenciaEstoqueItemSituacao>.GetDescription(this.Situacao);
            }
        }

        /// <summary>
        /// Unmapped strings that this class never fills from PrevisaoEntregaSolicitante.
        /// </summary>
        [NotMapped]
        public string PrevisaoEntregaSolicitanteData { get; set; }

        [NotMapped]
        public string PrevisaoEntregaSolicitanteHora { get; set; }
    }
}
