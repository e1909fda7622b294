/*
 * Entity for table Gerencia.AssinaturaPeriodo: one dated term of an Assinatura, holding the
 * per-license quantity history for that term. Assinatura.Periodo picks the newest term by Inicio
 * and reads its Conclusao.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.AssinaturaPeriodo")]
    public class AssinaturaPeriodo
    {
        /// <summary>
        /// The history set starts empty, so new instances can take history rows before they are
        /// saved.
        /// </summary>
        public AssinaturaPeriodo()
        {
            this.AssinaturaHistoricoQtde = new HashSet<AssinaturaHistoricoQtde>();
        }

        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }
        public long AssinaturaID { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime? Conclusao { get; set; }

        #region Rels
        public virtual Assinatura Assinatura { get; set; }
        public virtual ICollection<AssinaturaHistoricoQtde> AssinaturaHistoricoQtde { get; set; }
        #endregion
    }
}
