/*
 * Maps a row of Configuracao.IntegracaoPOS for a POS terminal of an establishment. It adds text
 * forms of the two timestamps that read and write them as pt-BR strings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Configuracao
{
    /// <summary>
    /// A POS terminal of an establishment, known by its serial number.
    /// </summary>
    [Table("Configuracao.IntegracaoPOS")]
    public class IntegracaoPOS
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public bool Ativo { get; set; }
        public string Codigo { get; set; }
        public int EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public string Nome { get; set; }
        public string NumeroReferenciaPOS { get; set; }
        public string NumeroSerialPOS { get; set; }
        public byte Tipo { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }

        /// <summary>
        /// Reading gives the value day first, as dd/MM/yyyy HH:mm:ss; writing parses with pt-BR
        /// rules, so a day/month string round-trips without day and month swapping. A string that
        /// doesn't parse throws FormatException, and null sets Edicao to DateTime.MinValue.
        /// </summary>
        [NotMapped]
        public string EdicaoFormatado { get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); } set { Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }
        /// <summary>
        /// Not stored: the establishment's code and GUID travel with the object in memory only.
        /// </summary>
        [NotMapped]
        public string EstabelecimentoCodigo { get; set; }
        [NotMapped]
        public string EstabelecimentoGUID { get; set; }
        /// <summary>
        /// Same round trip as EdicaoFormatado, applied to Inclusao; neither text form is stored,
        /// only the DateTime columns are.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado { get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); } set { Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }
    }
}
