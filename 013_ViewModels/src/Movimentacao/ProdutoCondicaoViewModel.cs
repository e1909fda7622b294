/*
 * Carries the conditions for a product query: scope IDs, a record count, flags, and criteria that
 * often appear twice, as a single numeric ID and as an IDs string. Numeric criteria default to 0
 * and strings to null. Nothing here says which form applies when both are set.
 */
namespace ViewModels.Movimentacao
{
    public class ProdutoCondicaoViewModel
    {
        /// <summary>
        /// ProdutoTipos starts empty; the single ProdutoTipo byte is a separate field beside it.
        /// </summary>
        public ProdutoCondicaoViewModel()
        {
            ProdutoTipos = new System.Collections.Generic.List<byte>();
        }

        public int NumeroRegistros { get; set; }
        public long EmpresaID { get; set; }
        public long EstabelecimentoID { get; set; }
        public long ProdutoPorEstabelecimentoID { get; set; }
        public long ID { get; set; }
        /// <summary>
        /// The plural IDs fields are plain strings and are not parsed in this class.
        /// </summary>
        public string IDs { get; set; }
        public string Codigo { get; set; }
        public bool Ativo { get; set; }
        public int PrecoID { get; set; }
        public string PrecoIDs { get; set; }
        public string Nome { get; set; }
        public int GrupoTributacaoID { get; set; }
        public string GrupoTributacaoIDs { get; set; }
        public byte Tipo { get; set; }
        public byte Opcao { get; set; }
        public string TipoIDs { get; set; }
        public byte ProdutoTipo { get; set; }
        /// <summary>
        /// This is the only criterion typed as a collection; every other criterion is a scalar or a
        /// string.
        /// </summary>
        public System.Collections.Generic.List<byte> ProdutoTipos { get; set; }
        public int NCMID { get; set; }
        public int NBSID { get; set; }
        public int CestID { get; set; }
        public int GeneroFiscalID { get; set; }
        public bool DisponivelParaVenda { get; set; }
        public byte Disponibilidade { get; set; }
        public int CategoriaID { get; set; }
        public string CategoriaIDs { get; set; }
        public string MarcaIDs { get; set; }
        public int CorID { get; set; }
        public int FabricanteID { get; set; }
        public string FabricanteIDs { get; set; }
        public string SecaoIDs { get; set; }
        public int MarcaID { get; set; }
        public int SecaoID { get; set; }
        public int SubCategoriaID { get; set; }
        public string SubCategoriaIDs { get; set; }
        public int TamanhoID { get; set; }
        public string GTIN { get; set; }
        public int MedidaID { get; set; }
        public string MedidaIDs { get; set; }
        public long SetorID { get; set; }
        public bool ExibirEstoque { get; set; }
        public bool NaoExibirInsumo { get; set; }
        public bool ConsultaEstoquePDV { get; set; }
        public string LinhaIDs { get; set; }
        public string ColunaIDs { get; set; }
        /// <summary>
        /// Indisponivel is a separate bool from DisponivelParaVenda and from the Disponibilidade
        /// byte.
        /// </summary>
        public bool Indisponivel { get; set; }

    }
}
