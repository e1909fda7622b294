/*
 * Entity Framework entity classes for the CRM schema, built around Tarefa. A task row refers by
 * key to people, workflow, process, route and priority, and it owns child rows for comments,
 * checklist items, history, questionnaire answers, check-in and check-out details, extra
 * allocators and attachments, each of which carries TarefaID back to it. RotaMapeamento groups
 * tasks into a mapped route through RotaMapeamentoItens, and RotaParticipantes links people to a
 * Rota. SubModeloDocumento stores filter, result and display settings with grouping and display
 * child rows, while Segmento and Situacao are per-company name lists. The classes hold no logic,
 * and their NotMapped members are never stored.
 */
using Enumerador;
using Enumerador.Financeiro;
using Enumerador.Seguranca;
using Models.Contratos;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace Models.Crm
{
    #region Rota Mapeamento / Comentario / CheckList / Historico / Questionario / Alocadores / Anexos

    [TrackChanges("Mapeamento de Rota", "/CRM/RotaMapeamento")]
    [Table("CRM.RotaMapeamento")]
    public class RotaMapeamento
    {
        /// <summary>
        /// The item collection starts empty, so a new mapping can receive tasks before it is saved.
        /// </summary>
        public RotaMapeamento()
        {
            RotaMapeamentoItens = new HashSet<RotaMapeamentoItens>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public string Nome { get; set; }
        public string Codigo { get; set; }
        public DateTime Inicio { get; set; }
        /// <summary>
        /// A null Conclusao leaves the mapping open. Nothing here sets or checks it against Inicio.
        /// </summary>
        public DateTime? Conclusao { get; set; }
        public long AlocadorID { get; set; }
        public long? RotaID { get; set; }
        /// <summary>
        /// Tipo, ModoTrafego and Situacao are stored as raw bytes. No enum type is bound to them in
        /// this class.
        /// </summary>
        public byte Tipo { get; set; }
        public byte ModoTrafego { get; set; }
        public byte Situacao { get; set; }
        public string Partida { get; set; }
        public string Chegada { get; set; }
        public string URL { get; set; }
        public string VeiculoPlaca { get; set; }
        /// <summary>
        /// VeiculoOdometro is a string, so no numeric range or format is enforced by the model.
        /// </summary>
        public string VeiculoOdometro { get; set; }

        /// <summary>
        /// The Alocador navigation pairs with AlocadorID by naming convention. The Models.dbo
        /// prefix selects that namespace's Pessoa and Empresa types.
        /// </summary>
        public virtual Models.dbo.Pessoa Alocador { get; set; }
        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Rota Rota { get; set; }
        public virtual ICollection<RotaMapeamentoItens> RotaMapeamentoItens { get; set; }
    }

    /// <summary>
    /// Join row between a route mapping and a task. Each row holds one RotaMapeamentoID and one
    /// TarefaID.
    /// </summary>
    [Table("CRM.RotaMapeamentoItens")]
    public class RotaMapeamentoItens
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long RotaMapeamentoID { get; set; }
        public long TarefaID { get; set; }
        /// <summary>
        /// Sequencia is an optional byte, so it can be null or range from 0 to 255. Nothing here
        /// keeps it unique within a mapping.
        /// </summary>
        public byte? Sequencia { get; set; }

        public virtual RotaMapeamento RotaMapeamento { get; set; }
        public virtual Tarefa Tarefa { get; set; }

    }

    /// <summary>
    /// Join row linking a Pessoa to a Rota. Nothing in the class prevents the same pair from
    /// appearing twice.
    /// </summary>
    [TrackChanges("ParticipantesRota", "CRM/ParticipantesRota")]
    [Table("CRM.RotaParticipantes")]
    public class RotaParticipantes
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long RotaID { get; set; }
        public long PessoaID { get; set; }

        public virtual Rota Rota { get; set; }
        public virtual Models.dbo.Pessoa Pessoa { get; set; }
    }

    [TrackChanges("Segmento processos", "CRM/Segmento")]
    [Table("CRM.Segmento")]
    public class Segmento
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }

        /// <summary>
        /// StringLength fills {0} with the field name and {1} with the limit, so an over-long name
        /// reports "Limite do campo Nome é 80 caracteres". Required rejects null, and by default it
        /// also rejects empty values during validation.
        /// </summary>
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        [Required]
        public string Nome { get; set; }

        public virtual Models.dbo.Empresa Empresa { get; set; }
    }

    /// <summary>
    /// Situacao has the same shape as Segmento. Tarefa refers to it only through SituacaoID,
    /// without a navigation.
    /// </summary>
    [TrackChanges("Situação", "CRM/Situacao")]
    [Table("CRM.Situacao")]
    public class Situacao
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }

        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        [Required]
        public string Nome { get; set; }

        public virtual Models.dbo.Empresa Empresa { get; set; }
    }

    [TrackChanges("Sub Modelo de Documento", "CRM/SubModeloDocumento")]
    [Table("CRM.SubModeloDocumento")]
    public class SubModeloDocumento
    {
        /// <summary>
        /// Both child collections start empty, so settings can be attached to a new model before it
        /// is saved.
        /// </summary>
        public SubModeloDocumento()
        {
            SubModeloDocumentoAgrupamento = new HashSet<SubModeloDocumentoAgrupamento>();
            SubModeloDocumentoExibicao = new HashSet<SubModeloDocumentoExibicao>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        [Required]
        public string Nome { get; set; }
        /// <summary>
        /// Filter criteria are kept as plain strings. Any parsing into lists of IDs happens outside
        /// these classes.
        /// </summary>
        public string FiltroFluxoTrabalho { get; set; }
        public string FiltroProcesso { get; set; }
        public string FiltroParticipante { get; set; }
        public string FiltroAlocado { get; set; }
        /// <summary>
        /// Each date pair has a boolean beside it. Inicio and Fim are nullable, so the pair can be
        /// empty whether or not the flag is set.
        /// </summary>
        public bool FiltroFiltrarDataHoraAtendimento { get; set; }
        public DateTime? FiltroDataHoraAtendimentoInicio { get; set; }
        public DateTime? FiltroDataHoraAtendimentoFim { get; set; }
        public bool FiltroFiltrarConclusao { get; set; }
        public DateTime? FiltroConclusaoInicio { get; set; }
        public DateTime? FiltroConclusaoFim { get; set; }
        public string FiltroPrioridade { get; set; }
        public string FiltroQuestionario { get; set; }
        public string FiltroCheckList { get; set; }
        /// <summary>
        /// Tipo, Por, Modelo and ResultadoCampo are raw byte codes with no enum bound here.
        /// </summary>
        public byte Tipo { get; set; }
        public byte Por { get; set; }
        public byte Modelo { get; set; }
        public byte ResultadoCampo { get; set; }
        public bool ResultadoQuantidade { get; set; }
        public bool ResultadoPercentual { get; set; }
        public bool SomenteConcluidos { get; set; }
        public bool ExibicaoExibirTotais { get; set; }
        public string Conteudo { get; set; }
        public int EmpresaID { get; set; }
        /// <summary>
        /// AgruparID has no navigation property in this class.
        /// </summary>
        public long? AgruparID { get; set; }

        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual ICollection<SubModeloDocumentoAgrupamento> SubModeloDocumentoAgrupamento { get; set; }
        public virtual ICollection<SubModeloDocumentoExibicao> SubModeloDocumentoExibicao { get; set; }
    }

    /// <summary>
    /// This class has no navigation back to its parent. Entity Framework's convention still links
    /// it to SubModeloDocumento's collection through the SubModeloDocumentoID name.
    /// </summary>
    [Table("CRM.SubModeloDocumentoAgrupamento")]
    public class SubModeloDocumentoAgrupamento
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long SubModeloDocumentoID { get; set; }
        public byte Campo { get; set; }
        /// <summary>
        /// Ordem is a byte holding 0 to 255. Nothing here keeps it unique per parent.
        /// </summary>
        public byte Ordem { get; set; }
    }

    /// <summary>
    /// Linked to its parent the same way as the grouping rows, through the SubModeloDocumentoID
    /// naming convention.
    /// </summary>
    [Table("CRM.SubModeloDocumentoExibicao")]
    public class SubModeloDocumentoExibicao
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long SubModeloDocumentoID { get; set; }
        public byte Campo { get; set; }
        public string Nome { get; set; }
    }

    [TrackChanges("Tarefa", "CRM/Tarefa")]
    [Table("CRM.Tarefa")]
    public class Tarefa
    {
        /// <summary>
        /// All seven child collections start as empty sets, so a new task can collect comments,
        /// checklist items and other children before it is saved.
        /// </summary>
        public Tarefa()
        {
            TarefaComentario = new HashSet<TarefaComentario>();
            TarefaCheckList = new HashSet<TarefaCheckList>();
            TarefaHistorico = new HashSet<TarefaHistorico>();
            TarefaQuestionario = new HashSet<TarefaQuestionario>();
            TarefaDetalhe = new HashSet<TarefaDetalhe>();
            TarefaAlocadores = new HashSet<TarefaAlocadores>();
            TarefaAnexo = new HashSet<TarefaAnexo>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }

        /// <summary>
        /// Titulo is required and limited to 400 characters, the longest limit in this file. The
        /// message reads "Limite do campo Titulo é 400 caracteres".
        /// </summary>
        [StringLength(400, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        [Required]
        public string Titulo { get; set; }

        /// <summary>
        /// Concluido carries SkipTracking with AuditoriaCampoTipo.Bij, while the key columns below
        /// use SkipTracking(false).
        /// </summary>
        [Display(Description = "Concluído")]
        [SkipTracking(AuditoriaCampoTipo.Bij)]
        public bool Concluido { get; set; }

        [Display(Description = "Conclusão")]
        public DateTime? Conclusao { get; set; }
        [Display(Description = "Previsão Conclusão")]
        public DateTime? PrevisaoConclusao { get; set; }
        /// <summary>
        /// The appointment date and time are separate nullable columns, so either one can be set
        /// without the other.
        /// </summary>
        [Display(Description = "Data Atendimento")]
        public DateTime? DataAtendimento { get; set; }
        [Display(Description = "Hora Atendimento")]
        public TimeSpan? HoraAtendimento { get; set; }

        /// <summary>
        /// The AlocadorID, CriadorID, PessoaID, FluxoTrabalhoID and ProcessoID keys are
        /// non-nullable longs, so each task must reference all of those rows.
        /// </summary>
        [SkipTracking(false)]
        public long AlocadorID { get; set; }
        [SkipTracking(false)]
        public long CriadorID { get; set; }
        [SkipTracking(false)]
        public long PessoaID { get; set; }
        [SkipTracking(false)]
        public long FluxoTrabalhoID { get; set; }
        [SkipTracking(false)]
        public long ProcessoID { get; set; }
        [SkipTracking(false)]
        public long? RotaID { get; set; }

        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Responsavel { get; set; }

        [SkipTracking(false)]
        public long? PrioridadeID { get; set; }
        /// <summary>
        /// IntegracaoID, TarefaPaiID and SituacaoID have no navigation properties here. They are
        /// stored as plain key values.
        /// </summary>
        [SkipTracking(false)]
        public long? IntegracaoID { get; set; }    
        [SkipTracking(false)]
        public long? TarefaPaiID { get; set; }
        [SkipTracking(false)]
        public long? SituacaoID { get; set; }


        /// <summary>
        /// Three navigations point to Pessoa, and ForeignKey ties each one explicitly to its own
        /// column.
        /// </summary>
        [ForeignKey("AlocadorID")]
        public virtual Models.dbo.Pessoa Alocador { get; set; }
        [ForeignKey("CriadorID")]
        public virtual Models.dbo.Pessoa Criador { get; set; }
        [ForeignKey("PessoaID")]
        public virtual Models.dbo.Pessoa Pessoa { get; set; }
        /// <summary>
        /// FluxoTrabalho, Processo, Rota, Prioridade and Empresa rely on convention to pair with
        /// their ID properties of the same name.
        /// </summary>
        public virtual FluxoTrabalho FluxoTrabalho { get; set; }
        public virtual Processo Processo { get; set; }
        public virtual Rota Rota { get; set; }

        public virtual Prioridade Prioridade { get; set; }
        public virtual Models.dbo.Empresa Empresa { get; set; }

        public virtual ICollection<TarefaComentario> TarefaComentario { get; set; }
        public virtual ICollection<TarefaCheckList> TarefaCheckList { get; set; }
        public virtual ICollection<TarefaHistorico> TarefaHistorico { get; set; }
        public virtual ICollection<TarefaQuestionario> TarefaQuestionario { get; set; }
        public virtual ICollection<TarefaDetalhe> TarefaDetalhe { get; set; }
        public virtual ICollection<TarefaAlocadores> TarefaAlocadores { get; set; }
        public virtual ICollection<TarefaAnexo> TarefaAnexo { get; set; }

        /// <summary>
        /// Tipo, Inicio, Fim and QuantidadeRegistros are NotMapped and never persisted. Inicio and
        /// Fim are strings here, not dates.
        /// </summary>
        [NotMapped] public byte Tipo { get; set; }
        [NotMapped] public string Inicio { get; set; }
        [NotMapped] public string Fim { get; set; }
        [NotMapped] public byte QuantidadeRegistros { get; set; }
    }

    /// <summary>
    /// Join row adding further allocators to a task, in addition to the single AlocadorID on
    /// Tarefa.
    /// </summary>
    [TrackChanges("TarefaAlocadores", "CRM/TarefaAlocadores")]
    [Table("CRM.TarefaAlocadores")]
    public class TarefaAlocadores
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long AlocadorID { get; set; }
        public long TarefaID { get; set; }

        public virtual Models.dbo.Pessoa Alocador { get; set; }
        public virtual Tarefa Tarefa { get; set; }
    }

    /// <summary>
    /// The table name uses "Crm" casing while the rest of the schema names in this file use "CRM".
    /// </summary>
    [TrackChanges("TarefaAnexo", "CRM/TarefaAnexo")]
    [Table("Crm.TarefaAnexo")]
    public class TarefaAnexo
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long TarefaID { get; set; }
        public string Nome { get; set; }
        public string Caminho { get; set; }

        public virtual Tarefa Tarefa { get; set; }
    }

    /// <summary>
    /// Each checklist item has its own Concluido flag. Nothing in the model ties these flags to
    /// Tarefa.Concluido.
    /// </summary>
    [Table("CRM.TarefaCheckList")]
    public class TarefaCheckList
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public string Nome { get; set; }
        public string Observacao { get; set; }
        public long TarefaID { get; set; }
        public bool Concluido { get; set; }

        public virtual Tarefa Tarefa { get; set; }
    }

    [Table("CRM.TarefaComentario")]
    public class TarefaComentario
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public string Conteudo { get; set; }
        public long TarefaID { get; set; }
        public long PessoaID { get; set; }
        /// <summary>
        /// Data and Hora hold the comment's date and time of day separately, apart from the
        /// Inclusao timestamp.
        /// </summary>
        public DateTime Data { get; set; }
        public TimeSpan Hora { get; set; }

        public virtual Tarefa Tarefa { get; set; }
        public virtual Models.dbo.Pessoa Pessoa { get; set; }
    }

    [TrackChanges("Tarefa - Detalhe", "CRM/TarefaDetalhe")]
    [Table("CRM.TarefaDetalhe")]
    public class TarefaDetalhe
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        /// <summary>
        /// Coordinates are kept as strings, so no numeric range check happens in the model.
        /// </summary>
        public string CheckInLat { get; set; }
        public string CheckInLng { get; set; }
        public DateTime? DataCheckIn { get; set; }
        public string CheckOutLat { get; set; }
        public string CheckOutLng { get; set; }
        public DateTime? DataCheckOut { get; set; }
        /// <summary>
        /// Assinatura is free text with no length limit set on this model.
        /// </summary>
        public string Assinatura { get; set; }
        public long ProcessoID { get; set; }
        public long TarefaID { get; set; }

        public virtual Processo Processo { get; set; }
        public virtual Tarefa Tarefa { get; set; }
    }

    /// <summary>
    /// History row recording the operator who acted, the process, and an optional PessoaID.
    /// </summary>
    [Table("CRM.TarefaHistorico")]
    public class TarefaHistorico
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long OperadorID { get; set; }
        public long ProcessoID { get; set; }
        public long TarefaID { get; set; }
        public long? PessoaID { get; set; }

        /// <summary>
        /// Operador and Pessoa both target Pessoa. They pair with OperadorID and PessoaID by naming
        /// convention.
        /// </summary>
        public virtual Models.dbo.Pessoa Operador { get; set; }
        public virtual Models.dbo.Pessoa Pessoa { get; set; }
        public virtual Processo Processo { get; set; }
        public virtual Tarefa Tarefa { get; set; }
    }

    [Table("CRM.TarefaQuestionario")]
    public class TarefaQuestionario
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long TarefaID { get; set; }
        /// <summary>
        /// Each answer row links a task, a question and a process. Resposta holds the answer as
        /// text.
        /// </summary>
        public long PerguntaID { get; set; }
        public long ProcessoID { get; set; }
        public string Resposta { get; set; }

        public virtual Tarefa Tarefa { get; set; }
        public virtual Pergunta Pergunta { get; set; }
        public virtual Processo Processo { get; set; }

        /// <summary>
        /// PerguntaTipo, Respostas and Randomico are NotMapped and are never saved or loaded by
        /// Entity Framework.
        /// </summary>
        [NotMapped] public byte PerguntaTipo { get; set; }
        [NotMapped] public List<PerguntaItem> Respostas { get; set; }
        [NotMapped] public long Randomico { get; set; }
    }

    #endregion Rota Mapeamento / Comentario / CheckList / Historico / Questionario / Alocadores / Anexos
}
