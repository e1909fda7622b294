/*
 * Entity for table Gerencia.AssinaturaUsuario: ties a user, given by a string key and an e-mail,
 * to one Assinatura. It navigates only to the Assinatura, not to a user entity.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Gerencia
{
    [Table("Gerencia.AssinaturaUsuario")]
    public class AssinaturaUsuario
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public long AssinaturaID { get; set; }
        public string UsuarioID { get; set; }
        public string UsuarioEmail { get; set; }

        #region Relações
        public virtual Assinatura Assinatura { get; set; }
        #endregion
    }
}
