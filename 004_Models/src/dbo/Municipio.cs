/*
 * Entity Framework model of a city with a required name and the byte key of its state.
 */
namespace Models.dbo
{
    using System;
    using System.ComponentModel.DataAnnotations;

    /// <summary>City, under one state (UF).</summary>
    public class Municipio
    {
        [Key]
        public int ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        /// <summary>
        /// Pairs by name with the UF navigation, whose Sigla and Nome the establishment addresses
        /// read.
        /// </summary>
        public byte UFID { get; set; }

        [Required, StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        public virtual UF UF { get; set; }
    }
}
