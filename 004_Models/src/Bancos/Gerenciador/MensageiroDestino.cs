/*
 * Entity for the MensageiroDestino table: one target of a message, identified by DestinoGUID, with
 * separate Status and Situacao bytes and a link back to its Mensageiro.
 */
namespace Models.Bancos.Gerenciador
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public partial class MensageiroDestino
    {
        [Key]
        public long ID { get; set; }

        public System.DateTime Inclusao { get; set; }

        public System.DateTime Edicao { get; set; }

        public System.Guid GUID { get; set; }

        public byte Status { get; set; }

        /// <summary>
        /// Foreign key behind the Mensageiro navigation and the parent's MensageiroDestino
        /// collection.
        /// </summary>
        public long MensageiroID { get; set; }

        public System.Guid DestinoGUID { get; set; }

        public byte Situacao { get; set; }

        public virtual Mensageiro Mensageiro { get; set; }
    }
}
