/*
 * Entity for table Movimentacao.Tamanho: a company-scoped code and name pair, with an optional
 * code of at most 30 characters and a required name of at most 80. It also offers text views of
 * its Inclusao and Edicao timestamps.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [TrackChanges("Tamanho", "Movimentacao/Tamanho")]
    [Table("Movimentacao.Tamanho")]
    public class Tamanho
    {

        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        [Display(Description = "Código")]
        [StringLength(maximumLength: 30, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Codigo { get; set; }

        [Required]
        [StringLength(maximumLength: 80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }

        public virtual Models.dbo.Empresa Empresa { get; set; }

        [NotMapped]
        public string InclusaoFormatado
        {
            get
            {
                // Culture-independent output in dd/MM/yyyy HH:mm:ss; the setter reads with pt-BR,
                // so the same day-first order comes back in.
                return Inclusao.ToString("dd/MM/yyyy HH:mm:ss");
            }
            set
            {
                // Null text gives DateTime.MinValue; text that pt-BR cannot parse throws
                // FormatException.
                Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
            }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            get
            {
                return Edicao.ToString("dd/MM/yyyy HH:mm:ss");
            }
            set
            {
                // Same parsing as the Inclusao setter, applied to Edicao.
                Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR"));
            }
        }
    }
}
