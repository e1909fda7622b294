/*
 * Maps one row of CRM.Atendimento for Entity Framework. It holds stored columns, navigations to
 * the people, flow, process, status and task the row points at, and unmapped values that travel
 * with the object but are never read from or written to the table.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ViewModels;
using Models.Seguranca;
using Models.dbo;

namespace Models.Crm
{
    [TrackChanges("Atendimento", "CRM/Atendimento"), Table("CRM.Atendimento")]
    public class Atendimento
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public Nullable<System.DateTime> DataConclusao { get; set; }
        public Nullable<System.DateTime> DataAtendimento { get; set; }
        public Nullable<long> FluxoTrabalhoID { get; set; }
        public Nullable<long> ProcessoID { get; set; }
        public long AtendenteID { get; set; }
        public long PessoaID { get; set; }
        public string Observacao { get; set; }
        public bool Concluido { get; set; }
        public bool GerouTarefa { get; set; }
        public Nullable<long> AtendimentoSituacaoID { get; set; }
        public Nullable<System.TimeSpan> HoraAtendimento { get; set; }

        /// <summary>
        /// Atendente and Pessoa both point to Pessoa, so each ForeignKey names its own column;
        /// without them EF could not tell which ID belongs to which navigation.
        /// </summary>
        [ForeignKey("AtendenteID")]
        public virtual Pessoa Atendente { get; set; }

        [ForeignKey("PessoaID")]
        public virtual Pessoa Pessoa { get; set; }
        /// <summary>
        /// These pair with FluxoTrabalhoID, ProcessoID and AtendimentoSituacaoID by EF's
        /// navigation-name-plus-ID convention, and the nullable IDs make each of those links
        /// optional.
        /// </summary>
        public virtual FluxoTrabalho FluxoTrabalho { get; set; }
        public virtual Processo Processo { get; set; }
        public virtual AtendimentoSituacao AtendimentoSituacao { get; set; }
        public Nullable<long> TarefaID { get; set; }
        public virtual Tarefa Tarefa { get; set; }

        /// <summary>
        /// NotMapped members from here down are not columns, so whatever they hold is lost when the
        /// entity is reloaded from the database.
        /// </summary>
        [NotMapped]
        public byte Tipo { get; set; }
        [NotMapped]
        public string Inicio { get; set; }
        [NotMapped]
        public string Fim { get; set; }
        [NotMapped]
        public Nullable<long> pFluxoTrabalhoID { get; set; }
        [NotMapped]
        public Nullable<long> pProcessoID { get; set; }
        [NotMapped]
        public long pAtendenteID { get; set; }
        [NotMapped]
        public long pPessoaID { get; set; }
        [NotMapped]
        public string pPessoaNome { get; set; }
    }
}
