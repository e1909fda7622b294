/*
 * Collects the tax result for one document item as a flat set of settable properties, with no
 * calculation of its own. Members are ordered by name, so each tax's fields are spread out: search
 * by prefix (CFOP, COFINS, CSLL, ICMS, INSS, IPI, IR, ISS, PIS) to find a group. Each tax group
 * has the same shape: an int ID, a nullable TributoID, a byte TributoTipo, and rate, base and
 * value members.
 */
namespace ViewModels.Movimentacao
{
    /// <summary>
    /// The taxes worked out for one item of a document: the item, its CFOP, the rule applied and, per tax (ICMS, IPI, PIS, COFINS and the interstate share), situation code, base, rate and value.
    /// </summary>
    public class ItemTributacaoViewModel
    {
        /// <summary>
        /// The interstate share is held by members named with UFDestinatario, UFDestino,
        /// UFRemetente and Interestadual, which sort apart from the ICMS group.
        /// </summary>
        public decimal AliquotaIntUFDestinatario { get; set; }

        public decimal AliquotaInterestadual { get; set; }

        public decimal BaseCalculoUFDestinatario { get; set; }

        public string CFOPCodigo { get; set; }

        public int CFOPID { get; set; }

        /// <summary>
        /// The COFINS and IPI amounts and most ICMS amounts are nullable, so null (not set) differs
        /// from 0; CSLL, INSS, IR and ISS keep only their rates nullable.
        /// </summary>
        public decimal? COFINSAliquota { get; set; }

        public decimal? COFINSAliquotaST { get; set; }

        public decimal? COFINSBaseCalculo { get; set; }

        public decimal? COFINSBaseCalculoST { get; set; }

        public string COFINSCST { get; set; }

        public int COFINSID { get; set; }

        public decimal? COFINSMargemValorAdicionalST { get; set; }

        public byte? COFINSModalidadeDeterminacaoBaseCalculoST { get; set; }

        public decimal? COFINSReducaoBCST { get; set; }

        /// <summary>
        /// COFINSTipoCalculo is a plain int while its Modalidade member is a nullable byte, so code
        /// reading them must handle null only for the latter.
        /// </summary>
        public int COFINSTipoCalculo { get; set; }

        public int? COFINSTributoID { get; set; }

        public byte COFINSTributoTipo { get; set; }

        public decimal? COFINSValor { get; set; }

        public decimal? COFINSValorST { get; set; }

        public decimal? CSLLAliquota { get; set; }

        public decimal CSLLBaseCalculo { get; set; }

        public int CSLLID { get; set; }

        public int? CSLLTributoID { get; set; }

        public byte CSLLTributoTipo { get; set; }

        public decimal CSLLValor { get; set; }

        public string CestCodigo { get; set; }

        public string CestNome { get; set; }

        public string Codigo { get; set; }

        public decimal DescontoValor { get; set; }

        /// <summary>
        /// Estoque is a string rather than a number, and Preco and SubTotal below are strings too,
        /// so any arithmetic on them needs parsing first.
        /// </summary>
        public string Estoque { get; set; }

        public decimal Frete { get; set; }

        public decimal? ICMSAliquota { get; set; }

        public decimal? ICMSAliquotaST { get; set; }

        public decimal? ICMSBaseCalculo { get; set; }

        public decimal? ICMSBaseCalculoST { get; set; }

        public string ICMSCST { get; set; }

        /// <summary>
        /// The ICMS FCP members are plain decimals, unlike most of the ICMS group, so they read 0
        /// when not set.
        /// </summary>
        public decimal ICMSFCPAliquota { get; set; }

        public decimal ICMSFCPBase { get; set; }

        public decimal ICMSFCPValor { get; set; }

        public int ICMSID { get; set; }

        public decimal? ICMSMargemValorAdicionalST { get; set; }

        public int? ICMSModalidadeDeterminacaoBaseCalculo { get; set; }

        public byte? ICMSModalidadeDeterminacaoBaseCalculoST { get; set; }

        public byte? ICMSOrigem { get; set; }

        public decimal? ICMSReducaoBCST { get; set; }

        public decimal? ICMSReducaoBase { get; set; }

        public int? ICMSTributoID { get; set; }

        public byte ICMSTributoTipo { get; set; }

        public decimal? ICMSValor { get; set; }

        public decimal? ICMSValorST { get; set; }

        public decimal? INSSAliquota { get; set; }

        public decimal INSSBaseCalculo { get; set; }

        public int INSSID { get; set; }

        public int? INSSTributoID { get; set; }

        public byte INSSTributoTipo { get; set; }

        public decimal INSSValor { get; set; }

        public decimal? IPIAliquota { get; set; }

        public decimal? IPIAliquotaST { get; set; }

        public decimal? IPIBaseCalculo { get; set; }

        public decimal? IPIBaseCalculoST { get; set; }

        public string IPICST { get; set; }

        /// <summary>
        /// IPIClasseEnquadamento is text and IPICodigoEnquadramento a nullable short, so the code
        /// can be absent while the class is set.
        /// </summary>
        public string IPIClasseEnquadamento { get; set; }

        public short? IPICodigoEnquadramento { get; set; }

        public int IPIID { get; set; }

        public decimal? IPIMargemValorAdicionalST { get; set; }

        public byte? IPIModalidadeDeterminacaoBaseCalculoST { get; set; }

        public decimal? IPIReducaoBCST { get; set; }

        public int IPITipoCalculo { get; set; }

        public int? IPITributoID { get; set; }

        public byte IPITributoTipo { get; set; }

        public decimal? IPIValor { get; set; }

        public decimal? IPIValorST { get; set; }

        public decimal? IRAliquota { get; set; }

        public decimal IRBaseCalculo { get; set; }

        public int IRID { get; set; }

        public int? IRTributoID { get; set; }

        public byte IRTributoTipo { get; set; }

        public decimal IRValor { get; set; }

        public decimal? ISSAliquota { get; set; }

        public decimal ISSBaseCalculo { get; set; }

        public int ISSID { get; set; }

        public int? ISSTributoID { get; set; }

        public byte ISSTributoTipo { get; set; }

        public decimal ISSValor { get; set; }

        public long ItemID { get; set; }

        public string ItemNome { get; set; }

        public byte? MotivoDesoneracaoICMS { get; set; }

        public string NCMCodigo { get; set; }

        public int? NCMID { get; set; }

        public string NCMNome { get; set; }

        public decimal OutrasDespesasValor { get; set; }

        public decimal? PISAliquota { get; set; }

        public decimal? PISAliquotaST { get; set; }

        /// <summary>
        /// PISBaseCalculo and PISValor are non-nullable though the other PIS amounts are nullable,
        /// so they read 0 when not set.
        /// </summary>
        public decimal PISBaseCalculo { get; set; }

        public decimal? PISBaseCalculoST { get; set; }

        public string PISCST { get; set; }

        public int PISID { get; set; }

        public decimal? PISMargemValorAdicionalST { get; set; }

        public byte? PISModalidadeDeterminacaoBaseCalculoST { get; set; }

        public decimal? PISReducaoBCST { get; set; }

        public int PISTipoCalculo { get; set; }

        public int? PISTributoID { get; set; }

        public byte PISTributoTipo { get; set; }

        public decimal PISValor { get; set; }

        public decimal? PISValorST { get; set; }

        public decimal PercFCPUFDestino { get; set; }

        public decimal PercProvisorio { get; set; }

        public string Preco { get; set; }

        /// <summary>
        /// Quantidade is a decimal, so fractional amounts fit.
        /// </summary>
        public decimal Quantidade { get; set; }

        /// <summary>
        /// RegraTributacaoID is nullable, so a result without a rule id can be represented;
        /// RegraTributacaoNome is separate text and is not looked up from the id here.
        /// </summary>
        public long? RegraTributacaoID { get; set; }

        public string RegraTributacaoNome { get; set; }

        public decimal Seguro { get; set; }

        /// <summary>
        /// The Servico members are text only, and nothing here links them to the ISS amounts.
        /// </summary>
        public string ServicoCodigo { get; set; }

        public string ServicoCodigoTributacao { get; set; }

        public string ServicoDescricao { get; set; }

        public string ServicoDiscriminacao { get; set; }

        public string SubTotal { get; set; }

        /// <summary>
        /// TributoAutomatico is a flag stored as given; nothing in this class acts on it.
        /// </summary>
        public bool TributoAutomatico { get; set; }

        public decimal ValorICMSFCPUFDestino { get; set; }

        public decimal ValorICMSUFDestinatario { get; set; }

        public decimal ValorICMSUFRemetente { get; set; }

        /// <summary>
        /// ValorPautaFiscal is a plain decimal that reads 0 when not set.
        /// </summary>
        public decimal ValorPautaFiscal { get; set; }
    }
}
