/*
 * Holds planned, added and reduced quantities and a Custo for one named entry, with text produced
 * by "N", which uses the culture's default number of decimals. QdeTotalEstoque is QdePlanejada
 * plus QdeAdicionada, and CustoTotalEstoque multiplies Custo by that total. For example, a cost of
 * 2.50 with 4 planned and 1 added gives 12.50. QdeDiminuida does not enter either total.
 */
namespace ViewModels.Manufatura
{
    public class OrdemProducaoRecursoViewModel
    {
        public int ID { get; set; }

        public string RecursoNome { get; set; }

        public decimal QdePlanejada { get; set; }

        public decimal QdeAdicionada { get; set; }

        public decimal Qde { get; set; }

        public decimal QdeDiminuida { get; set; }

        public decimal QdeDigitadaDiminuida { get; set; }

        public decimal Custo { get; set; }

        public string QdePlanejadaFormatado => QdePlanejada.ToString("N");

        public string QdeAdicionadaFormatado => QdeAdicionada.ToString("N");

        public string CustoFormatado => Custo.ToString("N");

        public decimal QdeTotalEstoque => QdePlanejada + QdeAdicionada;

        public string QdeTotalEstoqueFormatado => QdeTotalEstoque.ToString("N");

        public decimal CustoTotalEstoque => Custo * QdeTotalEstoque;

        public string CustoTotalEstoqueFormatado => CustoTotalEstoque.ToString("N");
    }
}
