/*
 * Entity Framework model of one branch. The attributes map its columns, limit text lengths for
 * validation and pair its foreign keys with navigations to the company, city, price lists and
 * marketplace. The constructor gives every child collection an empty set, so a new branch can take
 * contacts, certificates or numbering rows before it is saved. The unmapped members hold names and
 * GUIDs set from outside, or they derive text from the stored fields: day-first dates, the full
 * CNPJ, the display name and two address forms. CNPJCompleto and NomeCompleto read
 * Empresa.MultiEmpresa, and the address members read Municipio and its UF, so those navigations
 * shape their results.
 */
namespace Models.dbo
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Linq;
    using Models.Movimentacao;

    /// <summary>
    /// A branch of a company with its fiscal data, document web-service settings and the sales
    /// and cash-register options the till reads. Without MultiEmpresa the company holds the CNPJ
    /// root (Empresa.CNPJBase) and CNPJ only the branch part; with it, CNPJ is whole.
    /// </summary>
    [TrackChanges("Estabelecimento", "/Cadastro/Empresa/")]
    public class Estabelecimento
    {
        /// <summary>
        /// Members start at 1, so a stored 0 matches neither; casting such a value still compiles,
        /// and ToString then gives the bare number.
        /// </summary>
        public enum AmbienteEnum
        {
            PRODUCAO = 1,
            HOMOLOGACAO = 2
        }

        /// <summary>
        /// HashSet compares the child classes shown here by reference, since none overrides Equals.
        /// Adding the same instance twice keeps one entry, while two separate new rows with equal
        /// values both stay.
        /// </summary>
        public Estabelecimento()
        {
            EstabelecimentoAutorizacaoDownload = new HashSet<EstabelecimentoAutorizacaoDownload>();
            EstabelecimentoCertificado = new HashSet<EstabelecimentoCertificado>();
            EstabelecimentoConfiguracao = new HashSet<EstabelecimentoConfiguracao>();
            EstabelecimentoConfiguracaoNFCe = new HashSet<EstabelecimentoConfiguracaoNFCe>();
            EstabelecimentoConfiguracaoNFSeNotas = new HashSet<EstabelecimentoConfiguracaoNFSeNotas>();
            EstabelecimentoContato = new HashSet<EstabelecimentoContato>();
            EstabelecimentoEmail = new HashSet<EstabelecimentoEmail>();
            EstabelecimentoHistorico = new HashSet<EstabelecimentoHistorico>();
        }

        /// <summary>
        /// Long key; every child row below points back to it through its own long
        /// EstabelecimentoID.
        /// </summary>
        [Key]
        public long ID { get; set; }
        public System.Guid GUID { get; set; }
        public System.DateTime Inclusao { get; set; }
        public System.DateTime Edicao { get; set; }
        /// <summary>
        /// Pairs by name with the Empresa navigation, which CNPJCompleto and NomeCompleto read.
        /// </summary>
        public int EmpresaID { get; set; }
        public long? HoldingID { get; set; }

        /// <summary>
        /// Validation only: a Codigo longer than 30 characters fails with the message, {0} taking
        /// the field name and {1} the limit 30.
        /// </summary>
        [StringLength(30, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string Codigo { get; set; }

        /// <summary>
        /// Required with its default settings rejects null, empty and whitespace-only names before
        /// the 80-character check applies.
        /// </summary>
        [Required, StringLength(80, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        [Display(Description = "Estabelecimento - Nome")]
        public string Nome { get; set; }

        [StringLength(100, ErrorMessage = "Limite do campo {0} é {1} caracteres")]
        public string RazaoSocial { get; set; }
        public bool Matriz { get; set; }
        public string Logo { get; set; }
        /// <summary>
        /// Holds only the branch part, such as "0001-90", when Empresa.MultiEmpresa is false, and
        /// the whole number when it is true; read CNPJCompleto for the full value.
        /// </summary>
        public string CNPJ { get; set; }
        public string IE { get; set; }
        public string IM { get; set; }
        public string NIRE { get; set; }
        public string CNAE { get; set; }
        public DateTime? InicioAtividade { get; set; }
        public byte Regime { get; set; }
        public string Contabilista { get; set; }
        public bool? ContabilistaPortal { get; set; }

        public string CEP { get; set; }
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Bairro { get; set; }
        public string Complemento { get; set; }
        /// <summary>
        /// Nullable, so a branch may have no city; EnderecoCompleto and EnderecoCompletoMapa then
        /// leave the city and state parts out.
        /// </summary>
        public int? MunicipioID { get; set; }

        // Fiscal documents and their web services
        public byte? DanfeTipo { get; set; }
        public byte? FormaEmissao { get; set; }
        public string ChaveAcessoValidador { get; set; }
        public DateTime? DataContigencia { get; set; }
        public string JustificativaContigencia { get; set; }
        public byte? DFeCasaDecimalQde { get; set; }
        public byte? DFeCasaDecimalPreco { get; set; }
        public bool DFEImportarVendaIncindirImposto { get; set; }
        public bool CompraMostrarManifesto { get; set; }
        public string Prefeitura { get; set; }
        public string LogoPrefeitura { get; set; }
        public string WebService { get; set; }
        public string UsuarioWeb { get; set; }
        public string SenhaWeb { get; set; }
        public string FraseSecreta { get; set; }
        public byte? NaturezaOperacao { get; set; }
        public byte? RegimeEspecial { get; set; }
        public byte? Exigibilidade { get; set; }
        public byte? SituacaoTributaria { get; set; }
        public bool? IncentivadorCultural { get; set; }
        public byte? WebServiceAmbiente { get; set; }
        public byte? WebServiceUF { get; set; }
        public byte? WebServiceAguardar { get; set; }
        public byte? WebServiceTentativas { get; set; }
        public byte? WebServiceIntervalo { get; set; }
        public bool? WebServiceVisualizar { get; set; }
        public bool? WebServiceSalvarSOAP { get; set; }
        public bool? WebServiceAjustarAut { get; set; }

        // Prices
        public int? PrecoID { get; set; }
        public int? ComandaPrecoID { get; set; }
        public int? EncomendaPrecoID { get; set; }
        public int? MesaPrecoID { get; set; }
        public int? TransferenciaEstoquePrecoID { get; set; }

        // Sales, production and till options
        public bool? PedirVendedor { get; set; }
        public bool? PedirSenhaVendedor { get; set; }
        public bool PedirClienteComanda { get; set; }
        public bool PedirClienteMesa { get; set; }
        public bool PedirLocalizacaoComanda { get; set; }
        public bool PedirLocalizacaoMesa { get; set; }
        public bool? PosConferencia { get; set; }
        public bool? BloquearAposConferencia { get; set; }
        public bool? ConferenciaEnderecoSeparado { get; set; }
        public bool ConferenciaApenasItensPrincipais { get; set; }
        public bool ConferenciaNaoImprimirObservacao { get; set; }
        public bool? ConferenciaUmaLinhaPorProduto { get; set; }
        public byte ImpressaoTipo { get; set; }
        public int? ImpressaoTempo { get; set; }
        public bool ImpressaoModalidadeBalcao { get; set; }
        public bool ImpressaoModalidadeComanda { get; set; }
        public bool ImpressaoModalidadeEncomenda { get; set; }
        public bool ImpressaoModalidadeMesa { get; set; }
        public string ImpressaoMensagemRodape { get; set; }
        public bool TEF { get; set; }
        public byte? TEFOperadora { get; set; }
        public string TEFRegistro { get; set; }
        public bool? CobraTaxaServico { get; set; }
        public bool? PermitirSangriaComValorNegativo { get; set; }
        public bool? VendaMostrarCampoObservacao { get; set; }
        public bool? VendaEscolherUnidadeMedida { get; set; }
        public bool VendaAbrirTelaCheque { get; set; }
        public bool VendaAbrirTelaCartao { get; set; }
        public bool VendaWebSelecionarSetor { get; set; }
        public bool VendaWebMostrarOperacao { get; set; }
        public bool ContaReceberNaoDeixarExcluirVinculadaVenda { get; set; }
        public bool BloquearDesconto { get; set; }
        /// <summary>
        /// Decimal with no range attribute, so any value, a negative one included, passes model
        /// validation.
        /// </summary>
        public decimal? BloquearDescontoPercentual { get; set; }
        public bool MovimentoCalcularImpostos { get; set; }
        public bool ReservarEncomendaEmAberto { get; set; }
        public bool UtilizarRegraDesconto { get; set; }
        public bool MesaObrigarInformarQtdePessoas { get; set; }
        public bool MesaObrigarInformarQtdePessoasPorInformacoes { get; set; }
        public bool? ColetagemLeitorCodigoBarras { get; set; }
        /// <summary>
        /// Pairs with the MarketPlaceIntegrarEntregaAposIntegracao navigation; its GUID and name
        /// sit among the unmapped fields.
        /// </summary>
        public int? MarketPlaceIntegrarEntregaAposIntegracaoID { get; set; }
        public bool AcompanharProducao { get; set; }
        public bool AcompanharProducaoImprimirMesmoComAcompanhamento { get; set; }
        public byte? AcompanharProducaoPor { get; set; }
        public string AcompanharProducaoSenha { get; set; }
        public bool PosicaoCaixaVendaPorFormaPagamento { get; set; }
        public bool PosicaoCaixaVendaPorProduto { get; set; }
        public bool PosicaoCaixaVendaPorEntregador { get; set; }
        public bool PosicaoCaixaVendaPorVendedor { get; set; }
        public bool PosicaoCaixaVendaPorCategoria { get; set; }
        public bool? PosicaoCaixaVendaPorModalidade { get; set; }
        public bool PosicaoCaixaAdiantamentoOutroCaixaDetalhe { get; set; }
        public bool? PosicaoCaixaVendaDatalhadaPorFormaPagamento { get; set; }
        public bool? PosicaoCaixaComissao { get; set; }
        public bool? CaixaNaoMostrarSaldoInicial { get; set; }
        public bool CardapioDigital { get; set; }
        public bool CardapioDigitalTerceiro { get; set; }
        public bool CardapioDigitalExibirImagemProduto { get; set; }
        public bool CardapioDigitalExibirImagemDetalheProduto { get; set; }
        public byte? CardapioDigitalModelo { get; set; }
        public byte? CardapioDigitalTipo { get; set; }
        public bool SincronizarRabbit { get; set; }
        public string TokenAPIBI { get; set; }

        // E-mail sending of the establishment
        public bool? EmailConfigurar { get; set; }
        public string EmailConfigurarSMTP { get; set; }
        public string EmailConfigurarPorta { get; set; }
        public string EmailConfigurarEmail { get; set; }
        public string EmailConfigurarSenha { get; set; }
        public bool? EmailConfigurarSSL { get; set; }

        /// <summary>
        /// Virtual navigations let EF load related rows lazily when proxies are on; otherwise they
        /// stay null unless the query includes them, and CNPJCompleto then throws.
        /// </summary>
        public virtual Empresa Empresa { get; set; }
        public virtual Municipio Municipio { get; set; }
        /// <summary>
        /// Several navigations share the Preco type, so each [ForeignKey] names the ID column it
        /// uses instead of leaving EF to infer the pairing.
        /// </summary>
        [ForeignKey("PrecoID")]
        public virtual Preco Preco { get; set; }
        [ForeignKey("ComandaPrecoID")]
        public virtual Preco ComandaPreco { get; set; }
        [ForeignKey("EncomendaPrecoID")]
        public virtual Preco EncomendaPreco { get; set; }
        [ForeignKey("MesaPrecoID")]
        public virtual Preco MesaPreco { get; set; }
        public virtual MarketPlace MarketPlaceIntegrarEntregaAposIntegracao { get; set; }

        /// <summary>
        /// Each collection holds rows whose EstabelecimentoID points back to this branch.
        /// </summary>
        public virtual ICollection<EstabelecimentoAutorizacaoDownload> EstabelecimentoAutorizacaoDownload { get; set; }
        public virtual ICollection<EstabelecimentoCertificado> EstabelecimentoCertificado { get; set; }
        public virtual ICollection<EstabelecimentoConfiguracao> EstabelecimentoConfiguracao { get; set; }
        public virtual ICollection<EstabelecimentoConfiguracaoNFCe> EstabelecimentoConfiguracaoNFCe { get; set; }
        public virtual ICollection<EstabelecimentoConfiguracaoNFSeNotas> EstabelecimentoConfiguracaoNFSeNotas { get; set; }
        public virtual ICollection<EstabelecimentoContato> EstabelecimentoContato { get; set; }
        public virtual ICollection<EstabelecimentoEmail> EstabelecimentoEmail { get; set; }
        public virtual ICollection<EstabelecimentoHistorico> EstabelecimentoHistorico { get; set; }

        // Names and GUIDs the screens and the sync fill in, not stored here
        [NotMapped] public string PrecoGUID { get; set; }
        [NotMapped] public string PrecoNome { get; set; }
        [NotMapped] public string ComandaPrecoGUID { get; set; }
        [NotMapped] public string ComandaPrecoNome { get; set; }
        [NotMapped] public string EncomendaPrecoGUID { get; set; }
        [NotMapped] public string EncomendaPrecoNome { get; set; }
        [NotMapped] public string MesaPrecoGUID { get; set; }
        [NotMapped] public string MesaPrecoNome { get; set; }
        [NotMapped] public string TransferenciaEstoquePrecoNome { get; set; }
        [NotMapped] public string MarketPlaceIntegrarEntregaAposIntegracaoGUID { get; set; }
        [NotMapped] public string MarketPlaceIntegrarEntregaAposIntegracaoNome { get; set; }
        [NotMapped] public string HoldingNome { get; set; }
        [NotMapped] public string MunicipioNome { get; set; }
        [NotMapped] public string WebServiceUFNome { get; set; }

        /// <summary>
        /// Each formatted pair is a text view of the stored DateTime for screens and binding.
        /// </summary>
        [NotMapped]
        public string InclusaoFormatado
        {
            // In a custom format, "/" and ":" stand for the current culture's date and time
            // separators, so this text follows the thread culture, while the setter always parses
            // as pt-BR.
            get { return Inclusao.ToString("dd/MM/yyyy HH:mm:ss"); }
            // Parses day before month, as pt-BR does. Null gives DateTime.MinValue, and empty or
            // unreadable text throws FormatException.
            set { Inclusao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        [NotMapped]
        public string EdicaoFormatado
        {
            get { return Edicao.ToString("dd/MM/yyyy HH:mm:ss"); }
            set { Edicao = Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        /// <summary>Empty when there is no start date; the setter takes an empty text as none.</summary>
        [NotMapped]
        public string InicioAtividadeFormatado
        {
            // Date only: the time part of InicioAtividade is dropped from the text.
            get { return InicioAtividade.HasValue ? InicioAtividade.Value.ToString("dd/MM/yyyy") : ""; }
            // Whitespace-only text passes IsNullOrEmpty, reaches Convert and throws
            // FormatException.
            set { InicioAtividade = string.IsNullOrEmpty(value) ? (DateTime?)null : Convert.ToDateTime(value, System.Globalization.CultureInfo.GetCultureInfo("pt-BR")); }
        }

        /// <summary>
        /// The whole CNPJ: CNPJ itself in a multi-company setup, otherwise the company's root,
        /// "/" and the branch part ("12.345.678" and "0001-90" give "12.345.678/0001-90").
        /// Empresa must be loaded.
        /// </summary>
        [NotMapped]
        public string CNPJCompleto
        {
            // Throws NullReferenceException when Empresa is not loaded. In the joined form, a null
            // CNPJ leaves a trailing slash, as in "12.345.678/"; in a multi-company setup, a null
            // CNPJ gives null.
            get { return Empresa.MultiEmpresa ? CNPJ : Empresa.CNPJBase + "/" + CNPJ; }
        }

        /// <summary>CNPJCompleto with digits only.</summary>
        [NotMapped]
        public string CNPJCompletoSemMascara
        {
            // Keeps every character that char.IsDigit accepts, so "12.345.678/0001-90" becomes
            // "12345678000190"; a null CNPJCompleto gives an empty string.
            get { return new string((CNPJCompleto ?? "").Where(char.IsDigit).ToArray()); }
        }

        /// <summary>
        /// The branch name alone in a multi-company setup or when the company isn't loaded,
        /// otherwise "Company (Branch)".
        /// </summary>
        [NotMapped]
        public string NomeCompleto
        {
            // With Empresa.Nome "Rede" and Nome "Centro", the result is "Rede (Centro)".
            get { return Empresa == null || Empresa.MultiEmpresa ? Nome : Empresa.Nome + " (" + Nome + ")"; }
        }

        /// <summary>
        /// "Logradouro Numero, Bairro, Cidade/UF", skipping the number and any part left empty;
        /// Municipio.UF must be loaded with Municipio.
        /// </summary>
        [NotMapped]
        public string EnderecoCompleto
        {
            get
            {
                // A null Logradouro with Numero "10" gives " 10", because concatenating null adds
                // nothing.
                var rua = string.IsNullOrEmpty(Numero) ? Logradouro : Logradouro + " " + Numero;
                // Uses the state abbreviation (UF.Sigla); when UF is not loaded, the city name
                // stands alone.
                var cidade = Municipio == null ? null : Municipio.Nome + (Municipio.UF == null ? "" : "/" + Municipio.UF.Sigla);
                // Null and empty parts are dropped before joining, so no ", ," appears, and a
                // branch with nothing filled in gives an empty string. For example, "Rua A 10", an
                // empty Bairro and "Cidade/UF" give "Rua A 10, Cidade/UF".
                return string.Join(", ", new[] { rua, Bairro, cidade }.Where(p => !string.IsNullOrEmpty(p)));
            }
        }

        /// <summary>Comma-separated address with the country, for map geocoding.</summary>
        [NotMapped]
        public string EnderecoCompletoMapa
        {
            get
            {
                // Unlike EnderecoCompleto, the number is a separate part and the state is its full
                // name (UF.Nome), not the abbreviation; the fixed "BRAZIL" means the result is
                // never empty.
                var partes = new[] { Logradouro, Numero, Bairro, Municipio == null ? null : Municipio.Nome, Municipio == null || Municipio.UF == null ? null : Municipio.UF.Nome, "BRAZIL" };
                // Joined with a bare comma: with only "Rua A", "10" and "Centro" set, the result
                // is "Rua A,10,Centro,BRAZIL".
                return string.Join(",", partes.Where(p => !string.IsNullOrEmpty(p)));
            }
        }
    }
}
