/*
 * Stores one field-value pair of a saved Filtro. FiltroID holds the parent's key, Campo is
 * required while Valor may be null, and Filtro navigates back to the owner.
 */
using Models.Seguranca;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Configuracao
{
    [Table("Configuracao.FiltroItem")]
    public class FiltroItem
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long FiltroID { get; set; }
        [Required]
        public string Campo { get; set; }
        public string Valor { get; set; }

        public virtual Filtro Filtro { get; set; }
    }
}
