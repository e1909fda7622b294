namespace ViewModels.Estoque
{
    /// <summary>
    /// A stock movement as the back office returns it from SincronizaEstoque/ObterPorGuid: every
    /// GUID and date as text.
    /// </summary>
    public class AtualizarEstoqueViewModelResult
    {
        public string Guid { get; set; }
        public string ItemGuid { get; set; }
        public short Natureza { get; set; }
        public decimal Quantidade { get; set; }
        public decimal Fator { get; set; }
        public string SetorGuid { get; set; }
        public byte Situacao { get; set; }
        public byte? Tipo { get; set; }
        public string Emissao { get; set; }
        public string Inclusao { get; set; }
        public string Lote { get; set; }
        public string Fabricacao { get; set; }
        public string Serie { get; set; }
        public string DataVencimento { get; set; }
        public string LinhaGuid { get; set; }
        public string ColunaGuid { get; set; }
        public string TransacaoGUID { get; set; }
    }
}
