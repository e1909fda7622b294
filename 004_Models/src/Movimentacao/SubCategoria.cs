/*
 * Entity for table Movimentacao.SubCategoria: a company-scoped record that may belong to one
 * Categoria through the nullable CategoriaID, with a required name, an optional code of at most 30
 * characters and a status byte. Text date properties use a fixed day-first pattern on output and
 * pt-BR on input. CategoriaGuid is an extra string kept only in memory.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Enumerador.Financeiro;

namespace Models.Movimentacao
{
    [TrackChanges("Sub-Categoria", "Movimentacao/SubCategoria")]
    [Table("Movimentacao.SubCategoria")]
    public class SubCategoria
    {

        [Key]
        public int ID { get; set; }

        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }
        /// <summary>
        /// Nullable, so a sub-category may have no Categoria, and the navigation then stays null.
        /// </summary>
        public int? CategoriaID { get; set; }

        [Display(Description = "Código")]
        [StringLength(maximumLength: 30, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Codigo { get; set; }

        /// <summary>
        /// Required but, unlike Nome in Secao and Tamanho, given no StringLength, so validation
        /// sets no length cap here.
        /// </summary>
        [Required]
        public string Nome { get; set; }

        [SkipTracking]
        public byte Status { get; set; }

        public virtual Categoria Categoria { get; set; }

        public virtual Models.dbo.Empresa Empresa { get; set; }

        /// <summary>
        /// Round-trips Inclusao as text; the setter reads it as pt-BR (day first) whatever the
        /// culture, and throws on text it cannot parse.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado
        {
            get
            {
                // Seconds are kept and fractions dropped, so a value set back from this text
                // differs from the stored one only below one second.
                return Inclusao.ToString("dd/MM/yyyy HH:mm:ss");
            }
            set
            {
                Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
            }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            get
            {
                // Same fixed pattern as InclusaoFormatado, applied to Edicao.
                return Edicao.ToString("dd/MM/yyyy HH:mm:ss");
            }
            set
            {
                Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
            }
        }

        /// <summary>
        /// Not mapped: text held beside CategoriaID that the mapping never reads or writes.
        /// </summary>
        [NotMapped]
        public string CategoriaGuid { get; set; }
    }
}
