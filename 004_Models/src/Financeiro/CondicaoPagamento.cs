/*
 * Holds a company's payment condition: its name, installment type and count, monthly cost
 * percentage and an optional discount or charge, with its installment rows in
 * CondicaoPagamentoParcela. Inclusao and Edicao are stored as DateTime and also exposed as
 * day-first text through unmapped properties whose setters write back into the stored fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador;
using Enumerador.Seguranca;
using dbo = Models.dbo;


namespace Models.Financeiro
{
    [Table("Financeiro.CondicaoPagamento")]
    public class CondicaoPagamento
    {
        /// <summary>
        /// The installment set starts empty, so rows can be added to a new condition directly.
        /// </summary>
        public CondicaoPagamento()
        {
            this.CondicaoPagamentoParcela = new HashSet<CondicaoPagamentoParcela>();
        }

        [Key]
        public Int32 ID { get; set; }

        public Guid GUID { get; set; }

        /// <summary>
        /// Round-trips Inclusao as text; the setter reads it as pt-BR (day first) whatever the
        /// current culture.
        /// </summary>
        [NotMapped]
        public String InclusaoFormatado
        {
            // In a custom format string, '/' and ':' are replaced by the current culture's date
            // and time separators.
            get { return this.Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
            // A null value gives DateTime.MinValue; text that is not a valid pt-BR date throws
            // FormatException.
            set { this.Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        public DateTime Inclusao { get; set; }

        [NotMapped]
        public String EdicaoFormatado
        {
            get { return this.Edicao.ToString("dd/MM/yyyy HH:mm:ss"); }
            // Same conversion as InclusaoFormatado, applied to Edicao.
            set { this.Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        public DateTime Edicao { get; set; }

        [Required]
        public Int32 EmpresaID { get; set; }

        [Required]
        [Display(Description = "Valor das parcelas de acordo com sua quantidade")]
        public Byte Tipo { get; set; }

        [SkipTracking("Tipo=1;")]
        [Display(Description = "Qtde Parcelas")]
        public Byte ParcelasQtde { get; set; }

        [Required]
        [Display(Description = "Custo % ao mês")]
        [SkipTracking(AuditoriaCampoTipo.Monetario)]
        public Decimal CustoAoMes { get; set; }

        [Required]
        [Display(Description = "Nome")]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public String Nome { get; set; }

        [SkipTracking(AuditoriaCampoTipo.Booleano)]
        [Display(Description = "Gerar custo como pago nas despesas")]
        public Boolean GerarCustoComoPagoDespesa { get; set; }

        [SkipTracking(false)]
        public Int32? DescontoEncargoID { get; set; }

        /// <summary>
        /// Unlike DescontoEncargoGUID below, this name is a mapped column, stored alongside
        /// DescontoEncargoID.
        /// </summary>
        [Display(Description = "Descontos e Encargos")]
        public String DescontoEncargoNome { get; set; }
        public Byte Status { get; set; }

        public virtual dbo.Empresa Empresa { get; set; }
        public virtual DescontoEncargo DescontoEncargo { get; set; }
        public virtual ICollection<CondicaoPagamentoParcela> CondicaoPagamentoParcela { get; set; }

        #region NotMapped

        [NotMapped]
        public String DescontoEncargoGUID { get; set; }

        #endregion
    }
}
