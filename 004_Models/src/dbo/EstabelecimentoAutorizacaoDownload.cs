/*
 * Entity Framework model of one download authorization under an establishment, linked by
 * EstabelecimentoID and its navigation, with length-checked CNPJ and CPF and day-first text views
 * of its two timestamps.
 */
namespace Models.dbo
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// A CNPJ or CPF (Tipo tells which) allowed to download the establishment's fiscal documents.
    /// </summary>
    public class EstabelecimentoAutorizacaoDownload
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long EstabelecimentoID { get; set; }
        /// <summary>
        /// Validation limits only: 18 characters fit a masked CNPJ such as "12.345.678/0001-90",
        /// and 14 fit a masked CPF such as "123.456.789-00".
        /// </summary>
        [StringLength(18, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string CNPJ { get; set; }
        [StringLength(14, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string CPF { get; set; }
        public byte Tipo { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }

        /// <summary>
        /// Getter writes with the current culture's separators; the setter parses pt-BR text day
        /// first, throwing on empty text.
        /// </summary>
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
