/*
 * Carries production-schedule filter input: an establishment, a period kind with text start and
 * end dates, a status, an order number, a type, an area and a priority.
 */
namespace ViewModels.Manufatura
{
    public class AgendaProducaoFiltroViewModel
    {
        public long EstabelecimentoId { get; set; }
        public byte TipoPeriodo { get; set; }
        public string Inicio { get; set; }
        public string Fim { get; set; }
        public byte Situacao { get; set; }
        public string NumeroPedido { get; set; }
        public byte Tipo { get; set; }
        public int AreaId { get; set; }
        public int PrioridadeId { get; set; }
    }
}
