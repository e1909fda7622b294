/*
 * Entity Framework model of one service-invoice numbering row under an establishment, holding
 * environment, batch, model, RPS number and series, plus day-first text views of its timestamps.
 */
namespace Models.dbo
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Service-invoice RPS numbering and batch per environment.
    /// </summary>
    public class EstabelecimentoConfiguracaoNFSeNotas
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long EstabelecimentoID { get; set; }
        public byte Ambiente { get; set; }
        /// <summary>
        /// Batch and RPS number are text, so callers parse them to advance the count, and they
        /// compare as text ("9" after "10").
        /// </summary>
        public string Lote { get; set; }
        public string Modelo { get; set; }
        public string RPSNumero { get; set; }
        public string RPSSerie { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }

        [NotMapped]
        public string InclusaoFormatado
        {
            get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
            // Parses day first as pt-BR; empty text throws.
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
