/*
 * Entity Framework maps this class to a grantable screen or action. Each one belongs to one Modulo
 * and holds the set of Autorizacao rows that grant it to groups. Its timestamps have the same
 * pt-BR text properties as Autorizacao.
 */
namespace Models.Seguranca
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// A screen or action that can be granted; Chave is its route ("/Area/Tela/Acao") and
    /// ModuloID the module it belongs to.
    /// </summary>
    [Table("Seguranca.Autorizavel")]
    public class Autorizavel
    {
        /// <summary>
        /// The grants set starts empty, so a new Autorizavel can be given grants before it is
        /// saved.
        /// </summary>
        public Autorizavel()
        {
            Autorizacao = new HashSet<Autorizacao>();
        }

        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public string Nome { get; set; }
        public string Chave { get; set; }
        /// <summary>
        /// ModuloID is a short, which matches the short key of Modulo.
        /// </summary>
        public short ModuloID { get; set; }
        public byte Tipo { get; set; }
        public bool Movimentacao { get; set; }
        public string Titular { get; set; }

        public virtual Modulo Modulo { get; set; }
        public virtual ICollection<Autorizacao> Autorizacao { get; set; }

        [NotMapped]
        public string InclusaoFormatado
        {
            // Shows the timestamp as dd/MM/yyyy HH:mm:ss. The setter parses day-first pt-BR text,
            // sets DateTime.MinValue for null, and throws on text it cannot read.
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
