/*
 * Stores an order as received from a marketplace, with customer name, phone, date, total and type
 * codes, and keeps its lines and payments as child collections. MovimentoID is nullable, so an
 * order row can exist before or without a Movimento. Movimento.MarketPlacePedido is the other side
 * of that link. The constructor gives every new order empty line and payment sets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Movimentacao
{
    /// <summary>
    /// An order received from a marketplace, linked to the movement created from it.
    /// </summary>
    [Table("Movimentacao.MarketPlacePedido")]
    public class MarketPlacePedido
    {
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public byte AtendimentoTipo { get; set; }
        public string ClienteNome { get; set; }
        public DateTime DataPedido { get; set; }
        public int EmpresaID { get; set; }
        public byte MarketPlaceTipo { get; set; }
        public long? MovimentoID { get; set; }
        public byte Situacao { get; set; }
        public string Telefone { get; set; }
        public decimal Total { get; set; }
        public int MarketPlaceID { get; set; }

        public virtual MarketPlace MarketPlace { get; set; }
        public virtual Movimento Movimento { get; set; }

        public virtual ICollection<MarketPlacePedidoItem> MarketPlacePedidoItem { get; set; }
        public virtual ICollection<MarketPlacePedidoPagamento> MarketPlacePedidoPagamento { get; set; }

        [NotMapped]
        public string MarketPlaceTipoNome { get; set; }
        [NotMapped]
        public string ReferenciaPequeno { get; set; }

        /// <summary>
        /// AtendimentoTipo is stored as a plain byte, so code casts between it and this enum. For
        /// example, (byte)AtendimentoTipoEnum.Retirada stores 1, and a stored 2 reads back as
        /// Local.
        /// </summary>
        public enum AtendimentoTipoEnum : byte
        {
            Delivery = 0,
            Retirada = 1,
            Local = 2
        }

        public MarketPlacePedido()
        {
            MarketPlacePedidoItem = new HashSet<MarketPlacePedidoItem>();
            MarketPlacePedidoPagamento = new HashSet<MarketPlacePedidoPagamento>();
        }
    }
}
