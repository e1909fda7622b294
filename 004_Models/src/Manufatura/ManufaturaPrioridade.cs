/*
 * Maps a company's named production priority to Manufatura.ManufaturaPrioridade, with the same
 * validation and date-string properties as the other Manufatura lookup entities.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Manufatura
{
    [TrackChanges("Prioridade", "Manufatura/ManufaturaPrioridade")]
    [Table("Manufatura.ManufaturaPrioridade")]
    public class ManufaturaPrioridade
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        /// <summary>
        /// Required rejects null, empty and whitespace-only names; StringLength fills {0} with the
        /// property name and {1} with 80 in its error message.
        /// </summary>
        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        public Empresa Empresa { get; set; }

        [NotMapped]
        public string InclusaoFormatado
        {
            get { return Inclusao.ToShortDateString(); }
            set { Inclusao = Convert.ToDateTime(value); }
        }
        [NotMapped]
        public string EdicaoFormatado
        {
            get { return Edicao.ToShortDateString(); }
            // Parsed with the current culture like the Inclusao setter, and any time of day
            // present in the text is kept.
            set { Edicao = Convert.ToDateTime(value); }
        }
    }
}
