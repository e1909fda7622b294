/*
 * Plain data holder for a self-service order: name, number, timestamp, two decimal weights, an
 * amount to pay and its named items, with no values derived here.
 */
using System;
using System.Collections.Generic;

namespace ViewModels.Aeb
{
    public class PedidoSelfServiceViewModel
    {
        /// <summary>
        /// Itens starts empty so items can be added without a null check.
        /// </summary>
        public PedidoSelfServiceViewModel()
        {
            Itens = new List<PedidoSelfServiceItemViewModel>();
        }

        public string NomeEmpresa { get; set; }
        public string Numero { get; set; }
        public DateTime DataHora { get; set; }
        public decimal PesoKG { get; set; }
        public decimal Peso { get; set; }
        public decimal ValorPagar { get; set; }
        public List<PedidoSelfServiceItemViewModel> Itens { get; set; }
    }

    public class PedidoSelfServiceItemViewModel
    {
        public string Nome { get; set; }
    }
}
