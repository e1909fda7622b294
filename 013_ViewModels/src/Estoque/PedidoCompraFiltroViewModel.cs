using System;

namespace ViewModels.Estoque
{
    /// <summary>
    /// Search filter of the purchase orders (PedidoCompraRepository.Pesquisa). Tipo 1 filters by
    /// inclusion date, anything else by emission; Situacao 10 and zero ids mean any.
    /// </summary>
    public class PedidoCompraFiltroViewModel
    {
        public int EmpresaId { get; set; }
        public long EstabelecimentoId { get; set; }
        public byte Tipo { get; set; }
        public string Inicio { get; set; }
        public string Fim { get; set; }
        public byte Situacao { get; set; }
        public long Participante { get; set; }
        public long SetorID { get; set; }
        public long Numero { get; set; }

        public DateTime InicioDateTime { get { return Convert.ToDateTime(Inicio); } }
        public DateTime FimDateTime { get { return Convert.ToDateTime(Fim); } }
    }
}
