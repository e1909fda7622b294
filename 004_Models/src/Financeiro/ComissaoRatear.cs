/*
 * Maps a Financeiro.ComissaoRatear row that links a Comissao to a Pessoa or an Equipe, with Por,
 * Tipo and Valor stored beside the link. Both target keys are nullable. The [NotMapped] strings
 * carry a display name and the GUIDs of the three related rows without storing them.
 */
using Enumerador;
using Enumerador.Seguranca;
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.ComissaoRatear")]
    public class ComissaoRatear
    {
        [Key]
        public int ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }

        public int ComissaoID { get; set; }
        public long? PessoaID { get; set; }
        public long? EquipeID { get; set; }

        /// <summary>
        /// Por is stored as a byte; its SkipTracking ties it to
        /// Enumerador.Financeiro.ComissaoRatearPor.
        /// </summary>
        [Display(Description = "Por")]
        [SkipTracking(AuditoriaCampoTipo.SelectListItemEnum, typeof(Enumerador.Financeiro.ComissaoRatearPor))]
        public byte Por { get; set; }

        /// <summary>
        /// One not-mapped string, labelled Colaborador/Equipe, serves both the Pessoa case and the
        /// Equipe case; it has no column.
        /// </summary>
        [NotMapped]
        [Display(Description = "Colaborador/Equipe")]
        public string ColaboradorEquipeNome
        {
            get;
            set;
        }

        [Display(Description = "Tipo")]
        [SkipTracking(AuditoriaCampoTipo.SelectListItemEnum, typeof(Enumerador.Financeiro.TipoValor))]
        public byte Tipo { get; set; }

        /// <summary>
        /// Here Valor carries AuditoriaCampoTipo.Decimal2Casas, while Tipo above carries the
        /// SelectListItemEnum kind with TipoValor.
        /// </summary>
        [Display(Description = "Valor")]
        [SkipTracking(AuditoriaCampoTipo.Decimal2Casas)]
        public decimal Valor { get; set; }

        public virtual Comissao Comissao { get; set; }
        public virtual Pessoa Pessoa { get; set; }
        public virtual Equipe Equipe { get; set; }
    
        [NotMapped]
        public string ComissaoGuid { get; set; }

        /// <summary>
        /// PessoaGuid and EquipeGuid mirror the two nullable keys as unmapped strings, so either
        /// may be left empty on a given row.
        /// </summary>
        [NotMapped]
        public string PessoaGuid { get; set; }
        [NotMapped]
        public string EquipeGuid { get; set; }
    }
}
