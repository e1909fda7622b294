/*
 * Maps a workflow record to the CRM.FluxoTrabalho table. Each record holds its company, name,
 * visibility, active period, board and task display switches, custom task field labels, and
 * optional links to other workflows and processes. The constructor fills the two child
 * collections, so a new instance can take processes and users before it is saved. The Formatacao
 * region adds unmapped, read-only text built from stored columns: the visibility description, Sim
 * or Não for Ativo, label fallbacks and the date period. None of that text reaches the database.
 */
using Enumerador;
using Enumerador.CRM;
using Enumerador.dbo;
using Enumerador.Seguranca;
using Infra;
using Models.dbo;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace Models.Crm
{
    [Table("CRM.FluxoTrabalho")]
    [TrackChanges("FluxoTrabalho", "CRM/FluxoTrabalho")]
    public class FluxoTrabalho
    {
        /// <summary>
        /// Starts both collections as empty HashSets, so code that adds FluxoTrabalhoProcesso or
        /// FluxoTrabalhoUsuario rows to a new workflow never meets null.
        /// </summary>
        public FluxoTrabalho()
        {
            FluxoTrabalhoProcesso = new HashSet<FluxoTrabalhoProcesso>();
            FluxoTrabalhoUsuario = new HashSet<FluxoTrabalhoUsuario>();
        }

        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        /// <summary>
        /// Non-nullable, so every workflow belongs to a company; EF matches it to the Empresa
        /// navigation by the name Empresa plus ID.
        /// </summary>
        public int EmpresaID { get; set; }

        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        [Display(Description = "Nome")]
        public string Nome { get; set; }

        [Display(Description = "Descricao")]
        public string Descricao { get; set; }

        /// <summary>
        /// Stored as a byte holding a FluxoTrabalhoVisivelPara value; VisivelParaNome turns that
        /// byte into display text.
        /// </summary>
        [Display(Description = "Visível para")]
        [SkipTracking(AuditoriaCampoTipo.ENUM, typeof(FluxoTrabalhoVisivelPara))]
        public byte VisivelPara { get; set; }

        public bool Ativo { get; set; }

        public string Cor { get; set; }

        [Display(Description = "Conclusão")]
        [SkipTracking(AuditoriaCampoTipo.DATAHORA)]
        public DateTime? Conclusao { get; set; }

        /// <summary>
        /// Inicio is required while Conclusao may be null; Periodo shows a null Conclusao as
        /// Indefinido.
        /// </summary>
        [Display(Description = "Início")]
        [SkipTracking(AuditoriaCampoTipo.DATAHORA)]
        public DateTime Inicio { get; set; }

        [Display(Description = "Vísivil no Menu ?")]
        public bool? VisivelNoMenu { get; set; }

        /// <summary>
        /// Nullable, so besides true and false this flag can also be left unset.
        /// </summary>
        public bool? FluxoConectado { get; set; }

        /// <summary>
        /// These nullable keys make the connected workflow, the connected process and the local
        /// process optional. Each one pairs by name with the navigation of the same stem below.
        /// FluxoTrabalhoConectado points back at this same table.
        /// </summary>
        public long? FluxoTrabalhoConectadoID { get; set; }

        public long? ProcessoConectadoID { get; set; }

        public long? ProcessoLocalID { get; set; }

        public bool MostrarIniciaisResponsavel { get; set; }

        public bool MostrarTempoConcluirTarefa { get; set; }

        public bool MostrarDataHoraAtendimento { get; set; }

        public bool MostrarParticipante { get; set; }

        public bool MostrarIconeLinhaTempo { get; set; }

        public bool MostrarIconeTotaisMembros { get; set; }

        public bool MostrarIconeTotaisComentarios { get; set; }

        public bool MostrarIconeTotaisCheckList { get; set; }

        public bool MostrarIconePrioridade { get; set; }

        public bool MostrarPrevisaoConclusao { get; set; }

        /// <summary>
        /// Per-field switches for the task view; each has its own column and defaults to false on a
        /// new instance.
        /// </summary>
        public bool TarefaMostrarAlocado { get; set; }
        public bool TarefaMostrarDataHora { get; set; }
        public bool TarefaMostrarConcluido { get; set; }
        public bool TarefaMostrarParticipante { get; set; }
        public bool TarefaMostrarResponsavel { get; set; }
        public bool TarefaMostrarPrioridade { get; set; }
        public bool TarefaMostrarMembros { get; set; }
        public bool TarefaMostrarComentarios { get; set; }
        public bool TarefaMostrarQuestionarios { get; set; }
        public bool TarefaMostrarCheckList { get; set; }
        public bool TarefaMostrarAnexos { get; set; }
        public bool TarefaMostrarSituacao { get; set; }
        public bool TarefaMostrarPrevisaoConclusao { get; set; }

        /// <summary>
        /// Custom task field labels; when one is null or empty, its matching Formatado property
        /// shows a fixed default instead.
        /// </summary>
        public string TarefaDescricaoTitulo { get; set; }
        public string TarefaDescricaoAlocado { get; set; }
        public string TarefaDescricaoParticipante { get; set; }
        public string TarefaDescricaoResponsavel { get; set; }
        public string TarefaDescricaoPrioridade { get; set; }
        public string TarefaDescricaoDataHora { get; set; }
        public string TarefaDescricaoConcluido { get; set; }
        public string TarefaDescricaoSituacao { get; set; }

        /// <summary>
        /// The flag and the key are separate columns. Because the bool already takes the name
        /// ModeloDocumento, the navigation is called Modelo and needs an explicit ForeignKey.
        /// </summary>
        public bool ModeloDocumento { get; set; }
        public long? ModeloDocumentoID { get; set; }

        [Display(Description = "Tem ligação com outro fluxo de trabalho ?")]
        [SkipTracking(AuditoriaCampoTipo.BOOLEANO)]
        public bool TemLigacaoComOutroFluxoTrabalho { get; set; }

        /// <summary>
        /// Each Escolha byte sits beside a nullable Ligacao key. These Ligacao keys have no
        /// navigation property in this class, so EF stores them as plain columns with no
        /// relationship from here.
        /// </summary>
        public Byte EscolhaFluxoTrabalho { get; set; }
        public long? FluxoTrabalhoLigacaoID { get; set; }

        public Byte EscolhaProcesso { get; set; }
        public long? ProcessoLigacaoID { get; set; }

        public Byte EscolhaSituacao { get; set; }
        public long? SituacaoLigacaoID { get; set; }
        /// <summary>
        /// Nullable, so the Estabelecimento link is optional.
        /// </summary>
        public long? EstabelecimentoID { get; set; }


        [Display(Description = "Criar tarefa nesse novo fluxo de trabalho ?")]
        [SkipTracking(AuditoriaCampoTipo.BOOLEANO)]
        public bool CriarTarefaNesseNovoFluxoTrabalho { get; set; }

        public virtual Empresa Empresa { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }

        public virtual FluxoTrabalho FluxoTrabalhoConectado { get; set; }

        public virtual Processo ProcessoConectado { get; set; }

        public virtual Processo ProcessoLocal { get; set; }

        /// <summary>
        /// Needed because the navigation name Modelo plus ID does not match ModeloDocumentoID, so
        /// EF's naming convention would not find the key on its own.
        /// </summary>
        [ForeignKey(nameof(ModeloDocumentoID))]
        public virtual ModeloDocumento Modelo { get; set; }

        public virtual ICollection<FluxoTrabalhoProcesso> FluxoTrabalhoProcesso { get; set; }

        public virtual ICollection<FluxoTrabalhoUsuario> FluxoTrabalhoUsuario { get; set; }

        #region Formatacao

        [Display(Description = "Visível para")]
        [NotMapped]
        public string VisivelParaNome
        {
            // Casts the stored byte to int for GenericEnum's description lookup on
            // FluxoTrabalhoVisivelPara.
            get { return GenericEnum<FluxoTrabalhoVisivelPara>.GetDescription((int)this.VisivelPara); }
        }

        [Display(Description = "Ativo")]
        [NotMapped]
        public string AtivoNome
        {
            // False reads Não and true reads Sim.
            get { return this.Ativo == false ? "Não" : "Sim"; }
        }

        [NotMapped]
        public string TarefaDescricaoTituloFormatado
        {
            // Uses the stored label unless it is null or empty, otherwise Título; a label made
            // only of spaces is kept as is. The seven properties below follow the same rule, each
            // with its own default text.
            get { return String.IsNullOrEmpty(this.TarefaDescricaoTitulo) == false ? this.TarefaDescricaoTitulo : "Título"; }
        }

        [NotMapped]
        public string TarefaDescricaoAlocadoFormatado
        {
            get { return String.IsNullOrEmpty(this.TarefaDescricaoAlocado) == false ? this.TarefaDescricaoAlocado : "Alocado Para"; }
        }

        [NotMapped]
        public string TarefaDescricaoParticipanteFormatado
        {
            get { return String.IsNullOrEmpty(this.TarefaDescricaoParticipante) == false ? this.TarefaDescricaoParticipante : "Participantes"; }
        }

        [NotMapped]
        public string TarefaDescricaoResponsavelFormatado
        {
            get { return String.IsNullOrEmpty(this.TarefaDescricaoResponsavel) == false ? this.TarefaDescricaoResponsavel : "Responsável"; }
        }

        [NotMapped]
        public string TarefaDescricaoPrioridadeFormatado
        {
            get { return String.IsNullOrEmpty(this.TarefaDescricaoPrioridade) == false ? this.TarefaDescricaoPrioridade : "Prioridade"; }
        }

        [NotMapped]
        public string TarefaDescricaoDataHoraFormatado
        {
            get { return String.IsNullOrEmpty(this.TarefaDescricaoDataHora) == false ? this.TarefaDescricaoDataHora : "Data/Hora Atendimento"; }
        }

        [NotMapped]
        public string TarefaDescricaoConcluidoFormatado
        {
            get { return String.IsNullOrEmpty(this.TarefaDescricaoConcluido) == false ? this.TarefaDescricaoConcluido : "Concluído"; }
        }

        [NotMapped]
        public string TarefaDescricaoSituacaoFormatado
        {
            get { return String.IsNullOrEmpty(this.TarefaDescricaoSituacao) == false ? this.TarefaDescricaoSituacao : "Situação"; }
        }


        [NotMapped]
        public string Periodo
        {
            get
            {

                // With no Conclusao the period is open-ended, e.g. a start date followed by " a
                // Indefinido". Both dates use ToShortDateString, so their format follows the
                // current culture.
                if (this.Conclusao.HasValue == false)
                {
                    return this.Inicio.ToShortDateString() + " a Indefinido";
                }

                return this.Inicio.ToShortDateString() + " a " + this.Conclusao.Value.ToShortDateString();
            }
        }

        #endregion Formatacao





    }
}
