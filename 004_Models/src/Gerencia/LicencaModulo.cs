/*
 * Row adding one Modulo to one Licenca for a span from Inicio to an optional Conclusao, with a
 * Valor and a separate ValorRepresentante. Licenca.LicencaModulo collects these rows.
 */
using Models.Seguranca;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.LicencaModulo")]
    public class LicencaModulo
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long LicencaID { get; set; }
        public short ModuloID { get; set; }
        public DateTime Inicio { get; set; }
        /// <summary>
        /// Conclusao stays null until set, so any code reading it must handle the null case.
        /// </summary>
        public DateTime? Conclusao { get; set; }
        public decimal Valor { get; set; }
        public decimal ValorRepresentante { get; set; }
        // Relacionamento
        public virtual Licenca Licenca { get; set; }
        public virtual Modulo Modulo { get; set; }
    }
}
