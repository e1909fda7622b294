/*
 * Entity for table Gerencia.AssinaturaLog: a text entry for one Assinatura, stamped with Inclusao.
 * The acting user is given by a string key and a Usuario navigation.
 */
using Models.Seguranca;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.AssinaturaLog")]
    public class AssinaturaLog
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public long AssinaturaID { get; set; }
        /// <summary>
        /// This user key is a string, unlike the numeric keys used for other references.
        /// </summary>
        public string UsuarioID { get; set; }
        public string Descricao { get; set; }

        #region Relacionamentos
        public virtual Assinatura Assinatura { get; set; }
        public virtual Usuario Usuario { get; set; }
        #endregion
    }
}
