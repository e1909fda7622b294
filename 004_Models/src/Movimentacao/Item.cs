/*
 * Item is the central catalogue row. It holds scalar columns for stock, cost, service-tax and
 * display data, plus nullable foreign keys to related rows (Categoria, Cest, Cor, Marca, NCM…). It
 * also has seventeen child collections, which the constructor sets to empty HashSets. Beside the
 * mapped columns, a block of [NotMapped] strings carries related GUIDs and names as text, and
 * three computed properties derive text from other fields. Related rows are reached through
 * virtual navigations, while EmpresaID, BemEstabelecimentoID and ItemOrigemID are plain IDs with
 * no navigation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.Sped;
using Models.Fiscal;

namespace Models.Movimentacao
{
    /// <summary>
    /// A product, service or asset of the company: its stock, cost, tax and catalogue data,
    /// with one collection per kind of child row (prices, units, suppliers, grids, lots…).
    /// </summary>
    [Table("Movimentacao.Item")]
    public class Item
    {
        /// <summary>
        /// Key, typed long to match the long ItemID columns of ItemSetorSaida, ItemTara and
        /// ItemTributo.
        /// </summary>
        [Key]
        public long ID { get; set; }
        public Guid GUID { get; set; }
        /// <summary>
        /// Inclusao and Edicao back InclusaoFormatado and EdicaoFormatado below, which read and
        /// write them as text.
        /// </summary>
        public DateTime Inclusao { get; set; }
        public DateTime Edicao { get; set; }

        public bool APartirDe { get; set; }
        public decimal Altura { get; set; }
        public bool Apara { get; set; }
        public DateTime? Aquisicao { get; set; }
        public bool Ativo { get; set; }
        public bool AtualizaItemEstoque { get; set; }
        /// <summary>
        /// Nullable flags such as this one, Comissionado, TributacaoInteligente and PDVIndisponivel
        /// have a third state, null, which code reading them must handle besides true and false.
        /// </summary>
        public bool? AtualizarCustoProdutoProducao { get; set; }
        public bool Balanca { get; set; }
        /// <summary>
        /// Of the Bem fields, BemAmbienteID and BemPessoaID are optional and have navigations
        /// below. BemEstabelecimentoID is required but has no navigation in this class.
        /// </summary>
        public int? BemAmbienteID { get; set; }
        public DateTime? BemData { get; set; }
        public long BemEstabelecimentoID { get; set; }
        public long? BemPessoaID { get; set; }
        public byte BemTipo { get; set; }
        /// <summary>
        /// Nullable int foreign keys like this one make their relations optional: a null ID leaves
        /// the matching navigation, here Categoria, null.
        /// </summary>
        public int? CategoriaID { get; set; }
        public int? CestID { get; set; }
        public string Codigo { get; set; }
        public bool? Comissionado { get; set; }
        public decimal Comprimento { get; set; }
        public int? CorID { get; set; }
        public decimal Cubagem { get; set; }
        /// <summary>
        /// The cost figures are independent decimal columns. Nothing in this class sums
        /// CustoCompra, CustoFrete, CustoICMS and the others into CustoTotal, so each must be set
        /// by the code that writes the row.
        /// </summary>
        public decimal Custo { get; set; }
        public decimal CustoCompra { get; set; }
        public decimal CustoDesconto { get; set; }
        public decimal CustoEsperado { get; set; }
        public decimal CustoFrete { get; set; }
        public decimal CustoICMS { get; set; }
        public decimal CustoIPI { get; set; }
        public decimal CustoSeguro { get; set; }
        public decimal CustoTotal { get; set; }
        public string Descricao { get; set; }
        public bool DisponivelParaVenda { get; set; }
        public bool EditarPreco { get; set; }
        /// <summary>
        /// Company the item belongs to, typed int here, while the establishment IDs on Item and
        /// ItemSetorSaida are long.
        /// </summary>
        public int EmpresaID { get; set; }
        public decimal Estadual { get; set; }
        public byte EstoqueTipo { get; set; }
        public int? FabricanteID { get; set; }
        public int? Garantia { get; set; }
        public byte? Genero { get; set; }
        public int? GeneroFiscalID { get; set; }
        public int? GradeID { get; set; }
        public int? GrupoTributacaoID { get; set; }
        public string IdentificadorLote { get; set; }
        public string Imagem { get; set; }
        public decimal ImportadosFederal { get; set; }
        public bool ImprimirProdutoMontagemSeparado { get; set; }
        public byte ImprimirProdutoMontagemSeparadoDiferenca { get; set; }
        public string InformacaoAlergico { get; set; }
        public string InformacaoIngrediente { get; set; }
        public string InformacaoNutricional { get; set; }
        /// <summary>
        /// Nullable with no navigation, so any related row must be loaded by this ID separately.
        /// </summary>
        public long? ItemOrigemID { get; set; }
        public decimal Largura { get; set; }
        public byte Localizacao { get; set; }
        public bool Lote { get; set; }
        public decimal LucroPercentual { get; set; }
        public decimal LucroReal { get; set; }
        public int? MarcaID { get; set; }
        public decimal Maximo { get; set; }
        public decimal Minimo { get; set; }
        /// <summary>
        /// Modelo is a nullable int with no navigation, unlike the ID fields around it.
        /// </summary>
        public int? Modelo { get; set; }
        public string ModoPreparo { get; set; }
        public decimal Municipal { get; set; }
        public int? NBSID { get; set; }
        public int? NCMID { get; set; }
        public decimal NacionalFederal { get; set; }
        public string Nome { get; set; }
        public string Observacao { get; set; }
        public decimal PesoBruto { get; set; }
        public decimal PesoLiquido { get; set; }
        public byte ProdutoTipo { get; set; }
        public DateTime? ProduzidoHora { get; set; }
        public bool QuantidadeFracionada { get; set; }
        public decimal Rendimento { get; set; }
        public int? SecaoID { get; set; }
        public string Serie { get; set; }
        /// <summary>
        /// The six ServicoAliquota rates (COFINS, CSLL, INSS, IR, ISS, PIS) are separate decimals,
        /// and this class does not fix whether they hold fractions or percentages.
        /// </summary>
        public decimal ServicoAliquotaCOFINS { get; set; }
        public decimal ServicoAliquotaCSLL { get; set; }
        public decimal ServicoAliquotaINSS { get; set; }
        public decimal ServicoAliquotaIR { get; set; }
        public decimal ServicoAliquotaISS { get; set; }
        public decimal ServicoAliquotaPIS { get; set; }
        public string ServicoCodigo { get; set; }
        public string ServicoCodigoTributacao { get; set; }
        public string ServicoDiscriminacao { get; set; }
        /// <summary>
        /// Situacao, Status, Tipo, ProdutoTipo and the other code bytes are raw numbers with no
        /// enum type in this class.
        /// </summary>
        public byte Situacao { get; set; }
        public byte Status { get; set; }
        public int? SubCategoriaID { get; set; }
        public int? TamanhoID { get; set; }
        public int? TempoPreparo { get; set; }
        public byte Tipo { get; set; }
        public byte TipoInventario { get; set; }
        public byte? TipoProducao { get; set; }
        public bool? TributacaoInteligente { get; set; }
        public int? Validade { get; set; }
        public byte? ValidadeTipo { get; set; }
        public decimal ValorPautaFiscal { get; set; }
        public bool? PDVIndisponivel { get; set; }

        /// <summary>
        /// BemAmbiente and BemPessoa name their key columns explicitly. The other single
        /// navigations below rely on the convention of navigation name plus ID, such as Categoria
        /// with CategoriaID.
        /// </summary>
        [ForeignKey("BemAmbienteID")]
        public virtual Models.Patrimonio.PatrimonioAmbiente BemAmbiente { get; set; }
        [ForeignKey("BemPessoaID")]
        public virtual Models.dbo.Pessoa BemPessoa { get; set; }
        public virtual Categoria Categoria { get; set; }
        public virtual Cest Cest { get; set; }
        public virtual Cor Cor { get; set; }
        public virtual Fabricante Fabricante { get; set; }
        public virtual GeneroFiscal GeneroFiscal { get; set; }
        public virtual Grade Grade { get; set; }
        public virtual GrupoTributacao GrupoTributacao { get; set; }
        public virtual Marca Marca { get; set; }
        public virtual NBS NBS { get; set; }
        public virtual NCM NCM { get; set; }
        public virtual Secao Secao { get; set; }
        public virtual SubCategoria SubCategoria { get; set; }
        public virtual Tamanho Tamanho { get; set; }

        /// <summary>
        /// Child rows such as ItemSetorSaida, ItemTara and ItemTributo carry an ItemID back to this
        /// item and are gathered in these collections.
        /// </summary>
        public virtual ICollection<ItemAmbienteImpressao> ItemAmbienteImpressao { get; set; }
        public virtual ICollection<ItemComplemento> ItemComplemento { get; set; }
        public virtual ICollection<ItemComplementoProduto> ItemComplementoProduto { get; set; }
        public virtual ICollection<ItemComposicao> ItemComposicao { get; set; }
        public virtual ICollection<ItemCusto> ItemCusto { get; set; }
        public virtual ICollection<ItemEstabelecimento> ItemEstabelecimento { get; set; }
        public virtual ICollection<ItemEstoque> ItemEstoque { get; set; }
        public virtual ICollection<ItemFornecedor> ItemFornecedor { get; set; }
        public virtual ICollection<ItemGTIN> ItemGTIN { get; set; }
        public virtual ICollection<ItemGrade> ItemGrade { get; set; }
        public virtual ICollection<ItemLote> ItemLote { get; set; }
        public virtual ICollection<ItemMedida> ItemMedida { get; set; }
        public virtual ICollection<ItemPreco> ItemPreco { get; set; }
        public virtual ICollection<ItemPrecoHistorico> ItemPrecoHistorico { get; set; }
        public virtual ICollection<ItemSetorSaida> ItemSetorSaida { get; set; }
        public virtual ICollection<ItemTara> ItemTara { get; set; }
        public virtual ICollection<ItemTributo> ItemTributo { get; set; }

        /// <summary>
        /// The [NotMapped] block is not stored. It carries GUID strings and names of related rows
        /// as text, and nothing in this class fills them, so they stay null unless a caller sets
        /// them.
        /// </summary>
        [NotMapped]
        public string CategoriaGuid { get; set; }
        [NotMapped]
        public string CategoriaNome { get; set; }
        [NotMapped]
        public string CestCodigo { get; set; }
        [NotMapped]
        public string CestGuid { get; set; }
        [NotMapped]
        public string CestNome { get; set; }
        /// <summary>
        /// Joins code and name with a dash: Codigo "10" and Nome "Agua" give "10 - Agua". A null
        /// part becomes empty text, so a null Codigo gives " - Agua".
        /// </summary>
        [NotMapped]
        public string CodigoNome => Codigo + " - " + Nome;
        [NotMapped]
        public string CorGuid { get; set; }
        [NotMapped]
        public string CorNome { get; set; }
        /// <summary>
        /// Reads Edicao as day/month/year and 24-hour time to the second, with separators following
        /// the current culture. Writing parses pt-BR text, where null yields DateTime.MinValue and
        /// bad text throws FormatException.
        /// </summary>
        [NotMapped]
        public string EdicaoFormatado { get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); } set { Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }
        [NotMapped]
        public string FabricanteGuid { get; set; }
        [NotMapped]
        public string FabricanteNome { get; set; }
        [NotMapped]
        public string GeneroFiscalGuid { get; set; }
        [NotMapped]
        public string GeneroFiscalNome { get; set; }
        [NotMapped]
        public string GradeGuid { get; set; }
        [NotMapped]
        public string GrupoTributacaoGuid { get; set; }
        [NotMapped]
        public string GrupoTributacaoNome { get; set; }
        /// <summary>
        /// Same text round trip for Inclusao. Milliseconds are lost, so writing back what was read
        /// truncates the stored time to the second.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado { get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); } set { Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); } }
        [NotMapped]
        public string MarcaGuid { get; set; }
        [NotMapped]
        public string MarcaNome { get; set; }
        [NotMapped]
        public string NBSGuid { get; set; }
        [NotMapped]
        public string NBSNome { get; set; }
        [NotMapped]
        public string NCMCodigo { get; set; }
        [NotMapped]
        public string NCMNome { get; set; }
        [NotMapped]
        public string SecaoGuid { get; set; }
        [NotMapped]
        public string SecaoNome { get; set; }
        [NotMapped]
        public string SituacaoBarrilNome { get; set; }
        [NotMapped]
        public string SubCategoriaGuid { get; set; }
        [NotMapped]
        public string SubCategoriaNome { get; set; }
        [NotMapped]
        public string TamanhoGuid { get; set; }
        [NotMapped]
        public string TamanhoNome { get; set; }

        /// <summary>
        /// Sets all seventeen collections to empty HashSets so a new item can take children before
        /// saving. ItemSetorSaida, ItemTara and ItemTributo don't override Equals, so the set keeps
        /// two equal-looking rows of those types as separate entries.
        /// </summary>
        public Item()
        {
            ItemAmbienteImpressao = new HashSet<ItemAmbienteImpressao>();
            ItemComplemento = new HashSet<ItemComplemento>();
            ItemComplementoProduto = new HashSet<ItemComplementoProduto>();
            ItemComposicao = new HashSet<ItemComposicao>();
            ItemCusto = new HashSet<ItemCusto>();
            ItemEstabelecimento = new HashSet<ItemEstabelecimento>();
            ItemEstoque = new HashSet<ItemEstoque>();
            ItemFornecedor = new HashSet<ItemFornecedor>();
            ItemGTIN = new HashSet<ItemGTIN>();
            ItemGrade = new HashSet<ItemGrade>();
            ItemLote = new HashSet<ItemLote>();
            ItemMedida = new HashSet<ItemMedida>();
            ItemPreco = new HashSet<ItemPreco>();
            ItemPrecoHistorico = new HashSet<ItemPrecoHistorico>();
            ItemSetorSaida = new HashSet<ItemSetorSaida>();
            ItemTara = new HashSet<ItemTara>();
            ItemTributo = new HashSet<ItemTributo>();
        }
    }
}
