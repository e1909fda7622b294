/*
 * Entity for table Gerencia.FluxoComentario: a text comment on one Fluxo, written by the Pessoa
 * keyed by CriadoPorID, with creation and edit times. Unlike the person keys on Fluxo, CriadoPorID
 * is required.
 */
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.FluxoComentario")]
    public class FluxoComentario
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long FluxoID { get; set; }
        public long CriadoPorID { get; set; }
        public string Descricao { get; set; }

        #region Relacionamentos
        public virtual Fluxo Fluxo { get; set; }
        public virtual Pessoa CriadoPor { get; set; }
        #endregion
    }
}
