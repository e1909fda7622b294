/*
 * Maps a production order: its establishment, dates, type and situation bytes, responsible ids,
 * free text and stored cost totals. It owns four child sets for produced items, resources, raw
 * materials and history entries. The constructor fills all four sets so children can be attached
 * to a new order before it is saved. Several string-only properties carry split date and hour
 * values and are never stored.
 */
using Enumerador;
using Enumerador.Manufatura;
using Enumerador.Seguranca;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Manufatura
{
    [Table("Manufatura.OrdemProducao")]
    public class OrdemProducao
    {
        public OrdemProducao()
        {
            this.OrdemProducaoItem = new HashSet<OrdemProducaoItem>();
            this.OrdemProducaoRecurso = new HashSet<OrdemProducaoRecurso>();
            this.OrdemProducaoHistorico = new HashSet<OrdemProducaoHistorico>();
            this.OrdemProducaoMateriaPrima = new HashSet<OrdemProducaoMateriaPrima>();
        }

        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        [SkipTracking(false)]
        public long EstabelecimentoID { get; set; }

        /// <summary>
        /// Validation caps the order number at 30 characters, while Numero below has no length
        /// limit in this class.
        /// </summary>
        [StringLength(30, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string NumeroPedido { get; set; }

        [SkipTracking(AuditoriaCampoTipo.DateTime)]
        public DateTime Emissao { get; set; }

        [SkipTracking(AuditoriaCampoTipo.DateTime)]
        public DateTime Inicio { get; set; }

        [SkipTracking(AuditoriaCampoTipo.DateTime)]
        public DateTime PrevisaoConclusao { get; set; }

        /// <summary>
        /// Nullable, unlike Emissao, Inicio and PrevisaoConclusao, so an order can be saved with no
        /// conclusion date.
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.DateTime)]
        public DateTime? Conclusao { get; set; }

        public string Numero { get; set; }

        [SkipTracking(AuditoriaCampoTipo.Enum, typeof(ProducaoTipo))]
        public byte Tipo { get; set; }

        /// <summary>
        /// SituacaoNome reads this byte through OrdemProducaoSituacao, the same enum the attribute
        /// names.
        /// </summary>
        [SkipTracking(AuditoriaCampoTipo.Enum, typeof(OrdemProducaoSituacao))]
        public byte Situacao { get; set; }

        [SkipTracking(false)]
        public long? PessoaID { get; set; }

        /// <summary>
        /// PessoaID above may be null and has a Pessoa navigation, while ColaboradorID always holds
        /// a value and has no navigation in this class.
        /// </summary>
        [SkipTracking(false)]
        public long ColaboradorID { get; set; }
        [SkipTracking(false)]
        public int ManufaturaAreaID { get; set; }

        [SkipTracking(false)]
        public int ManufaturaPrioridadeID { get; set; }

        /// <summary>
        /// The only nullable one of the three Manufatura lookup ids, so an order can be saved
        /// without a cancellation reason.
        /// </summary>
        [SkipTracking(false)]
        public int? ManufaturaMotivoCancelamentoID { get; set; }

        public string Observacao { get; set; }

        /// <summary>
        /// The three totals are stored as given; nothing in this class derives CustoTotal from
        /// CustoTotalRecurso and CustoTotalProduto, so they agree only if the code writing them
        /// makes them agree.
        /// </summary>
        public decimal CustoTotalRecurso { get; set; }

        public decimal CustoTotalProduto { get; set; }

        public decimal CustoTotal { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }

        public virtual Pessoa Pessoa { get; set; }

        public virtual ICollection<OrdemProducaoItem> OrdemProducaoItem { get; set; }

        public virtual ICollection<OrdemProducaoRecurso> OrdemProducaoRecurso { get; set; }

        public virtual ICollection<OrdemProducaoMateriaPrima> OrdemProducaoMateriaPrima { get; set; }

        public virtual ICollection<OrdemProducaoHistorico> OrdemProducaoHistorico { get; set; }

        [NotMapped]
        public string InclusaoFormatado
        {
            get { return Inclusao.ToShortDateString(); }
            set { Inclusao = Convert.ToDateTime(value); }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            get { return Edicao.ToShortDateString(); }
            set { Edicao = Convert.ToDateTime(value); }
        }

        [NotMapped]
        public string TipoNome
        {
            get
            {
                return GenericEnum<ProducaoTipo>.GetDescription(Tipo);
            }
        }

        [NotMapped]
        public string SituacaoNome
        {
            get
            {
                return GenericEnum<OrdemProducaoSituacao>.GetDescription(Situacao);
            }
        }

        /// <summary>
        /// These eight strings are not mapped, and nothing here copies them to or from Emissao,
        /// Inicio, PrevisaoConclusao and Conclusao, so any conversion between each pair and its
        /// DateTime happens outside this class.
        /// </summary>
        [NotMapped]
        public string EmissaoData { get; set; }

        [NotMapped]
        public string EmissaoHora { get; set; }

        [NotMapped]
        public string InicioData { get; set; }

        [NotMapped]
        public string InicioHora { get; set; }

        [NotMapped]
        public string PrevisaoConclusaoData { get; set; }

        [NotMapped]
        public string PrevisaoConclusaoHora { get; set; }

        [NotMapped]
        public string ConclusaoData { get; set; }
        [NotMapped]
        public string ConclusaoHora { get; set; }
    }
}
