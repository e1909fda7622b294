/*
 * Department entity scoped to one Empresa by EmpresaID. It holds only a required name plus the
 * shared ID, GUID and timestamp columns, with string views that read and write both timestamps.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.dbo
{
    [TrackChanges("Departamento", @"Cadastro/Departamento")]
    public class Departamento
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

        public virtual Empresa Empresa { get; set; }

        /// <summary>
        /// Not stored; reads and writes Inclusao as dd/MM/yyyy HH:mm:ss, parsing as pt-BR (day
        /// first) whatever the culture.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado { get => Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); set => Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }

        /// <summary>
        /// Mirrors InclusaoFormatado for Edicao. Text is read day first, so 03/04 means the third
        /// day of the fourth month, and text that does not parse throws FormatException.
        /// </summary>
        [NotMapped]
        public string EdicaoFormatado { get => Edicao.ToString("dd/MM/yyyy HH:mm:ss"); set => Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
    }
}
