/*
 * Maps a row of Aeb.PedidoItemExclusao, which records a removed quantity of an order line, the
 * reason and the user, with navigations to both.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.Seguranca;

namespace Models.Aeb
{
    /// <summary>
    /// The removal of a quantity of an order line, by whom and why.
    /// </summary>
    [Table("Aeb.PedidoItemExclusao")]
    public class PedidoItemExclusao
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public string Motivo { get; set; }
        public long PedidoItemID { get; set; }
        public decimal Qde { get; set; }
        /// <summary>
        /// UsuarioID is a string, and by convention it pairs with the Usuario navigation below.
        /// </summary>
        public string UsuarioID { get; set; }

        public virtual PedidoItem PedidoItem { get; set; }
        public virtual Usuario Usuario { get; set; }

        /// <summary>
        /// These four fields are NotMapped, so they live only on the object and are lost when the
        /// row is loaded again from the database.
        /// </summary>
        [NotMapped]
        public bool AtualizarExterno { get; set; }
        [NotMapped]
        public string InclusaoAPI { get; set; }
        [NotMapped]
        public string Localizacao { get; set; }
        [NotMapped]
        public short Sequencial { get; set; }
    }
}
