/*
 * Maps one holiday row of table Ponto.Feriado to a company, with an optional state and
 * municipality, and adds two unmapped read-only properties that turn the stored date and byte type
 * into display text.
 */
namespace Models.Ponto
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using Enumerador;
    using Enumerador.Seguranca;
    using Enumerador.Ponto;

    [TrackChanges("Feriados", "Ponto/Feriado")]
    [Table("Ponto.Feriado")]
    public class Feriado
    {
        [Key]
        public int ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        [Required]
        public string Nome { get; set; }
        [SkipTracking(AuditoriaCampoTipo.Data)]
        public DateTime Data { get; set; }
        /// <summary>
        /// Tipo is kept as a raw byte rather than as the FeriadoTipo enum; TipoNome converts it
        /// only when it is read.
        /// </summary>
        [Required]
        [SkipTracking(AuditoriaCampoTipo.Enumerador, typeof(FeriadoTipo))]
        public Byte Tipo { get; set; }
        /// <summary>
        /// UFID and MunicipioID are both nullable, and nothing in this class ties one to the other.
        /// </summary>
        [Display(Name = "UF")]
        [SkipTracking(false)]
        public byte? UFID { get; set; }
        [Display(Name = "Município")]
        [SkipTracking(false)]
        public int? MunicipioID { get; set; }
        
        public virtual Models.dbo.Empresa Empresa { get; set; }
        public virtual Models.dbo.UF UF { get; set; }
        public virtual Models.dbo.Municipio Municipio { get; set; }

        /// <summary>
        /// Recomputed on every read with ToShortDateString, so its text follows the current thread
        /// culture and is never stored.
        /// </summary>
        [NotMapped]
        [Display(Description = "Data")]
        [SkipTracking]
        public string DataFormatada
        {
            get { return Data.ToShortDateString(); }
        }
        [NotMapped]
        [Display(Description = "Tipo")]
        public string TipoNome
        {
            get { return GenericEnum<FeriadoTipo>.GetDescription(this.Tipo); }
        }
    }
}
