/*
 * Maps one row of table Estoque.FechamentoItem: the quantity and cost of one Item in one Setor
 * under a Fechamento, repeating the company, establishment and period values. It also holds
 * optional lot, manufacture, serial and expiry values and optional grade row and column IDs.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Estoque
{
    [TrackChanges("FechamentoItem", "Estoque/FechamentoItem")]
    [Table("Estoque.FechamentoItem")]
    public class FechamentoItem
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public short Status { get; set; }

        /// <summary>
        /// EmpresaID, EstabelecimentoID and Periodo repeat values the parent Fechamento also holds;
        /// this class does not keep them equal.
        /// </summary>
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public long FechamentoID { get; set; }
        public int Periodo { get; set; }
        public long ItemID { get; set; }
        public long SetorID { get; set; }
        public decimal Quantidade { get; set; }
        public decimal Custo { get; set; }
        

        public string Lote { get; set; }
        public string Fabricacao { get; set; }
        public string Serie { get; set; }
        public DateTime? Vencimento { get; set; }
        /// <summary>
        /// Nullable plain values with no GradeItem navigation declared, unlike the grade classes
        /// that map LinhaID and ColunaID with ForeignKey.
        /// </summary>
        public int? LinhaID { get; set; }
        public int? ColunaID { get; set; }
        
        /// <summary>
        /// NotMapped, so it is never read from or written to the table.
        /// </summary>
        [NotMapped]
        public string ItemGuid { get; set; }

        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        public virtual Fechamento Fechamento { get; set; }
        public virtual Models.Movimentacao.Item Item { get; set; }
        public virtual Setor Setor { get; set; }
    }
}
