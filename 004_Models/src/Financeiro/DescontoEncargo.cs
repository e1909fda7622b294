/*
 * Stores a named period of penalty and discount settings for a company, and optionally for an
 * establishment, with TrackChanges auditing the record. Each setting pairs a byte type with a
 * decimal reference value, and the matching TipoNome property describes the type through
 * GenericEnum<TipoValor>. Validate, from IValidatableObject, checks the date order and that at
 * least one reference is positive. The NotMapped string properties turn the dates to and from text
 * for display and form binding, writing back into the mapped DateTime fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador;
using Enumerador.Seguranca;
using Models.dbo;

namespace Models.Financeiro
{
    [TrackChanges("Descontos e Encargos", "Financeiro/DescontoEncargo")]
    [Table("Financeiro.DescontoEncargo")]
    public class DescontoEncargo : IValidatableObject
    {
        [Key]
        public int ID { get; set; }

        public System.Guid GUID { get; set; }

        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }
        
        [SkipTracking(false)]
        [Display(Name = "Estabelecimento")]
        public long? EstabelecimentoID { get; set; }

        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        [Required]
        [Display(Description = "Início")]
        [Column(TypeName = "date")]
        [DataType(DataType.Date, ErrorMessage = "Data Início Inválida")]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        [SkipTracking(AuditoriaCampoTipo.Igualitario)]
        public System.DateTime Inicio { get; set; }

        [Display(Description = "Fim")]
        [DataType(DataType.Date, ErrorMessage = "Data Fim Inválida")]
        [DisplayFormat(DataFormatString = "{0:dd/MM/yyyy}", ApplyFormatInEditMode = true)]
        [SkipTracking(AuditoriaCampoTipo.Igualitario)]
        public System.DateTime? Fim { get; set; }

        //MULTA
        [SkipTracking(AuditoriaCampoTipo.Enumerador, typeof(Enumerador.Financeiro.TipoValor))]
        [Display(Description = "Tipo - Multa ")]
        public byte MultaTipo { get; set; }

        [SkipTracking(AuditoriaCampoTipo.Realtorio)]
        [Display(Description = "Juros Composto ?")]
        public bool JurosComposto { get; set; }

        [DisplayFormat(DataFormatString = "{0:N}",ApplyFormatInEditMode = false)]
        [Display(Description = "Multa Referência")]
        [SkipTracking(AuditoriaCampoTipo.Decimal)]
        public decimal MultaReferencia { get; set; }

        /// <summary>
        /// A byte, so the grace period runs from 0 to 255 days; the same range holds for
        /// DescontoAntecipacaoDias.
        /// </summary>
        [Display(Description = "Multa - dias carência")]
        public byte MultaDiasCarencia { get; set; }

        [SkipTracking(AuditoriaCampoTipo.Enumerador, typeof(Enumerador.Financeiro.TipoValor))]
        [Display(Description = "Multa - valor mora - tipo")]
        public byte MultaValorMoraTipo { get; set; }

        [Display(Description = "Multa - valor mora - referência")]
        [SkipTracking(AuditoriaCampoTipo.Decimal)]
        public decimal MultaValorMoraReferencia { get; set; }

        //DESCONTO         
        [Display(Description = "Desconto até vencimento - Tipo")]

        public byte DescontoAteVencimentoTipo { get; set; }

        [Display(Description = "Desconto até vencimento - Referência")]
        [SkipTracking(AuditoriaCampoTipo.Decimal)]
        public decimal DescontoAteVencimentoReferencia { get; set; }

        [Display(Description = "Desconto antecipado - Tipo")]
        public byte DescontoAntecipacaoTipo { get; set; }

        [Display(Description = "Desconto antecipado - Referência")]
        [SkipTracking(AuditoriaCampoTipo.Decimal)]
        public decimal DescontoAntecipacaoReferencia { get; set; }

        [Display(Description = "Desconto antecipado - dias")]
        public byte DescontoAntecipacaoDias { get; set; }

        public virtual Empresa Empresa { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }

        [Display(Description = "Tipo - Multa ")]
        [NotMapped]
        public string MultaTipoNome
        {
            get { return GenericEnum<global::Enumerador.Financeiro.TipoValor>.GetDescription(MultaTipo); }
        }

        [Display(Description = "Tipo - Multa Valor Mora ao Dia")]
        [NotMapped]
        public string MultaValorMoraTipoNome
        {
            get { return GenericEnum<global::Enumerador.Financeiro.TipoValor>.GetDescription(MultaValorMoraTipo); }
        }

        [Display(Description = "Tipo - Desconto até Vencimento")]
        [NotMapped]
        public string DescontoAteVencimentoTipoNome
        {
            get { return GenericEnum<global::Enumerador.Financeiro.TipoValor>.GetDescription(DescontoAteVencimentoTipo); }
        }

        [Display(Description = "Tipo - Desconto por Antecipação")]
        [NotMapped]
        public string DescontoAntecipacaoTipoNome
        {
            get { return GenericEnum<global::Enumerador.Financeiro.TipoValor>.GetDescription(DescontoAntecipacaoTipo); }
        }

        /// <summary>
        /// Runs as an iterator, so both checks are evaluated and a record failing both yields two
        /// messages. Neither message names a member, so both attach to the object as a whole.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Fim is nullable, so the lifted comparison is false when Fim is empty and an
            // open-ended record passes this check.
            if (Fim < Inicio)
            {
                yield return new ValidationResult("Campo Fim não pode ser menor que campo Inicio");
            }

            // Example: MultaReferencia 0, MultaValorMoraReferencia 0,
            // DescontoAntecipacaoReferencia 0 and DescontoAteVencimentoReferencia 2.5 make the
            // last test false, so no error is raised. Only when all four are 0 or below is the
            // message yielded.
            if (MultaReferencia <= 0 && MultaValorMoraReferencia <= 0 && DescontoAntecipacaoReferencia <= 0 &&
                DescontoAteVencimentoReferencia <= 0)
            {
                yield return new ValidationResult(
                    "Pelo menos um dos campos de Juros e Multa ou Descontos deve ser preenchido");
            }
           
        }

        [NotMapped]
        public string Periodo
        {
            get
            {
                // Uses the current culture's short date format for both dates. When Fim is empty
                // it appends the literal suffix " a  (sem fim)" instead of an end date.
                if (!Fim.HasValue)
                {
                    return Inicio.ToShortDateString() + " a  (sem fim)";
                }
                return Inicio.ToShortDateString() + " a " + Fim.Value.ToShortDateString();
            }
        }

        [NotMapped]
        public string InicioFormatado { get { return Inicio.ToShortDateString(); } set { Inicio = (Convert.ToDateTime(value));} }

        [NotMapped]
        public string FimFormatado
        {
            get
            {
                if (!Fim.HasValue)
                {
                    return "";
                }
                return Fim.Value.ToShortDateString();
            }
            set
            {
               // Null or empty text leaves Fim unchanged, so this setter can set Fim but never
               // clear it. The getter's empty string for a missing Fim therefore round-trips
               // without effect.
               if(!string.IsNullOrEmpty(value))
                   Fim = Convert.ToDateTime(value);
            }
        }

        /// <summary>
        /// Writes a fixed day-first pattern and parses with pt-BR, which reads the day before the
        /// month, whatever the thread culture is. EdicaoFormatado below works the same way.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado { get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); } set { Inclusao = (Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")));} }

        [NotMapped]
        public string EdicaoFormatado { get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); } set { Edicao = (Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")));} }
    }
}
