/*
 * Maps a Financeiro.ComissaoTabela row of a Comissao: a decimal range from De to Ate for a
 * MovimentoTipo modality, with a Tipo and Valor pair and an optional ProcessoID. Each edited field
 * carries a Display description and a SkipTracking kind, and ComissaoGuid carries the parent's
 * GUID as an unmapped string.
 */
using Enumerador;
using Enumerador.Seguranca;
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Financeiro
{
    [Table("Financeiro.ComissaoTabela")]
    public class ComissaoTabela
    {

        [Key]
        public int ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }

        public int ComissaoID { get; set; }

        [Display(Description = "Movimento - Modalidade")]
        [SkipTracking(AuditoriaCampoTipo.SelectListItemEnum, typeof(Enumerador.Movimentacao.ComissaoMovimentoModalidade))]
        public byte MovimentoTipo { get; set; }

        /// <summary>
        /// De and Ate are plain decimals. The class does not check that De is at most Ate, and does
        /// not say whether the ends are inclusive.
        /// </summary>
        [Display(Description = "Contas/Movimento - De")]
        [SkipTracking(AuditoriaCampoTipo.Decimal2Casas)]
        public decimal De { get; set; }

        [Display(Description = "Contas/Movimento - Até")]
        [SkipTracking(AuditoriaCampoTipo.Decimal2Casas)]
        public decimal Ate { get; set; }

        [Display(Description = "Contas/Movimento - Tipo")]
        [SkipTracking(AuditoriaCampoTipo.SelectListItemEnum, typeof(Enumerador.Financeiro.TipoValor))]
        public byte Tipo { get; set; }

        [Display(Description = "Contas/Movimento - Valor")]
        [SkipTracking(AuditoriaCampoTipo.Decimal2Casas)]
        public decimal Valor { get; set; }
        /// <summary>
        /// System.Nullable&lt;long&gt; is the same type as long?. A null value means no Processo is
        /// set, and no navigation property is declared for it here.
        /// </summary>
        public System.Nullable<long> ProcessoID { get; set; }

        public virtual Comissao Comissao { get; set; }

        [NotMapped]
        public string ComissaoGuid { get; set; }
    }
}
