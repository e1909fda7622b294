/*
 * Row recording, for one LicencaTipo within one LicencaPeriodo, a string RegistroID with an Inicio
 * and an optional Conclusao. Unlike LicencaHistoricoQtde, it carries no count or value, and
 * LicencaPeriodo has no collection of these rows.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.LicencaHistoricoTempo")]
    public class LicencaHistoricoTempo
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long LicencaPeriodoID { get; set; }
        public byte LicencaTipoID { get; set; }
        public string RegistroID { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime? Conclusao { get; set; }
        // Relacionamento
        public virtual LicencaPeriodo LicencaPeriodo { get; set; }
        public virtual LicencaTipo LicencaTipo { get; set; }
    }
}
