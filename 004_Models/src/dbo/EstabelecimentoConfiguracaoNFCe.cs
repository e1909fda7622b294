/*
 * Entity Framework model of one consumer-invoice security code row under an establishment, holding
 * the environment, the code with its id and an Ativo flag, plus day-first text views of its
 * timestamps.
 */
namespace Models.dbo
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Consumer-invoice security code (CSC and its id) per environment.
    /// </summary>
    public class EstabelecimentoConfiguracaoNFCe
    {
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        public long EstabelecimentoID { get; set; }
        public byte Ambiente { get; set; }
        /// <summary>
        /// CSC and CSCId are both held as text, with no length or format attribute to check them.
        /// </summary>
        public string CSC { get; set; }
        public string CSCId { get; set; }
        public bool Ativo { get; set; }

        public virtual Estabelecimento Estabelecimento { get; set; }

        [NotMapped]
        public string InclusaoFormatado
        {
            get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
            // Parses day first as pt-BR; null gives DateTime.MinValue, and empty text throws.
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
