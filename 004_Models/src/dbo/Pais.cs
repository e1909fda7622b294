/*
 * Entity Framework model of a country with a text code and a required name of up to 80 characters.
 */
namespace Models.dbo
{
    using System;
    using System.ComponentModel.DataAnnotations;

    /// <summary>Country, listed by its code and name.</summary>
    public class Pais
    {
        [Key]
        public int ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        /// <summary>
        /// Text, so leading zeros in a code are kept.
        /// </summary>
        public string Codigo { get; set; }

        [Required, StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }
    }
}
