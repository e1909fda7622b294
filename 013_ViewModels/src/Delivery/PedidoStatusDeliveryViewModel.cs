/*
 * Order tracking view. Holds the order header and a list of timestamped status entries. Each
 * status flag and status lookup scans that list for one EncomendaStatus value, so all of them are
 * recomputed on every read. Dates render as day/month/year with 24-hour time.
 */
using Enumerador;
using Enumerador.Movimentacao;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ViewModels.Delivery
{
    public class PedidoStatusDeliveryViewModel
    {
        public PedidoStatusDeliveryViewModel()
        {
            Status = new List<PedidoStatusItemDeliveryViewModel>();
        }

        public string Codigo { get; set; }
        public DateTime DataPedido { get; set; }
        /// <summary>
        /// "HH" is the 24-hour clock, so 2:05 pm prints as 14:05:00.
        /// </summary>
        public string DataPedidoFormatado => this.DataPedido.ToString("dd/MM/yyyy HH:mm:ss");
        public string FormaPagamento { get; set; }
        public decimal Total { get; set; }
        public string TotalFormatado => this.Total.ToString("N");
        /// <summary>
        /// These flags use Any on Status, so Status must not be null when they are read; the
        /// constructor starts it as an empty list.
        /// </summary>
        public bool EncomendaConfirmado => this.Status.Any(a => a.Situacao == (byte)EncomendaStatus.Confirmado);
        public bool EncomendaEmProducao => this.Status.Any(a => a.Situacao == (byte)EncomendaStatus.EmProducao);
        public bool EncomendaSaiuParaEntrega => this.Status.Any(a => a.Situacao == (byte)EncomendaStatus.SaiuParaEntrega);
        /// <summary>
        /// FirstOrDefault returns null when no entry has this status, so callers must check before
        /// reading Data. With duplicates, only the first in list order is returned.
        /// </summary>
        public PedidoStatusItemDeliveryViewModel EncomendaStatusConfirmado => this.Status.FirstOrDefault(a => a.Situacao == (byte)EncomendaStatus.Confirmado);
        public PedidoStatusItemDeliveryViewModel EncomendaStatusEmProducao => this.Status.FirstOrDefault(a => a.Situacao == (byte)EncomendaStatus.EmProducao);
        public PedidoStatusItemDeliveryViewModel EncomendaStatusSaiuParaEntrega => this.Status.FirstOrDefault(a => a.Situacao == (byte)EncomendaStatus.SaiuParaEntrega);

        public List<PedidoStatusItemDeliveryViewModel> Status { get; set; }
    }

    public class PedidoStatusItemDeliveryViewModel
    {
        public DateTime Data { get; set; }
        public string DataFormatado => this.Data.ToString("dd/MM/yyyy HH:mm:ss");
        public byte Situacao { get; set; }
        /// <summary>
        /// The byte is passed straight to GenericEnum for the EncomendaStatus description lookup.
        /// </summary>
        public string SituacaoEncomendaNome => GenericEnum<EncomendaStatus>.GetDescription(this.Situacao);
    }
}
