/*
 * Row recording a Qtde and a Valor for one LicencaTipo within one LicencaPeriodo, between Inicio
 * and an optional Conclusao. LicencaPeriodo.LicencaHistoricoQtde collects these rows.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.LicencaHistoricoQtde")]
    public class LicencaHistoricoQtde
    {
        [Key]
        public int ID { get; set; }
        public long LicencaPeriodoID { get; set; }
        /// <summary>
        /// A byte, matching LicencaTipo.ID and its constants.
        /// </summary>
        public byte LicencaTipoID { get; set; }
        public short Qtde { get; set; }
        public decimal Valor { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime? Conclusao { get; set; }
        // Relacionamento
        public virtual LicencaPeriodo LicencaPeriodo { get; set; }
        public virtual LicencaTipo LicencaTipo { get; set; }
    }
}
