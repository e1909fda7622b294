/*
 * Carries filter inputs as plain properties: EstabelecimentoId; byte codes TipoPeriodo, Situacao
 * and Tipo; Inicio and Fim kept as unparsed strings; NumeroPedido; and the integer ids AreaId,
 * PrioridadeId and CategoriaId.
 */
namespace ViewModels.Manufatura
{
    public class OrdemProducaoFiltroViewModel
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

        public int CategoriaId { get; set; }
    }
}
