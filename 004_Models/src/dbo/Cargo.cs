/*
 * Job-position entity owned by one Empresa through EmpresaID. It stores a code and a name, each
 * limited by StringLength. It also has string views of both timestamps that read and write dates
 * in day-first pt-BR form.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.dbo
{
    [TrackChanges("Cargo", @"Cadastro/Cargo")]
    public class Cargo
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        [Display(Name = "Código", Description = "Código")]
        [StringLength(30, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Codigo { get; set; }
        /// <summary>
        /// Nome is required and capped at 80 characters; Codigo may be null and is capped at 30.
        /// </summary>
        [Required]
        [StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        public virtual Empresa Empresa { get; set; }

        /// <summary>
        /// Display string in day-first order, for example 05/03/2024 14:07:09; the setter reads it
        /// as pt-BR (day first) whatever the current culture.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado { get => Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); set => Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }

        /// <summary>
        /// Works like InclusaoFormatado but for Edicao. Seconds are the finest unit shown, so
        /// writing a value read from here back in drops any milliseconds. Text that does not parse
        /// throws FormatException.
        /// </summary>
        [NotMapped]
        public string EdicaoFormatado { get => Edicao.ToString("dd/MM/yyyy HH:mm:ss"); set => Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
    }
}
