/*
 * Holds quantities, a cost and item and setor references for one record, with read-only properties
 * that format them. Each derived ...Formatado property uses "N3", which gives three decimals and
 * group separators in the current culture, so 1234.5 becomes "1,234.500" under en-US conventions.
 * QdeTotalEstoque adds only QdePlanejada and QdeAdicionada; QdeDiminuida, QdeBaixada and
 * QdeRecusado do not reduce it.
 */
namespace ViewModels.Manufatura
{
    public class OrdemProducaoMateriaPrimaViewModel
    {
        public int ID { get; set; }

        public long ItemID { get; set; }

        public string ItemNome { get; set; }

        public long SetorID { get; set; }

        public string SetorNome { get; set; }

        public decimal QdePlanejada { get; set; }

        public decimal QdeAdicionada { get; set; }

        public decimal QdeDiminuida { get; set; }

        public decimal QdeDigitadaDiminuida { get; set; }

        public decimal QdeBaixada { get; set; }

        public decimal Qde { get; set; }

        public decimal Custo { get; set; }

        public decimal QdeRecusado { get; set; }

        public bool QuantidadeFracionada { get; set; }

        public string QdePlanejadaFormatado => QdePlanejada.ToString("N3");

        public string QdeAdicionadaFormatado => QdeAdicionada.ToString("N3");

        public string QdeDiminuidaFormatado => QdeDiminuida.ToString("N3");

        public string QdeBaixadaFormatado => QdeBaixada.ToString("N3");

        public decimal QdeTotalEstoque => QdePlanejada + QdeAdicionada;

        public string QdeTotalEstoqueFormatado => QdeTotalEstoque.ToString("N3");

        /// <summary>
        /// Unlike the other formatted values, this is a settable string not derived from any
        /// quantity, so it stays null unless set.
        /// </summary>
        public string QdeTotalEstoqueFormatadoCasaDecimais { get; set; }

        public string QdeRecusadoFormatado => QdeRecusado.ToString("N3");
    }
}
