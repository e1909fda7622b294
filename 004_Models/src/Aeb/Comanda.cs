/*
 * Entity mapped to the Aeb.Comanda table, tying one order item and its order to a seller, a
 * Pessoa. It also records commission data: a flag, a percentage, a value and an optional
 * commission reference. Unmapped string properties carry GUIDs and dates as text beside the stored
 * fields.
 */
using Models.dbo;
using Models.Financeiro;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;


namespace Models.Aeb
{
    [Table("Aeb.Comanda")]
    public class Comanda
    {
        [Key]
        public long ID { get; set; }

        public Guid GUID { get; set; }

        public DateTime Inclusao { get; set; }

        public DateTime Edicao { get; set; }

        public long PedidoItemID { get; set; }

        public long PedidoID { get; set; }

        public long VendedorID { get; set; }

        /// <summary>
        /// Nullable, so a row may have no linked commission and the Comissao navigation can then be
        /// null.
        /// </summary>
        public int? ComissaoID { get; set; }

        public bool Comissionado { get; set; }

        public decimal ComissaoPercentual { get; set; }

        public decimal ComissaoValor { get; set; }

        public string UsuarioID { get; set; }

        public DateTime? DataPedido { get; set; }

        public byte? Sequencia { get; set; }

        public Pedido Pedido { get; set; }

        public PedidoItem PedidoItem { get; set; }

        public Comissao Comissao { get; set; }

        public virtual Pessoa Vendedor { get; set; }

        /// <summary>
        /// This and the following NotMapped properties have no table columns, so any values set on
        /// them are lost when the row is saved and reloaded.
        /// </summary>
        [NotMapped]
        public string VendedorGuid { get; set; }

        [NotMapped]
        public string ComissaoGuid { get; set; }

        [NotMapped]
        public string DataPedidoAPI { get; set; }

        [NotMapped]
        public string InclusaoAPI { get; set; }
    }
}
