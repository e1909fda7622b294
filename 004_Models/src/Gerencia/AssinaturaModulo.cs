/*
 * Entity for table Gerencia.AssinaturaModulo: links one Assinatura to one Seguranca.Modulo for a
 * date range, which stays open while Conclusao is null. It also stores the charged value and the
 * representative's value for that module.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.AssinaturaModulo")]
    public class AssinaturaModulo
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long AssinaturaID { get; set; }
        public short ModuloID { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime? Conclusao { get; set; }
        public decimal Valor { get; set; }
        public decimal ValorRepresentante { get; set; }

        #region Rels
        public virtual Assinatura Assinatura { get; set; }
        public virtual Seguranca.Modulo Modulo { get; set; }
        #endregion
    }
}
