/*
 * Holds one product row for import. It carries identity and flags, dimensions, fiscal codes, and
 * code-and-name pairs for classification. It also has six fixed price slots, a principal measure
 * with four alternates, a principal GTIN with three more, and shelf-life fields. Two lists hold
 * composition entries and price entries. Classification entries are text codes and names, not
 * numeric IDs.
 */
namespace ViewModels.Migrador
{
    public class ImportacaoProdutoViewModel
    {
        /// <summary>
        /// Both lists start empty so callers can add to them at once; the public setters still let
        /// them be replaced, including with null.
        /// </summary>
        public ImportacaoProdutoViewModel()
        {
            Composicoes = new System.Collections.Generic.List<ProdutoComposicaoViewModel>();
            Precos = new System.Collections.Generic.List<ProdutoPrecoViewModel>();
        }
        public bool Ativo { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public string Descricao { get; set; }
        public byte Tipo { get; set; }
        public bool Disponivel { get; set; }
        public bool Fracionado { get; set; }
        public bool Comissionado { get; set; }
        /// <summary>
        /// Weight and dimension fields are independent decimals; Cubagem is stored, not computed
        /// from Altura, Largura and Comprimento.
        /// </summary>
        public decimal Peso { get; set; }
        public decimal PesoBruto { get; set; }
        public decimal Altura { get; set; }
        public decimal Largura { get; set; }
        public decimal Comprimento { get; set; }
        public decimal Cubagem { get; set; }

        /// <summary>
        /// NCM and CEST are kept as text codes.
        /// </summary>
        public string NCM { get; set; }
        public string CEST { get; set; }

        public string SecaoCodigo { get; set; }
        public string SecaoNome { get; set; }
        public string CategoriaCodigo { get; set; }
        public string CategoriaNome { get; set; }
        public string SubCategoriaCodigo { get; set; }
        public string SubCategoriaNome { get; set; }
        public string MarcaCodigo { get; set; }
        public string MarcaNome { get; set; }
        public string CorCodigo { get; set; }
        public string CorNome { get; set; }
        public string TamanhoCodigo { get; set; }
        public string TamanhoNome { get; set; }
        public string FabricanteCodigo { get; set; }
        public string FabricanteNome { get; set; }

        /// <summary>
        /// Six price slots, each with a name, a value and a minimum; the decimals stay 0 when a
        /// slot is unused.
        /// </summary>
        public string Preco1Nome { get; set; }
        public decimal Preco1Valor { get; set; }
        public decimal Preco1Minimo { get; set; }

        public string Preco2Nome { get; set; }
        public decimal Preco2Valor { get; set; }
        public decimal Preco2Minimo { get; set; }

        public string Preco3Nome { get; set; }
        public decimal Preco3Valor { get; set; }
        public decimal Preco3Minimo { get; set; }

        public string Preco4Nome { get; set; }
        public decimal Preco4Valor { get; set; }
        public decimal Preco4Minimo { get; set; }

        public string Preco5Nome { get; set; }
        public decimal Preco5Valor { get; set; }
        public decimal Preco5Minimo { get; set; }

        public string Preco6Nome { get; set; }
        public decimal Preco6Valor { get; set; }
        public decimal Preco6Minimo { get; set; }

        /// <summary>
        /// The principal measure has only a name and an acronym; each of the four alternates adds a
        /// Fator.
        /// </summary>
        public string MedidaNomePrincipal { get; set; }
        public string MedidaSiglaPrincipal { get; set; }
        public string Medida1Nome { get; set; }
        public string Medida1Sigla { get; set; }
        public decimal Medida1Fator { get; set; }
        public string Medida2Nome { get; set; }
        public string Medida2Sigla { get; set; }
        public decimal Medida2Fator { get; set; }
        public string Medida3Nome { get; set; }
        public string Medida3Sigla { get; set; }
        public decimal Medida3Fator { get; set; }
        public string Medida4Nome { get; set; }
        public string Medida4Sigla { get; set; }
        public decimal Medida4Fator { get; set; }

        /// <summary>
        /// Each GTIN has a byte type next to its code: one principal plus three more.
        /// </summary>
        public byte GTINPrincipalTipo { get; set; }
        public string GTINPrincipalCodigo { get; set; }
        public byte GTIN1Tipo { get; set; }
        public string GTIN1Codigo { get; set; }
        public byte GTIN2Tipo { get; set; }
        public string GTIN2Codigo { get; set; }
        public byte GTIN3Tipo { get; set; }
        public string GTIN3Codigo { get; set; }

        /// <summary>
        /// Validade and ValidadeTipo are both byte codes kept side by side.
        /// </summary>
        public byte Validade { get; set; }
        public byte ValidadeTipo { get; set; }
        public System.Collections.Generic.List<ProdutoComposicaoViewModel> Composicoes { get; set; }
        /// <summary>
        /// Precos sits alongside the six flat Preco slots; nothing here copies one into the other.
        /// </summary>
        public System.Collections.Generic.List<ProdutoPrecoViewModel> Precos { get; set; }
    }
}
