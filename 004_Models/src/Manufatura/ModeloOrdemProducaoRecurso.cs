/*
 * Maps one resource line of a production order template, joining a ModeloOrdemProducao to a
 * RecursoProducao with a quantity; both sides are reachable through navigation properties keyed by
 * the two int ids.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Manufatura
{
    [Table("Manufatura.ModeloOrdemProducaoRecurso")]
    public class ModeloOrdemProducaoRecurso
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int ModeloOrdemProducaoID { get; set; }
        public int RecursoProducaoID { get; set; }
        public decimal Qde { get; set; }

        public virtual ModeloOrdemProducao ModeloOrdemProducao { get; set; }
        public virtual RecursoProducao RecursoProducao { get; set; }
    }
}
