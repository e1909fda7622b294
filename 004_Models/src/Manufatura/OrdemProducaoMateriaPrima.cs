/*
 * Maps one raw material line of a production order, with the same tracked quantities and costs as
 * the produced items plus a finalized quantity, a Tipo byte and a yield quantity. QdeTotal derives
 * a total from two of those quantities.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;
using Models.Estoque;
using Models.Movimentacao;

namespace Models.Manufatura
{
    [Table("Manufatura.OrdemProducaoMateriaPrima")]
    public class OrdemProducaoMateriaPrima
    {
        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int OrdemProducaoID { get; set; }

        public long ItemID { get; set; }

        public long SetorID { get; set; }

        public decimal QdePlanejada { get; set; }

        public decimal QdeBaixada { get; set; }

        public decimal QdeAdicionada { get; set; }

        public decimal QdeDiminuida { get; set; }

        public decimal QdeFinalizada { get; set; }

        public decimal QdePerda { get; set; }

        public decimal QdeRecusada { get; set; }

        public decimal Custo { get; set; }

        public decimal CustoEsperado { get; set; }
        public byte Tipo { get; set; }
        public int? MedidaID { get; set; }
        public decimal QdeRendimento { get; set; }

        public virtual OrdemProducao OrdemProducao { get; set; }

        public virtual Item Item { get; set; }

        public virtual Setor Setor { get; set; }

        public virtual Medida Medida { get; set; }

        [NotMapped]
        public decimal QdeTotal
        {
            get
            {
                // Sums only the planned and added quantities, so 10 planned with 2.5 added gives
                // 12.5; QdeDiminuida, QdePerda and the other quantities do not enter it.
                return QdePlanejada + QdeAdicionada;
            }
        }
    }
}
