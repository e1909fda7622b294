/*
 * Maps a named manufacturing area of one company to Manufatura.ManufaturaArea, optionally tied to
 * an establishment and to entry and exit sector ids. The two string properties expose the creation
 * and edit timestamps as culture-formatted dates for binding.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.dbo;

namespace Models.Manufatura
{
    [TrackChanges("Área", "Manufatura/ManufaturaArea")]
    [Table("Manufatura.ManufaturaArea")]
    public class ManufaturaArea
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
        /// <summary>
        /// Nullable, so an area may be saved without an establishment or sectors; the sector ids
        /// have no navigation properties here.
        /// </summary>
        public long? EstabelecimentoID { get; set; }
        public long? SetorEntradaID { get; set; }
        public long? SetorSaidaID { get; set; }

        public Empresa Empresa { get; set; }
        public Estabelecimento Estabelecimento { get; set; }

        [NotMapped]
        public string InclusaoFormatado
        {
            get { return Inclusao.ToShortDateString(); }
            // Parsing uses the current culture; a null string yields DateTime.MinValue and
            // unparseable text throws FormatException.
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
