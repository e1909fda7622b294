/*
 * Entity for table Movimentacao.Tara: a named weight value, Peso, scoped to a company, with text
 * views of Inclusao and Edicao that follow the current culture.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    [TrackChanges("Tara", "Movimentacao/Tara")]
    [Table("Movimentacao.Tara")]
    public class Tara
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public int EmpresaID { get; set; }

        [Required]
        [StringLength(maximumLength: 80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public String Nome { get; set; }

        /// <summary>
        /// No validation attribute, so any decimal, zero included, is accepted by this class.
        /// </summary>
        public decimal Peso { get; set; }

        public Models.dbo.Empresa Empresa { get; set; }

        [NotMapped]
        public string InclusaoFormatado
        {
            get
            {
                // Date only, in the current culture's short pattern; the time part is not shown.
                return Inclusao.ToShortDateString();
            }
            set
            {
                // Culture-dependent parse; reading back the getter's own text sets the time to
                // midnight.
                Inclusao = Convert.ToDateTime(value);
            }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            get
            {
                return Edicao.ToShortDateString();
            }
            set
            {
                Edicao = Convert.ToDateTime(value);
            }
        }

    }
}
