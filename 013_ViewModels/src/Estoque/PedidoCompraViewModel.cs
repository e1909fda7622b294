/*
 * Carries a purchase order row from the search query to the list. It has only auto-properties and
 * no logic, so every value, including the totals, is exactly what the query or caller set.
 */
using System;

namespace ViewModels.Estoque
{
    /// <summary>
    /// One purchase order as the search lists it, with supplier, sector and people's names.
    /// </summary>
    public class PedidoCompraViewModel
    {
        public long ID { get; set; }
        public DateTime Inclusao { get; set; }
        public DateTime Emissao { get; set; }
        public string Codigo { get; set; }
        public string CodigoParticipante { get; set; }
        public string Participante { get; set; }
        /// <summary>
        /// SubTotal, Desconto, Acrescimo and Total are stored independently; nothing here derives
        /// Total from the other three.
        /// </summary>
        public decimal SubTotal { get; set; }
        public decimal Desconto { get; set; }
        public decimal Acrescimo { get; set; }
        public decimal Total { get; set; }
        public byte Situacao { get; set; }
        public string Observacao { get; set; }
        public string Setor { get; set; }
        public string Solicitante { get; set; }
        public string SolicitanteApelido { get; set; }
        public string Aprovador { get; set; }
        public string AprovadorApelido { get; set; }
    }
}
