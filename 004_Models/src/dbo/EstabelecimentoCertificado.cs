/*
 * Entity Framework model of a certificate record under an establishment. It holds the number,
 * issue and expiry dates, kind, password and file name, with day-first text views of all four
 * dates.
 */
namespace Models.dbo
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Digital certificate file of the establishment, with its password and validity.
    /// </summary>
    public class EstabelecimentoCertificado
    {
        /// <summary>Whose certificate it is (Tipo): the company's e-CNPJ or a person's e-CPF.</summary>
        public enum TipoEnum
        {
            /// <summary>
            /// e_cnpj is 0, which is also a byte's default, so a Tipo that was never set reads as a
            /// company certificate.
            /// </summary>
            e_cnpj = 0,
            e_cpf = 1
        }

        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long EstabelecimentoID { get; set; }
        public string Numero { get; set; }
        /// <summary>
        /// Both dates are non-null, so a new object starts with DateTime.MinValue in each until it
        /// is set.
        /// </summary>
        public DateTime Emissao { get; set; }
        public DateTime Vencimento { get; set; }
        public byte Tipo { get; set; }
        public string Senha { get; set; }
        public string NomeArquivo { get; set; }

        /// <summary>
        /// Includes the time, so a date set from date-only text reads back ending in "00:00:00".
        /// </summary>
        [NotMapped]
        public string EmissaoFormatado
        {
            get { return Emissao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { Emissao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        [NotMapped]
        public string VencimentoFormatado
        {
            get { return Vencimento.ToString("dd/MM/yyyy HH:mm:ss"); }
            // Reads day before month; null gives DateTime.MinValue, and empty text throws
            // FormatException.
            set { Vencimento = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        public virtual Estabelecimento Estabelecimento { get; set; }

        [NotMapped]
        public string InclusaoFormatado
        {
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
