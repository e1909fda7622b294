/*
 * Maps a company's control panel in Configuracao.PainelControle and ties it to eight section
 * entities. Each section is linked through this row's own ID rather than a separate key column, so
 * a panel has at most one of each. The formatted date properties convert Inclusao and Edicao to
 * and from day-first pt-BR strings.
 */
using Infra;
using Models.dbo;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Configuracao
{
    [Table("Configuracao.PainelControle")]
    public class PainelControle
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        public virtual Empresa Empresa { get; set; }

        /// <summary>
        /// ForeignKey("ID") makes this entity's own ID the key that matches the related section.
        /// PainelControleFiscal uses the same attribute on its navigation back to this class.
        /// </summary>
        [ForeignKey("ID")]
        public virtual PainelControleGeral PainelControleGeral { get; set; }

        [ForeignKey("ID")]
        public virtual PainelControleFinanceiro PainelControleFinanceiro { get; set; }

        [ForeignKey("ID")]
        public virtual PainelControleFiscal PainelControleFiscal { get; set; }

        [ForeignKey("ID")]
        public virtual PainelControleContrato PainelControleContrato { get; set; }
        [ForeignKey("ID")]
        public virtual PainelControleManufatura PainelControleManufatura { get; set; }

        [ForeignKey("ID")]
        public virtual PainelControleMovimentacao PainelControleMovimentacao { get; set; }

        [ForeignKey("ID")]
        public virtual PainelControleGerencia PainelControleGerencia { get; set; }

        [ForeignKey("ID")]
        public virtual PainelControlePonto PainelControlePonto { get; set; }
        [NotMapped]
        public string InclusaoFormatado
        {
            get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
            // The setter parses day first under pt-BR whatever the current culture, so text made
            // by the getter reads back to the same moment.
            set { Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }
    }
}
