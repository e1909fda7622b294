/*
 * Maps a company's named cancellation reason to Manufatura.ManufaturaMotivoCancelamento. Nome must
 * be non-blank and at most 80 characters, and the formatted properties round-trip Inclusao and
 * Edicao through short date strings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Manufatura
{
    [TrackChanges("Motivo de Cancelamento", "Manufatura/ManufaturaMotivoCancelamento")]
    [Table("Manufatura.ManufaturaMotivoCancelamento")]
    public class ManufaturaMotivoCancelamento
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        public Empresa Empresa { get; set; }

        [NotMapped]
        public string InclusaoFormatado
        {
            // The string holds only the short date, so reading it and writing it back drops the
            // time: a value taken at 14:30 returns as midnight of the same day.
            get { return Inclusao.ToShortDateString(); }
            set { Inclusao = Convert.ToDateTime(value); }
        }
        [NotMapped]
        public string EdicaoFormatado
        {
            get { return Edicao.ToShortDateString(); }
            set { Edicao = Convert.ToDateTime(value); }
        }
    }
}
