/*
 * Entity Framework model of one numbering row under an establishment. It holds environment, model,
 * series, last number and version, with day-first text views of its timestamps.
 */
namespace Models.dbo
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Numbering of one fiscal document model ("55", "65"…) and series per environment; Numero is the last number used, kept as text.
    /// </summary>
    public class EstabelecimentoConfiguracao
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long EstabelecimentoID { get; set; }
        public byte Ambiente { get; set; }
        public string Modelo { get; set; }
        public string Serie { get; set; }
        /// <summary>
        /// Text, so it compares as text ("9" sorts after "10"), and a caller must parse it to take
        /// the next number.
        /// </summary>
        public string Numero { get; set; }
        /// <summary>
        /// Decimal, so a version such as 4.00 is kept exactly, with no binary rounding.
        /// </summary>
        public decimal Versao { get; set; }
        public bool Sincronizar { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }

        [NotMapped]
        public string InclusaoFormatado
        {
            // Writes with the current culture's separators, while the setter parses day first as
            // pt-BR.
            get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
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
