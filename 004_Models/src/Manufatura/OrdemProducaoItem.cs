/*
 * Maps one produced item of a production order, at a sector and with an optional measure. It
 * records planned, concluded, refused, written-off, added, reduced and lost quantities, actual and
 * expected cost, an optional validity and a yield.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;
using Models.Estoque;
using Models.Movimentacao;

namespace Models.Manufatura
{
    [Table("Manufatura.OrdemProducaoItem")]
    public class OrdemProducaoItem
    {
        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int OrdemProducaoID { get; set; }

        public long ItemID { get; set; }

        public long SetorID { get; set; }

        /// <summary>
        /// Each quantity is a separate stored column; nothing in this class combines them, unlike
        /// QdeTotal on OrdemProducaoMateriaPrima.
        /// </summary>
        public decimal QdePlanejada { get; set; }

        public decimal QdeConcluida { get; set; }

        public decimal QdeRecusada { get; set; }

        public decimal QdeBaixada { get; set; }

        public decimal QdeAdicionada { get; set; }

        public decimal QdeDiminuida { get; set; }

        public decimal QdePerda { get; set; }

        public decimal Custo { get; set; }

        public decimal CustoEsperado { get; set; }

        /// <summary>
        /// Nullable, so an item may carry no measure, and Medida then stays null.
        /// </summary>
        public int? MedidaID { get; set; }


        public DateTime? Validade { get; set; }

        public decimal Rendimento { get; set; }

        public virtual OrdemProducao OrdemProducao { get; set; }

        public virtual Item Item { get; set; }

        public virtual Setor Setor { get; set; }

        public virtual Medida Medida { get; set; }
    }
}
