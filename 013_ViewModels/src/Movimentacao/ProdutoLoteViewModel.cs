/*
 * Describes a ProdutoLote request: a field code and ID, establishment, mode, environment, sector,
 * printer and copy count, plus item IDs.
 */
namespace ViewModels.Movimentacao
{
    public class ProdutoLoteViewModel
    {
        /// <summary>
        /// Itens starts empty so items can be added without a null check.
        /// </summary>
        public ProdutoLoteViewModel()
        {
            Itens = new System.Collections.Generic.List<ProdutoLoteItemViewModel>();
        }

        public byte Campo { get; set; }
        public long CampoID { get; set; }
        public long EstabelecimentoID { get; set; }
        public byte Modalidade { get; set; }
        public int AmbienteID { get; set; }
        public long SetorID { get; set; }
        public int ImpressoraID { get; set; }
        public byte QtdeVias { get; set; }
        public System.Collections.Generic.List<ProdutoLoteItemViewModel> Itens { get; set; }

    }
}
