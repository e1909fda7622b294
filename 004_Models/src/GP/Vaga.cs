/*
 * Entity for table GP.Vaga: a titled record with an optional description, a Tipo code, a start
 * date and an optional end date. It links to a company, a cargo and a department only by their
 * integer IDs and has no navigation properties.
 */
using Enumerador.GP;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.GP
{
    [TrackChanges("Vaga", "GP/Vaga")]
    [Table("GP.Vaga")]
    public class Vaga
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        [Required, StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Titulo { get; set; }
        [StringLength(350, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Descricao { get; set; }
        [SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.KeyToValue, typeof(VagaTipo))]
        public byte Tipo { get; set; }
        public DateTime Inicio { get; set; }
        /// <summary>
        /// Null while the record has no end date.
        /// </summary>
        public DateTime? Conclusao { get; set; }
        public int CargoID { get; set; }
        public int DepartamentoID { get; set; }

        #region Não mapeados
        /// <summary>
        /// Display text for Tipo, read through GenericEnum&lt;VagaTipo&gt;. It is computed on each
        /// read and is not a column.
        /// </summary>
        [NotMapped]
        public string TipoNome { get { return Enumerador.GenericEnum<VagaTipo>.GetDescription((int)this.Tipo); } }
        #endregion
    }
}
