/*
 * Maps a Fiscal.RegraTributacao row and its five child collections: formula links, NCM codes, NBS
 * codes, items and establishments. Each child is a separate table that points back by
 * RegraTributacaoID. The rule stores a regime, an operation type and a status, plus optional
 * operation, group, country, UF and municipality keys. IValidatableObject adds a check on
 * OperacaoID to the attribute rules, and NotMapped members carry names, GUIDs and formatted
 * timestamps that are not stored.
 */
using Enumerador;
using Enumerador.Fiscal;
using Enumerador.Seguranca;
using Models.dbo;
using Models.Movimentacao;
using Models.Sped;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    [Table("Fiscal.RegraTributacao")]
    public class RegraTributacao : IValidatableObject
    {
        /// <summary>
        /// All five collections start empty, so children can be added to an unsaved rule.
        /// </summary>
        public RegraTributacao()
        {
            RegraTributacaoFormulaTributo = new HashSet<RegraTributacaoFormulaTributo>();
            RegraTributacaoNCM = new HashSet<RegraTributacaoNCM>();
            RegraTributacaoNBS = new HashSet<RegraTributacaoNBS>();
            RegraTributacaoItem = new HashSet<RegraTributacaoItem>();
            RegraTributacaoEstabelecimento = new HashSet<RegraTributacaoEstabelecimento>();
        }

        [Key]        
        public int ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        [Required, Display(Description = "Nome"), StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public String Nome { get; set; }

        [Required, SkipTracking(AuditoriaCampoTipo.Enumerador, typeof(Regime)), Display(Description = "Regime")]
        public byte Regime { get; set; }

        [SkipTracking(false)]
        public int? GrupoTributacaoID { get; set; }

        [NotMapped, Display(Description = "Grupo de Tributação")]
        public string GrupoTributacaoNome { get; set; }

        /// <summary>
        /// Nullable here, though Validate treats 0 as missing. OperacaoNome and OperacaoGUID are
        /// its NotMapped companions.
        /// </summary>
        [SkipTracking(false)]
        public int? OperacaoID { get; set; }

        [NotMapped, Display(Description = "Operação")]
        public string OperacaoNome { get; set; }

        /// <summary>
        /// Uses the same OperacaoTipo enum as Operacao.Tipo.
        /// </summary>
        [Required, SkipTracking(AuditoriaCampoTipo.Enumerador, typeof(OperacaoTipo)), Display(Description = "Tipo")]
        public byte Tipo { get; set; }

        /// <summary>
        /// PaisID, UFID and MunicipioID are all nullable, so any of them can be left empty.
        /// </summary>
        public int? PaisID { get; set; }

        [SkipTracking(false)]
        public byte? UFID { get; set; }

        [SkipTracking(false)]
        public int? MunicipioID { get; set; }

        [SkipTracking(false)]
        public byte Status { get; set; }

        public virtual Models.dbo.Empresa Empresa { get; set; }

        public virtual Operacao Operacao { get; set; }

        public virtual GrupoTributacao GrupoTributacao { get; set; }

        public virtual ICollection<RegraTributacaoFormulaTributo> RegraTributacaoFormulaTributo { get; set; }

        public virtual ICollection<RegraTributacaoNCM> RegraTributacaoNCM { get; set; }

        public virtual ICollection<RegraTributacaoNBS> RegraTributacaoNBS { get; set; }

        public virtual ICollection<RegraTributacaoItem> RegraTributacaoItem { get; set; }

        public virtual ICollection<RegraTributacaoEstabelecimento> RegraTributacaoEstabelecimento { get; set; }

        /// <summary>
        /// Recomputed from Regime through GenericEnum&lt;Regime&gt; on each read.
        /// </summary>
        [NotMapped]
        public string RegimeNome => GenericEnum<Regime>.GetDescription(Regime);

        /// <summary>
        /// Validator calls this through IValidatableObject. Only 0 fails. A null OperacaoID
        /// compares unequal to 0 under lifted int? comparison, so it produces no result; 5 passes,
        /// and 0 yields one ValidationResult.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (OperacaoID == 0)
                yield return new ValidationResult("Campo Operação obrigatório");
        }

        [NotMapped]
        public string InclusaoFormatado
        {
            get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }

            // Reads the text as pt-BR, day first, whatever the current culture. Text it cannot
            // parse throws FormatException.
            set { Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); }

            set { Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        [NotMapped]
        public string OperacaoGUID { get; set; }

        [NotMapped]
        public string GrupoTributacaoGUID { get; set; }
    }
}
