/*
 * Entity for one row of table GP.FaseVaga: a named phase with a Tipo code, owned by a company
 * through EmpresaID. The TrackChanges and SkipTracking attributes configure how changes to it are
 * tracked.
 */
using Enumerador.GP;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.GP
{
    [TrackChanges("Fase", "GP/FaseVaga")]
    [Table("GP.FaseVaga")]
    public class FaseVaga
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public int EmpresaID { get; set; }
        [Required, StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Nome { get; set; }
        [SkipTracking(Enumerador.Seguranca.AuditoriaCampoTipo.KeyToValue, typeof(FaseTipo))]
        public byte Tipo { get; set; }

        #region Não mapeados
        /// <summary>
        /// Display text for Tipo, read through GenericEnum&lt;FaseTipo&gt;. It is computed on each
        /// read and is not a column, so queries cannot filter on it.
        /// </summary>
        [NotMapped]
        public string TipoNome { get { return Enumerador.GenericEnum<FaseTipo>.GetDescription((int)this.Tipo); } }
        #endregion
    }
}
