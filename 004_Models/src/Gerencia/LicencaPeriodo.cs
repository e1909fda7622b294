/*
 * Period row of a Licenca, running from Inicio to an optional Conclusao and holding the
 * LicencaHistoricoQtde rows for that span. Periodo renders the span as text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.LicencaPeriodo")]
    public class LicencaPeriodo
    {
        public LicencaPeriodo()
        {
            this.LicencaHistoricoQtde = new HashSet<LicencaHistoricoQtde>();
        }

        [Key]
        public long ID { get; set; }
        public long LicencaID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime? Conclusao { get; set; }
        // Relacionamento
        public virtual Licenca Licenca { get; set; }
        public virtual ICollection<LicencaHistoricoQtde> LicencaHistoricoQtde { get; set; }
        [NotMapped]
        public string Periodo
        {
            get
            {
                // A null Conclusao shows as "Indefinido". Both dates use the current culture's
                // short date format, so under pt-BR an open period reads as Inicio in dd/MM/yyyy
                // followed by " a Indefinido".
                string concluido = "Indefinido";
                if (Conclusao != null)
                {
                    concluido = ((DateTime)Conclusao).ToShortDateString();
                }
                return Inicio.ToShortDateString() + " a " + concluido;
            }
        }
    }
}
