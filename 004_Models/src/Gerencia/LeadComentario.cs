/*
 * Entity for table Gerencia.LeadComentario: a text comment on one Lead, written by the Pessoa
 * keyed by CriadoPorID, with creation and edit times. It has the same shape as FluxoComentario but
 * hangs off Lead.
 */
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.LeadComentario")]
    public class LeadComentario
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long LeadID { get; set; }
        public long CriadoPorID { get; set; }
        public string Descricao { get; set; }

        #region Relacionamentos
        public virtual Lead Lead { get; set; }
        public virtual Pessoa CriadoPor { get; set; }
        #endregion
    }
}
