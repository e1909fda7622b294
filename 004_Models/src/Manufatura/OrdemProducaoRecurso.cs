/*
 * Maps one resource used by a production order, linking the order to a RecursoProducao with a unit
 * cost, a quantity, a total cost and lost, added and finalized quantities.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Manufatura
{
    [Table("Manufatura.OrdemProducaoRecurso")]
    public class OrdemProducaoRecurso
    {
        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int OrdemProducaoID { get; set; }

        public int RecursoProducaoID { get; set; }

        public decimal Custo { get; set; }

        public decimal Qde { get; set; }

        /// <summary>
        /// Stored, not computed; nothing in this class multiplies Custo by Qde, so a cost of 5 with
        /// a quantity of 3 reads 15 here only if the writer stored 15.
        /// </summary>
        public decimal CustoTotal { get; set; }

        public decimal QdePerda { get; set; }

        public decimal QdeAdicionada { get; set; }

        public decimal QdeFinalizada { get; set; }

        public virtual OrdemProducao OrdemProducao { get; set; }

        public virtual RecursoProducao RecursoProducao { get; set; }
    }
}
