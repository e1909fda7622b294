/*
 * Entity Framework mapping of an additional-information text in Fiscal.InformacaoAdicional, stored
 * per company with a name, a description with no length limit in the model, and a type byte. The
 * type holds an InformacaoAdicionalTipo value. SkipTracking names that enum for the
 * change-tracking code, and TipoNome turns the value into its description through GenericEnum. As
 * in the other fiscal models, the Formatado properties show and parse Inclusao and Edicao as
 * day-first pt-BR text.
 */
using Enumerador;
using Enumerador.Fiscal;
using Enumerador.Seguranca;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Fiscal
{
    /// <summary>
    /// Summary description for InformacaoAdicional
    /// </summary>
    [TrackChanges("Informação Adicional", "Fiscal/InformacaoAdicional")]
    [Table("Fiscal.InformacaoAdicional")]
    public class InformacaoAdicional
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        [Required()]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        [Required()]
        [Display(Name = "Descrição", Description = "Descrição")]
        public string Descricao { get; set; }

        /// <summary>
        /// A byte can never be null, so [Required] never fails here; an unset Tipo is simply 0.
        /// </summary>
        [Required()]
        [SkipTracking(AuditoriaCampoTipo.EnumTabelaReferenciada, typeof(InformacaoAdicionalTipo))]
        public byte Tipo { get; set; }

        public virtual Models.dbo.Empresa Empresa { get; set; }

        /// <summary>
        /// TipoNome is computed from Tipo on each read and is never stored.
        /// </summary>
        [NotMapped()]
        public string TipoNome { get { return GenericEnum<InformacaoAdicionalTipo>.GetDescription(Tipo); } }

        #region Campos Fora do Padrão do Database

        #region Data
        [NotMapped]
        public string InclusaoFormatado
        {
            // The getter drops milliseconds, and the setter always reads day-first pt-BR text,
            // whatever the server culture.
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

        #endregion
    }
}
