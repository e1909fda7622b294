/*
 * Maps a row of Configuracao.Favorito, scoped by EmpresaID and the string UsuarioID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Configuracao
{
    /// <summary>A screen a user bookmarked: its title and address.</summary>
    [Table("Configuracao.Favorito")]
    public class Favorito
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        public string UsuarioID { get; set; }

        /// <summary>
        /// Validation rejects an empty name or one longer than 80 characters; in the message, {0}
        /// becomes the field name and {1} becomes the limit, 80.
        /// </summary>
        [Required, StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        /// <summary>
        /// Required, but no length limit is set here.
        /// </summary>
        [Required]
        public string Url { get; set; }
    }
}
