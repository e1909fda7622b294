/*
 * Entity for table Gerencia.AssinaturaHistoricoQtde: a quantity for one license kind, with its
 * value and the representative's value. It is valid from Inicio to an optional Conclusao and
 * belongs to one AssinaturaPeriodo.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.AssinaturaHistoricoQtde")]
    public class AssinaturaHistoricoQtde
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long AssinaturaPeriodoID { get; set; }
        public byte LicencaTipoID { get; set; }
        /// <summary>
        /// Qtde is a signed 16-bit count, so it ranges from -32768 to 32767.
        /// </summary>
        public short Qtde { get; set; }
        public decimal Valor { get; set; }
        public decimal ValorRepresentante { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime? Conclusao { get; set; }

        #region Rels
        public virtual AssinaturaPeriodo AssinaturaPeriodo { get; set; }
        public virtual LicencaTipo LicencaTipo { get; set; }
        #endregion
    }
}
