/*
 * Maps a workflow step to CRM.Processo, holding its company, name, colour, a requisite enum,
 * questionnaire and completion switches, integration settings and an optional document template.
 * Questions, check lists and tasks hang off three child collections that the constructor starts
 * empty. FluxoTrabalho reaches processes through FluxoTrabalhoProcesso rows and through its
 * connected and local links.
 */
using Models.Crm;
using Models.Seguranca;
using Models.dbo;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using Enumerador;
using Enumerador.CRM;
using Enumerador.Seguranca;

namespace Models.Crm
{
    [Table("CRM.Processo")]
    [TrackChanges("Processo", "CRM/Processo")]
    public class Processo
    {
        public Processo()
        {
            ProcessoQuestionario = new HashSet<ProcessoQuestionario>();
            ProcessoCheckList = new HashSet<ProcessoCheckList>();
            // Tarefa starts as a List rather than a HashSet, so items keep insertion order and
            // equal items are not merged.
            Tarefa = new List<Tarefa>();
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

        public string Cor { get; set; }

        [SkipTracking(AuditoriaCampoTipo.ENUM, typeof(ProcessoRequisito))]
        public byte Requisito { get; set; }

        [Display(Description = "Questionário")]
        public bool Questionario { get; set; }

        public bool QuestionarioSoValidoClienteAssinar { get; set; }

        public bool Concluir { get; set; }

        public bool InicializaTarefa { get; set; }

        /// <summary>
        /// The nullable keys make Segmento, IntegracaoPessoa, IntegracaoEquipe and Modelo optional.
        /// IntegracaoStatusID has no navigation in this class and stays a plain column.
        /// </summary>
        public long? SegmentoID { get; set; }

        public byte IntegracaoTipo { get; set; }
        public long? IntegracaoStatusID { get; set; }
        public long? IntegracaoPessoaID { get; set; }
        public long? IntegracaoEquipeID { get; set; }
        public byte IntegracaoOrdemServicoTipo { get; set; }

        /// <summary>
        /// The bool already takes the name ModeloDocumento, so the navigation is called Modelo and
        /// needs the explicit ForeignKey below.
        /// </summary>
        public bool ModeloDocumento { get; set; }
        public long? ModeloDocumentoID { get; set; }

        public virtual Segmento Segmento { get; set; }

        public virtual Pessoa IntegracaoPessoa { get; set; }

        public virtual Equipe IntegracaoEquipe { get; set; }

        [ForeignKey(nameof(ModeloDocumentoID))]
        public virtual ModeloDocumento Modelo { get; set; }

        public virtual ICollection<ProcessoQuestionario> ProcessoQuestionario { get; set; }

        public virtual ICollection<ProcessoCheckList> ProcessoCheckList { get; set; }

        public virtual ICollection<Tarefa> Tarefa { get; set; }

        #region Formatacao

        [Display(Description = "Requisito")]
        [NotMapped]
        public string RequisitoNome
        {
            // Casts the stored Requisito byte to int for GenericEnum's description lookup on
            // ProcessoRequisito.
            get { return GenericEnum<ProcessoRequisito>.GetDescription((int)this.Requisito); }
        }

        [NotMapped]
        public string QuestionarioFormatado
        {
            get { return this.Questionario == false ? "Não" : "Sim"; }
        }

        #endregion

    }
}
