/*
 * Entity Framework mapping of a tax formula row in Fiscal.FormulaTributo. For one tributo and one
 * tax situation it stores rates, base reductions, ST settings and calculation types, and it owns a
 * set of FormulaTributoCFOP links. Most byte fields hold enum values. SkipTracking tells the
 * change-tracking code each field's kind (decimal, boolean or enum type), and the NotMapped name
 * properties turn values into descriptions through GenericEnum. Validate demands exactly one
 * Principal CFOP link, but only when the unstored TipoTributo is 1, so callers must set that first
 * or the check does nothing.
 */
using Enumerador;
using Enumerador.Fiscal;
using Enumerador.Seguranca;
using Models.Sped;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Models.Fiscal
{
    /// <summary>
    /// Summary description for FormulaTributo
    /// </summary>
    [Table("Fiscal.FormulaTributo")]
    public class FormulaTributo : IValidatableObject
    {
        /// <summary>
        /// Starting with an empty HashSet lets Validate and CFOPs enumerate the links on a freshly
        /// built instance without a null check.
        /// </summary>
        public FormulaTributo()
        {
            this.FormulaTributoCFOP = new HashSet<FormulaTributoCFOP>();
        }

        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        [Required()]
        [Display(Description = "Nome")]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        public int EmpresaID { get; set; }

        [SkipTracking(false)]
        public long EstabelecimentoID { get; set; }

        [Required()]
        [SkipTracking(false)]
        public int TributoID { get; set; }

        [NotMapped()]
        [Display(Description = "Tributo")]
        public string TributoNome { get; set; }


        [Display(Description = "Regime")]
        [SkipTracking(AuditoriaCampoTipo.EnumTabelaReferenciada, typeof(Regime))]
        public byte? Regime { get; set; }

        [Display(Description = "Origem")]
        [SkipTracking(AuditoriaCampoTipo.EnumTabelaReferenciada, typeof(Origem))]
        public byte? Origem { get; set; }

        [Display(Description = "Modalidade")]
        [SkipTracking(AuditoriaCampoTipo.EnumTabelaReferenciada, typeof(Modalidade))]
        public byte Modalidade { get; set; }

        [Required()]
        [SkipTracking(false)]
        public int SituacaoTributariaID { get; set; }

        [NotMapped()]
        [Display(Description = "CST/CSOSN")]
        public string SituacaoTributariaNome { get; set; }

        [Display(Description = "Alíquota")]
        [SkipTracking(AuditoriaCampoTipo.Decimal)]
        public decimal Aliquota { get; set; }

        [Display(Description = "Redução Base")]
        [SkipTracking(AuditoriaCampoTipo.Decimal)]
        public decimal ReducaoBase { get; set; }

        [Display(Description = "ST Modalidade")]
        [SkipTracking(AuditoriaCampoTipo.EnumTabelaReferenciada, typeof(Modalidade))]
        public byte STModalidade { get; set; }

        [Display(Description = "Somar IPI na base")]
        [SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool STSomarIPIBase { get; set; }

        [Display(Description = "ST MVA")]
        [SkipTracking(AuditoriaCampoTipo.Decimal)]
        public decimal STMVA { get; set; }

        [Display(Description = "ST Redução Base")]
        [SkipTracking(AuditoriaCampoTipo.Decimal)]
        public decimal STReducaoBase { get; set; }

        [Display(Description = "ST Alíquota")]
        [SkipTracking(AuditoriaCampoTipo.Decimal)]
        public decimal STAliquota { get; set; }

        [Display(Description = "Tipo cálculo")]
        [SkipTracking(AuditoriaCampoTipo.EnumTabelaReferenciada, typeof(TipoCalculo))]
        public byte Tipo { get; set; }

        [Display(Description = "Tipo cálculo ST")]
        [SkipTracking(AuditoriaCampoTipo.EnumTabelaReferenciada, typeof(TipoCalculo))]
        public byte STTipo { get; set; }

        [SkipTracking(false)]
        public byte Status { get; set; }

        [Display(Description = "Motivo desoneração")]
        [SkipTracking(AuditoriaCampoTipo.EnumTabelaReferenciada, typeof(MotivoDesoneracao))]
        public byte? MotivoDesoneracaoICMS { get; set; }

        [Display(Description = "Exluir ICMS da BC do PIS/COFINS")]
        [SkipTracking(AuditoriaCampoTipo.Booleano)]
        public bool? ExcluirICMSPisCofins { get; set; }

        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Models.dbo.Estabelecimento Estabelecimento { get; set; }
        public virtual Tributo Tributo { get; set; }
        public virtual SituacaoTributaria SituacaoTributaria { get; set; }
        public virtual ICollection<FormulaTributoCFOP> FormulaTributoCFOP { get; set; }
        

        /// <summary>
        /// Regime is nullable and is passed with a second, fallback argument, while ModalidadeNome
        /// passes the non-nullable Modalidade alone.
        /// </summary>
        [NotMapped()]
        public string RegimeNome { get { return GenericEnum<Regime>.GetDescription(Regime, ""); } }

        [NotMapped()]
        public string ModalidadeNome { get { return GenericEnum<Modalidade>.GetDescription(Modalidade); } }

        /// <summary>
        /// TipoTributo is not mapped, so it is 0 on every entity read from the database until code
        /// sets it, which leaves Validate silent.
        /// </summary>
        [NotMapped()]
        public byte TipoTributo { get; set; }

        /// <summary>
        /// Validate runs through the IValidatableObject hook of data-annotation validation. It
        /// yields at most one message: one for a missing principal link, or one for several.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Any other TipoTributo, including the default 0, yields no results at all.
            if (this.TipoTributo == 1)
            {
                // A null result means no link has Principal set.
                FormulaTributoCFOP cfop = this.FormulaTributoCFOP.Where(x => x.Principal).FirstOrDefault();
                if (cfop == null)
                {
                    yield return new ValidationResult("Tem que ter um Principal nos CFOP's");
                }
                // This guard keeps the two messages exclusive; with no principal link the sum
                // below would be 0 anyway.
                if (cfop != null)
                {
                    // Convert.ToInt16 maps each flag to 1 or 0, so the sum counts principal links.
                    // For example, flags true, false, true sum to 2 and yield the second message,
                    // while true, false sum to 1 and pass.
                    if (this.FormulaTributoCFOP.Sum(x => Convert.ToInt16(x.Principal)) > 1)
                    {
                        yield return new ValidationResult("Existe mais de um Principal nos CFOP's");
                    }
                }
            }
        }

        #region Campos Fora do Padrão do Database

        #region Data
        [NotMapped]
        public string InclusaoFormatado
        {
            // This uses the same day-first round trip as the other fiscal models. The getter drops
            // milliseconds, and the setter parses pt-BR text whatever the current culture.
            get { return this.Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { this.Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            get { return this.Edicao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { this.Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }
        #endregion

        /// <summary>
        /// These strings are not mapped and are not converted to EstabelecimentoID or TributoID
        /// anywhere in this class.
        /// </summary>
        [NotMapped]
        public string EstabelecimentoGUID { get; set; }
        [NotMapped]
        public string TributoGUID { get; set; }

        [NotMapped()]
        [Display(Description = "CFOP(s)")]
        public string CFOPs
        {
            get
            {
                // A new instance shows "0 Registro(s)" because the constructor creates an empty
                // set; three links show "3 Registro(s)".
                return this.FormulaTributoCFOP.Count().ToString() + " Registro(s)";
            }
        }
        #endregion
    }
}
