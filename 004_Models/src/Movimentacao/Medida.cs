/*
 * Stores a company's unit of measure with its code, name and abbreviation, plus text accessors for
 * its two timestamps.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    /// <summary>
    /// A unit of measure (Sigla such as UN, KG).
    /// </summary>
    [Table("Movimentacao.Medida")]
    public class Medida
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public string Codigo { get; set; }
        public int EmpresaID { get; set; }
        public string Nome { get; set; }
        public string Sigla { get; set; }

        /// <summary>
        /// Reading gives dd/MM/yyyy HH:mm:ss with current-culture separators. Writing parses the
        /// text day-first as pt-BR, turns null into DateTime.MinValue and throws FormatException on
        /// text it cannot read.
        /// </summary>
        [NotMapped]
        public string EdicaoFormatado { get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); } set { Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }
        [NotMapped]
        public string InclusaoFormatado { get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); } set { Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }
    }
}
