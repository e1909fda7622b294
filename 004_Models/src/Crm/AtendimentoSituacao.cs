/*
 * Maps a status row of CRM.AtendimentoSituacao, owned by an Empresa through EmpresaID, with a
 * description, a color text and a Tipo byte.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ViewModels;
using Models.dbo;

namespace Models.Crm
{
    [TrackChanges("AtendimentoSituacao", "CRM/AtendimentoSituacao"), Table("CRM.AtendimentoSituacao")]
    public class AtendimentoSituacao
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public string Descricao { get; set; }
        public string Cor { get; set; }
        public byte Tipo { get; set; }
        public int EmpresaID { get; set; }
        public virtual Empresa Empresa { get; set; }

        /// <summary>
        /// Inicio and Fim are not stored; they only carry text alongside the entity and come back
        /// null after a reload.
        /// </summary>
        [NotMapped]
        public string Inicio { get; set; }
        [NotMapped]
        public string Fim { get; set; }
    }
}
