/*
 * Maps an NPS survey for one company to CRM.NpsAvaliacao, with an active flag, a start date and an
 * optional end date. Its questions and collected responses hang off two child collections. The
 * constructor starts both empty, so a new survey can take children before it is saved.
 */
using Models.Seguranca;
using Models.dbo;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using Enumerador.CRM;
using Enumerador.Seguranca;

namespace Models.Crm
{
    [Table("CRM.NpsAvaliacao")]
    [TrackChanges("Avaliação", "CRM/NpsAvaliacao")]
    public class NpsAvaliacao
    {
        public NpsAvaliacao()
        {
            NpsAvaliacaoPergunta = new HashSet<NpsAvaliacaoPergunta>();
            NpsAvaliacaoResposta = new HashSet<NpsAvaliacaoResposta>();
        }

        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        [Display(Description = "Nome")]
        public string Nome { get; set; }

        [SkipTracking(AuditoriaCampoTipo.BOOLEANO)]
        public bool Ativo { get; set; }

        /// <summary>
        /// Fim is nullable, so a survey may have no end date.
        /// </summary>
        public DateTime Inicio { get; set; }

        public DateTime? Fim { get; set; }

        public virtual ICollection<NpsAvaliacaoPergunta> NpsAvaliacaoPergunta { get; set; }

        public virtual ICollection<NpsAvaliacaoResposta> NpsAvaliacaoResposta { get; set; }

        #region FormatacaoDados

        /// <summary>
        /// Not stored and not derived from Fim in this class; its value is only what some caller
        /// sets.
        /// </summary>
        [NotMapped]
        public bool TemFim { get; set; }

        #endregion
    }
}
