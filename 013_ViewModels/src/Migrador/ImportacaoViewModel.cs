/*
 * Collects one whole import run in a single object. It holds a name, progress and error counters,
 * default tax and fiscal codes and an account type. It also keeps one list per imported kind and a
 * list of errors.
 */
namespace ViewModels.Migrador {
    public class ImportacaoViewModel {
        /// <summary>
        /// All nine lists start empty so Add works without a null check; the setters can still
        /// replace them.
        /// </summary>
        public ImportacaoViewModel() {
            Categorias = new System.Collections.Generic.List<CategoriaViewModel>();
            Medidas = new System.Collections.Generic.List<MedidaViewModel>();
            Participantes = new System.Collections.Generic.List<ImportacaoParticipanteViewModel>();
            Precos = new System.Collections.Generic.List<PrecoViewModel>();
            Produtos = new System.Collections.Generic.List<ImportacaoProdutoViewModel>();
            Erros = new System.Collections.Generic.List<ImportacaoErrosViewModel>();
            Setores = new System.Collections.Generic.List<SetorViewModel>();
            Secoes = new System.Collections.Generic.List<SecaoViewModel>();
            ContasPagarReceber = new System.Collections.Generic.List<ContaPagarReceberViewModel>();
        }
        public string Nome { get; set; }
        /// <summary>
        /// The four counters are plain ints; nothing here keeps QuantidadeAtual within
        /// QuantidadeTotal or ties QuantidadeErros to Erros.Count.
        /// </summary>
        public int QuantidadeAtual { get; set; }
        public int QuantidadeTotal { get; set; }
        public int QuantidadeErros { get; set; }
        public int QuantidadeRepetido { get; set; }
        /// <summary>
        /// The tax-group default is an int, while the NCM and CEST defaults are strings.
        /// </summary>
        public int DefaultGrupoTributacaoId { get; set; }
        public string DefaultNCMId { get; set; }
        public string DefaultCESTId { get; set; }
        public byte TipoConta { get; set; }
        public System.Collections.Generic.List<ImportacaoErrosViewModel> Erros { get; set; }
        public System.Collections.Generic.List<SecaoViewModel> Secoes { get; set; }
        public System.Collections.Generic.List<CategoriaViewModel> Categorias { get; set; }
        public System.Collections.Generic.List<MedidaViewModel> Medidas { get; set; }
        public System.Collections.Generic.List<ImportacaoParticipanteViewModel> Participantes { get; set; }
        public System.Collections.Generic.List<PrecoViewModel> Precos { get; set; }
        public System.Collections.Generic.List<ImportacaoProdutoViewModel> Produtos { get; set; }
        public System.Collections.Generic.List<SetorViewModel> Setores { get; set; }
        public System.Collections.Generic.List<ContaPagarReceberViewModel> ContasPagarReceber { get; set; }
    }
}
